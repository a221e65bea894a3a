/*
 * Tests the game rules through the same calls the game makes: the static move and visibility
 * queries, GameState instances built here, the Powerups checks, scripted clicks run through the
 * shared Host, score formatting, camera pixel size, the EventManager and board coordinate mapping.
 * Tests that use State, Host, King, Place, Run, ClearOpponents or GivePowerup rely on the GameTest
 * base for a running game. The others build a fresh GameState or call static members directly, so
 * they do not depend on that game's layout.
 */
using System.Collections.Generic;
using System.Linq;
using Chessrunner;
using Events;
using Example;
using UnityEngine;
using Xunit;
using static Chessrunner.GameState;
using Powerup = Chessrunner.GameState.Powerup;

namespace Tests
{
    /// <summary>
    /// The rules the jobs rest on, each reached through the calls that reach it in the game.
    /// </summary>
    public class RuleTests : GameTest
    {
        /// <summary>
        /// Shared empty list, passed wherever a test wants no diamonds or fires.
        /// </summary>
        static readonly List<IntVector2> s_None = new List<IntVector2>();

        static IntVector2 V(int x, int y) { return new IntVector2(x, y); }

        static Piece P(PieceType type, int x, int y, Player owner = Player.Human) { return new Piece(V(x, y), type, owner); }

        /// <summary>
        /// Adds the piece to a copy of others, so the caller's list is left alone. Sorting by X,
        /// then Y, makes the order-sensitive Assert.Equal independent of the order in which moves
        /// are generated.
        /// </summary>
        static IntVector2[] Moves(Piece piece, List<Piece> others, List<IntVector2> diamonds = null, List<IntVector2> fires = null)
        {
            var pieces = new List<Piece>(others) { piece };
            return GameState.GetPossibleMoves(pieces, diamonds ?? s_None, fires ?? s_None, piece, 0, 0).OrderBy(m => m.X).ThenBy(m => m.Y).ToArray();
        }

        [Fact]
        public void MovesOfEachPiece()
        {
            Piece rook = P(PieceType.Rook, 0, 0);
            // The rook stops before its own pawn at 0,3 and includes the AI pawn's square 3,0, so
            // the capture is the last move on that line.
            Assert.Equal(new[] { V(0, 1), V(0, 2), V(1, 0), V(2, 0), V(3, 0) },
                Moves(rook, new List<Piece> { P(PieceType.Pawn, 0, 3), P(PieceType.Pawn, 3, 0, Player.AI) }));

            // The enemy pawn ahead blocks the forward step, and the friendly pawn at 2,4 cannot be
            // taken, leaving only the diagonal capture at 4,4.
            Assert.Equal(new[] { V(4, 4) },
                Moves(P(PieceType.Pawn, 3, 3), new List<Piece> { P(PieceType.Pawn, 3, 4, Player.AI), P(PieceType.Pawn, 4, 4, Player.AI), P(PieceType.Pawn, 2, 4) }));
            // An AI pawn steps toward lower y.
            Assert.Equal(new[] { V(3, 4) }, Moves(P(PieceType.Pawn, 3, 5, Player.AI), new List<Piece>()));

            var diamond = new List<IntVector2> { V(3, 2) };
            var fire = new List<IntVector2> { V(2, 3) };
            // Of the knight's eight jumps from 1,1, the three with a negative coordinate are
            // dropped and the fire square 2,3 is excluded. The diamond square 3,2 stays reachable
            // for a human piece.
            Assert.Equal(new[] { V(0, 3), V(3, 0), V(3, 2) }, Moves(P(PieceType.Knight, 1, 1), new List<Piece>(), diamond, fire));
            // The same knight owned by the AI also loses the diamond square.
            Assert.Equal(new[] { V(0, 3), V(3, 0) }, Moves(P(PieceType.Knight, 1, 1, Player.AI), new List<Piece>(), diamond, fire));
            Assert.Equal(new[] { V(0, 8) }, Moves(P(PieceType.Queen, 0, 9, Player.AI), new List<Piece> { P(PieceType.Pawn, 1, 9, Player.AI), P(PieceType.Pawn, 1, 8, Player.AI) }, new List<IntVector2> { V(0, 7) }));
            // The fire at 3,3 ends the diagonal and is not itself a move.
            Assert.Equal(new[] { V(1, 1), V(2, 2) }, Moves(P(PieceType.Bishop, 0, 0), new List<Piece>(), null, new List<IntVector2> { V(3, 3) }));
            Assert.Equal(8, Moves(P(PieceType.King, 4, 4), new List<Piece>()).Length);

            // The same rook, once marked as moved, gets no moves through the helper, while the
            // overload with true gives it 16.
            rook.m_HasMoved = true;
            Assert.Empty(Moves(rook, new List<Piece>()));
            Assert.Equal(16, GameState.GetPossibleMoves(new List<Piece> { rook }, s_None, s_None, rook, true, 0, 0).Length);
        }

