using System;
using System.IO;
using System.Linq;
using Chessrunner;
using Events;
using Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts the game as the example host does, with player prefs of the tests' own and the
    /// printed lines kept.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        readonly TextWriter m_Console = Console.Out;
        protected readonly StringWriter m_Output = new StringWriter();

        protected GameTest()
        {
            PlayerPrefs.path = Path.Combine(Path.GetTempPath(), "chessrunner-tests-" + Guid.NewGuid() + ".txt");
            Console.SetOut(m_Output);
            Host.Start();
        }

        public void Dispose()
        {
            Console.SetOut(m_Console);
            File.Delete(PlayerPrefs.path);
        }

        protected static GameState State { get { return Host.Game.m_GameState; } }

        protected static void Run(params string[] commands)
        {
            foreach (string command in commands) Assert.Null(Host.Run(command));
        }

        protected static GameState.Piece Human(GameState.PieceType type) { return State.GetPieces(GameState.Player.Human, type).Single(); }

        protected static GameState.Piece King { get { return Human(GameState.PieceType.King); } }

        /// <summary>
        /// Places a piece as the game does, with the event the game sends for it.
        /// </summary>
        protected static GameState.Piece Place(GameState.PieceType type, int x, int y, GameState.Player owner)
        {
            GameState.Piece piece = State.CreateNewPiece(type, new IntVector2(x, y), owner);
            EventManager.Trigger("OnNewPiece", piece, false);
            return piece;
        }

        protected static void ClearOpponents()
        {
            foreach (GameState.Piece piece in State.GetPieces(GameState.Player.AI)) State.RemovePiece(piece, false);
        }

        /// <summary>
        /// The piece views out of the pool.
        /// </summary>
        internal static PieceGUI[] Views()
        {
            return Live<PieceGUI>().Where(p => !PieceGUI.s_Pool.Contains(p.gameObject)).ToArray();
        }

        internal static PieceGUI View(GameState.Piece piece)
        {
            return Views().Single(p => p.m_Piece == piece);
        }

        protected static T[] Live<T>() where T : Component
        {
            return UnityEngine.Object.FindObjectsOfType<T>();
        }

        protected static void WaitUntil(Func<bool> condition, float seconds)
        {
            for (int frame = 0; frame < seconds / Engine.k_FrameTime && !condition(); frame++) Engine.Frame();
            Assert.True(condition());
        }

        /// <summary>
        /// What was printed since the last call.
        /// </summary>
        protected string Printed()
        {
            string printed = m_Output.ToString();
            m_Output.GetStringBuilder().Clear();
            return printed;
        }

        /// <summary>
        /// Gives the player a power-up as a collected diamond does.
        /// </summary>
        protected static void GivePowerup(GameState.Powerup powerup)
        {
            EventManager.Trigger("OnCollectPowerup", powerup, State.m_Powerups.Count, new IntVector2(4, 1));
            State.m_Powerups.Add((int)powerup);
        }

        /// <summary>
        /// Brings a king to row 13 with the board scrolled up to row 14 and no opponents, through
        /// the game's own calls: a king placed higher outlives the crumbling of the first rows.
        /// </summary>
        protected static GameState.Piece KingBelowLevelLine()
        {
            GameState.Piece first = King;
            GameState.Piece climber = Place(GameState.PieceType.King, 4, 8, GameState.Player.Human);
            State.RemovePiece(first, false);
            while (State.m_MinY < 5) State.Tick(1000);
            Engine.Frames(90);
            ClearOpponents();
            GameState.Piece king = Place(GameState.PieceType.King, 4, 13, GameState.Player.Human);
            State.RemovePiece(climber, false);
            return king;
        }
    }
}