        [Fact]
        public void OnlyTheUndroppedPartOfTheBottomRowIsVisible()
        {
            // With arguments 5 and 3, row 5 counts only from x = 3 upward, rows reach up to 14,
            // and x = 8 lies outside. With 0 in place of 3, the whole of row 5 is visible.
            Assert.False(GameState.IsInsideVisibleBoard(V(2, 5), 5, 3));
            Assert.True(GameState.IsInsideVisibleBoard(V(3, 5), 5, 3));
            Assert.True(GameState.IsInsideVisibleBoard(V(0, 14), 5, 3));
            Assert.False(GameState.IsInsideVisibleBoard(V(0, 15), 5, 3));
            Assert.False(GameState.IsInsideVisibleBoard(V(8, 6), 5, 3));
            Assert.True(GameState.IsInsideVisibleBoard(V(0, 5), 5, 0));
        }

        [Fact]
        public void TimeBetweenCellDropBranches()
        {
            var state = new GameState();
            state.CreateNewPiece(PieceType.King, V(4, 1), Player.Human);
            state.CreateNewPiece(PieceType.Pawn, V(0, 6), Player.AI);
            state.CreateNewPiece(PieceType.Pawn, V(1, 6), Player.AI);
            // Delays are compared to four decimal places. Raising m_Level to 3 changes 2.1 to 3.6,
            // and moving the first stored piece to 4,6 with m_SplitX = 4 gives 0.28125.
            Assert.Equal(2.1f, state.TimeBetweenCellDrop, 4);
            state.m_Level = 3;
            Assert.Equal(3.6f, state.TimeBetweenCellDrop, 4);
            state.m_Pieces[0].m_Position = V(4, 6);
            state.m_SplitX = 4;
            Assert.Equal(0.28125f, state.TimeBetweenCellDrop, 4);
        }

        [Fact]
        public void TheNextRowKeepsToThePieceBudget()
        {
            // The starting next row holds eight entries: seven zeros and a single 1.
            Assert.Equal(new[] { 0, 0, 0, 0, 0, 0, 0, 1 }, State.m_NextRow.OrderBy(t => t));
            for (int x = 0; x < 8; x++) Place(PieceType.Pawn, x, 3, Player.Human);
            // After a row of eight human pawns on y = 3 and eight ticks of 1000, m_MinY has
            // reached 1 and every entry of the next row is 0.
            for (int drop = 0; drop < 8; drop++) State.Tick(1000);
            Assert.Equal(1, State.m_MinY);
            Assert.All(State.m_NextRow, t => Assert.Equal(0, t));
        }

        [Fact]
        public void OnlyANewKingRowOf14LevelsUp()
        {
            var state = new GameState();
            Piece king = state.CreateNewPiece(PieceType.King, V(4, 13), Player.Human);
            // None of these calls levels up: a king that stays on row 13, a rook or an AI king
            // reaching row 14, or a human king reaching row 14 once m_KingMaxPosition is already
            // 14. m_Level stays at 1.
            Assert.False(state.LevelUpChecks(king, V(4, 13)));
            Assert.False(state.LevelUpChecks(state.CreateNewPiece(PieceType.Rook, V(3, 13), Player.Human), V(3, 14)));
            Assert.False(state.LevelUpChecks(state.CreateNewPiece(PieceType.King, V(5, 13), Player.AI), V(5, 14)));
            state.m_KingMaxPosition = 14;
            Assert.False(state.LevelUpChecks(king, V(4, 14)));
            Assert.Equal(1, state.m_Level);
        }

        [Fact]
        public void TheGameEndsOnlyWithTheLastKing()
        {
            Piece first = King;
            Piece second = Place(PieceType.King, 2, 2, Player.Human);
            // Removing one of two human kings leaves the game running. Only removing the second
            // sets m_GameEnded.
            State.RemovePiece(first, false);
            Assert.False(State.m_GameEnded);
            State.RemovePiece(second, false);
            Assert.True(State.m_GameEnded);
        }

        [Fact]
        public void PowerupsAreUsableOnlyWhereTheyCanAct()
        {
            var state = new GameState();
            state.CreateNewPiece(PieceType.King, V(4, 1), Player.Human);
            var conditional = new[] { Powerup.Archery, Powerup.Potion, Powerup.Berserk, Powerup.Prayer };
            // With a lone king, the four conditional powerups and None are refused, while the
            // other four are always offered.
            Assert.All(conditional.Append(Powerup.None), p => Assert.False(Powerups.CanPowerup(p, state)));
            Assert.All(new[] { Powerup.RoyalWedding, Powerup.TwoKings, Powerup.Meditation, Powerup.KingsGuard }, p => Assert.True(Powerups.CanPowerup(p, state)));
            state.CreateNewPiece(PieceType.Bishop, V(4, 3), Player.Human);
            state.CreateNewPiece(PieceType.Pawn, V(4, 6), Player.AI);
            // A bishop with an AI pawn ahead enables Archery, Potion and Berserk, but not Prayer.
            // A second king turns Berserk off, and a knight turns Prayer on.
            Assert.Equal(new[] { true, true, true, false }, conditional.Select(p => Powerups.CanPowerup(p, state)));
            state.CreateNewPiece(PieceType.King, V(4, 5), Player.Human);
            Assert.False(Powerups.CanBerserk(state));
            state.CreateNewPiece(PieceType.Knight, V(0, 0), Player.Human);
            Assert.True(Powerups.CanPrayer(state));

            ClearOpponents();
            GivePowerup(Powerup.Archery);
            // With every opponent cleared, the shown Archery powerup reads as off.
            Assert.Contains("Powerups: Archery off", Host.Show());
        }

        [Fact]
        public void TheOpponentTakesTheUnprotectedPiece()
        {
            ClearOpponents();
            GameState.Piece rook = Place(PieceType.Rook, 2, 4, Player.AI);
            // The knight at 2,2 sits diagonally ahead of the pawn at 1,1, while nothing guards the
            // pawn at 6,4, which the AI rook takes.
            Place(PieceType.Knight, 2, 2, Player.Human);
            Place(PieceType.Pawn, 1, 1, Player.Human);
            Place(PieceType.Pawn, 6, 4, Player.Human);
            Run("click 4 0", "wait 1");
            Assert.Equal(V(6, 4), rook.m_Position);
        }

        [Fact]
        public void OneClickPrefersForwardThenNearThenStraight()
        {
            Piece pawn = Place(PieceType.Pawn, 3, 1, Player.Human);
            Run("click 3 2");
            Assert.Equal(V(3, 2), pawn.m_Position);

            // After the restart, one click on 3,2 moves the King rather than the rook at 0,2 on
            // the same row.
            Host.Start();
            Piece rook = Place(PieceType.Rook, 0, 2, Player.Human);
            Run("click 3 2");
            Assert.Equal(V(3, 2), King.m_Position);
            Assert.Equal(V(0, 2), rook.m_Position);
        }

        [Fact]
        public void ScoreDigitsTakeTwoColours()
        {
            Game game = Host.Game;
            // Leading zeros get the first colour and the rest get the second. An all-zero string
            // leaves the second tag empty, and a string without leading zeros leaves the first tag
            // empty.
            Assert.Equal("<color=#444>0000000</color><color=#8F8>420</color>", game.MultiColorNumber("0000000420", "444", "8F8"));
            Assert.Equal("<color=#444>00</color><color=#888></color>", game.MultiColorNumber("00", "444", "888"));
            Assert.Equal("<color=#444></color><color=#888>105</color>", game.MultiColorNumber("105", "444", "888"));
        }

        [Fact]
        public void PixelSizeFitsTheScreen()
        {
            Screen.SetResolution(1080, 1920, false);
            // A 1080 by 1920 screen gives 8, 1920 by 1080 gives 10, and 200 by 100 gives 1.
            Assert.Equal(8, CameraSize.pixelSize);
            Screen.SetResolution(1920, 1080, false);
            Assert.Equal(10, CameraSize.pixelSize);
            Screen.SetResolution(200, 100, false);
            Assert.Equal(1, CameraSize.pixelSize);
        }

        class Listener
        {
            public readonly List<string> m_Heard = new List<string>();

            [Listen("E")]
            public void First(object[] parameters)
            {
                m_Heard.Add(parameters == null ? "null" : parameters.Length.ToString());
                // Registers the listener a second time from inside its first handled event, so
                // that later triggers reach each handler twice.
                if (m_Heard.Count == 1) EventManager.Initialize(this);
            }

            /// <summary>
            /// Private and declared with params, yet it is still found through its Listen
            /// attribute.
            /// </summary>
            [Listen("E")]
            void Second(params object[] parameters)
            {
                m_Heard.Add("second");
            }
        }

        [Fact]
        public void EventsReachTheirListenersInOrder()
        {
            var listener = new Listener();
            EventManager.Initialize();
            EventManager.Initialize(listener);
            // The registration made during this trigger does not add calls to the same trigger.
            // Passing null gives the handler a null array.
            EventManager.Trigger("E", null);
            Assert.Equal(new[] { "null", "second" }, listener.m_Heard);
            // Without arguments, handlers receive an empty array, and both registrations fire in
            // order.
            EventManager.Trigger("E");
            Assert.Equal(new[] { "null", "second", "0", "second", "0", "second" }, listener.m_Heard);
            // Calling Initialize with no listener drops the registrations, so the later trigger
            // adds nothing.
            EventManager.Initialize();
            EventManager.Trigger("E", 1, 2);
            Assert.Equal(6, listener.m_Heard.Count);
        }

        [Fact]
        public void ABoardCellIsTheFloorOfItsPosition()
        {
            // Coordinates are floored relative to the board origin: an x offset of -9 gives -1, a
            // y offset of 17.9 gives 0, and a y offset of -0.5 gives -1.
            Assert.Equal(V(-1, 0), TableGUI.WorldToBoard(new Vector3(-72 - 9, -90 + 17.9f, 0)));
            Assert.Equal(V(0, -1), TableGUI.WorldToBoard(new Vector3(-72, -90.5f, 0)));
        }
    }
}
