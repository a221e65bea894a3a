/*
 * Runs one xUnit test per game job against a freshly started game. Each test sets up the board
 * directly through GameState and the event manager, then drives the game with the host's text
 * commands ("click x y", "drag", "wait s", "press name", "powerup n", "key name") or with
 * Host.Mouse. It then checks the game state, the live components FindObjectsOfType reports, the
 * active objects GameObject.Find returns, and the lines the stubs print. Static stub state, such
 * as Everyplay.s_Supported or Time.timeScale, is shared by every test, so a test that changes it
 * puts it back.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Chessrunner;
using Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Chessrunner.GameState;
using Powerup = Chessrunner.GameState.Powerup;

namespace Tests
{
    /// <summary>
    /// One test a job of shared/JOBS.md, through the game as the example host runs it.
    /// </summary>
    public class JobTests : GameTest
    {
        /// <summary>
        /// GameObject.Find returns only active objects, so this throws a NullReferenceException
        /// whenever the score text is hidden.
        /// </summary>
        static string ScoreText { get { return GameObject.Find("Score").GetComponent<Text>().text; } }

        static HoverCell Hover(int x, int y)
        {
            // Picks the one hover cell that is out of the pool and whose parent sits exactly on
            // the board cell's world position; Single fails if there is none or more than one. The
            // stub Vector3 == compares exactly, so a parent still tweening toward the cell is not
            // matched.
            return Live<HoverCell>().Single(h => !HoverCell.s_Pool.Contains(h.gameObject) && h.transform.parent.position == TableGUI.BoardToWorld(new IntVector2(x, y)));
        }

        /// <summary>
        /// Removing the only human king without sending its event, then waiting five seconds, is
        /// how these tests reach the game-over screen; King's Single() requires that there is
        /// exactly one king to remove.
        /// </summary>
        static void GameOver()
        {
            State.RemovePiece(King, false);
            Run("wait 5");
        }

        [Fact]
        public void J01_NewGameLaysOutLevelOne()
        {
            // Level one starts with the king at (4,1) and, ordered by type, two pawns and a knight
            // between rows 4 and 7.
            Assert.Equal(new IntVector2(4, 1), King.m_Position);
            var opponents = State.GetPieces(Player.AI);
            Assert.Equal(new[] { PieceType.Pawn, PieceType.Pawn, PieceType.Knight }, opponents.Select(p => p.m_PieceType).OrderBy(t => t));
            Assert.All(opponents, p => Assert.InRange(p.m_Position.Y, 4, 7));
            // Pooled grid cells are parked at k_PoolPosition, so this counts only the cells on the
            // board; J09 sees 79 once a single cell has crumbled.
            Assert.Equal(80, Live<GridCell>().Count(c => c.transform.position != GridCell.k_PoolPosition));
            PieceGUI preview = Views().Single(p => p.m_Piece.m_Position.Y == 10);
            Run("wait 1");
            // Checks that, one second after the start, the piece previewed on row 10 is dimmed to
            // 0.3 of the colour's green channel, to four decimal places.
            Assert.Equal(Game.k_Color2.g * 0.3f, preview.m_SpriteRenderer.color.g, 4);
            // The score is shown as ten digits: the leading zeros are in #444 and the significant
            // digits in #888. At 0 all ten digits are zeros and the second span is empty; at 400
            // it reads seven zeros and then 400, as J06 checks.
            Assert.Equal("<color=#444>0000000000</color><color=#888></color>", ScoreText);
            Assert.False(Host.Game.m_GameOverPanel.activeSelf);
        }

        [Fact]
        public void J02_SelectThenMoveToALegalCell()
        {
            GameState.Piece king = King;
            // A click on the king selects it. Row 5 is not a king move from (4,1), so the second
            // click leaves the king in place and the turn with the human.
            Run("click 4 1");
            Assert.Equal(PieceGUI.PieceState.Selected, View(king).State);
            Run("click 4 5");
            Assert.Equal(new IntVector2(4, 1), king.m_Position);
            Assert.Equal(Player.Human, State.m_ActivePlayer);
            // The diagonal step to (3,2) is legal, so the move is played and the turn passes to
            // the AI.
            Run("click 4 1", "click 3 2");
            Assert.Equal(new IntVector2(3, 2), king.m_Position);
            Assert.Equal(Player.AI, State.m_ActivePlayer);
        }

        [Fact]
        public void J03_DropLandsOnTheNearestMoveOrGoesHome()
        {
            GameState.Piece king = King;
            GameState.Piece knight = Place(PieceType.Knight, 1, 1, Player.Human);
            // (2,1) is no knight move from (1,1), so the dropped knight keeps its cell and its
            // view returns to it within the half-second wait.
            Run("drag 1 1 2 1", "wait 0.5");
            Assert.Equal(new IntVector2(1, 1), knight.m_Position);
            Assert.Equal(TableGUI.BoardToWorld(knight.m_Position), View(knight).transform.position);
            // Dropping the king on (4,4), out of its reach, lands it on its nearest legal cell,
            // (4,2).
            Run("drag 4 1 4 4", "wait 0.5");
            Assert.Equal(new IntVector2(4, 2), king.m_Position);
            Assert.Equal(TableGUI.BoardToWorld(king.m_Position), View(king).transform.position);
        }

        [Fact]
        public void J04_OneClickMovesTheBestPiece()
        {
            // No piece is selected first: the single click on (5,2) moves the king there,
            // diagonally from (4,1).
            Run("click 5 2");
            Assert.Equal(new IntVector2(5, 2), King.m_Position);
        }

        [Fact]
        public void J05_HoverAndSelectionHighlight()
        {
            GameState.Piece king = King;
            // Hovering the king marks it Hovered and lights (4,2) as a Target.
            Host.Mouse(4, 1, 2);
            Assert.Equal(PieceGUI.PieceState.Hovered, View(king).State);
            Assert.Equal(HoverCell.HoverState.Target, Hover(4, 2).State);
            Assert.True(Hover(4, 2).m_SpriteRenderer.enabled);
            // Hovering (3,2), a cell the king can reach, marks the king as a Potential mover.
            Host.Mouse(3, 2, 2);
            Assert.Equal(PieceGUI.PieceState.Potential, View(king).State);
            // Once the king is selected, hovering (5,2) tints the king yellow, marks that cell
            // HoveredTarget and the other reachable cell (3,2) ActiveTarget, and leaves (4,5)
            // unlit.
            Run("click 4 1");
            Host.Mouse(5, 2, 2);
            Assert.Equal(Color.yellow, View(king).m_ColorTween.m_TargetColor);
            Assert.Equal(HoverCell.HoverState.ActiveTarget, Hover(3, 2).State);
            Assert.Equal(HoverCell.HoverState.HoveredTarget, Hover(5, 2).State);
            Assert.False(Hover(4, 5).m_SpriteRenderer.enabled);
            // The cell at (3,2) is removed and, after 1.1 seconds, created again; its hover colour
            // must then be back to gray, not keep its earlier target state.
            Events.EventManager.Trigger("OnRemoveCell", new IntVector2(3, 2));
            Run("wait 1.1");
            Events.EventManager.Trigger("OnCreateCell", new IntVector2(3, 2));
            Host.Mouse(4, 2, 2);
            Assert.Equal(Color.gray, Hover(3, 2).m_ColorTween.m_TargetColor);
        }

        [Fact]
        public void J06_CaptureScoresAndTurnsThePieceOver()
        {
            // The king captures a rook placed straight ahead for 400 points, and the captured type
            // comes back as a human rook on (4,1), the cell the king left.
            ClearOpponents();
            GameState.Piece rook = Place(PieceType.Rook, 4, 2, Player.AI);
            Run("click 4 2", "wait 0.1");
            Assert.DoesNotContain(rook, State.m_Pieces);
            Assert.Equal(400, State.m_Points);
            Assert.Equal(new IntVector2(4, 1), Human(PieceType.Rook).m_Position);
            // While the shown score counts up toward 400, the digits are in #8F8 and m_ShownScore
            // is strictly between 0 and 400; three seconds later it has settled in the plain
            // colours.
            Assert.Contains("<color=#8F8>", ScoreText);
            Assert.InRange(Host.Game.m_ShownScore, 1, 399);
            Run("wait 3");
            Assert.Equal("<color=#444>0000000</color><color=#888>400</color>", ScoreText);
        }

        [Fact]
        public void J07_TheOpponentAnswersOrPasses()
        {
            ClearOpponents();
            // With one AI pawn on (0,8), the AI answers within two seconds by stepping it to (0,7)
            // and hands the turn back.
            GameState.Piece pawn = Place(PieceType.Pawn, 0, 8, Player.AI);
            Run("click 4 2");
            Assert.Equal(Player.AI, State.m_ActivePlayer);
            Run("wait 2");
            Assert.Equal(new IntVector2(0, 7), pawn.m_Position);
            Assert.Equal(Player.Human, State.m_ActivePlayer);
            // With no opponents left, the turn is back with the human half a second after the
            // move.
            ClearOpponents();
            Run("click 4 3", "wait 0.5");
            Assert.Equal(Player.Human, State.m_ActivePlayer);
            Place(PieceType.Pawn, 0, 8, Player.AI);
            Place(PieceType.Pawn, 7, 8, Player.AI);
            // timeScale is raised only around this move and reset before the next wait, so the
            // later checks run at normal speed.
            Time.timeScale = 100;
            Run("click 4 4", "wait 0.05");
            Time.timeScale = 1;
            Run("wait 0.5");
            Assert.Equal(Player.Human, State.m_ActivePlayer);
            // The opponents' positions are recorded so the next check can see that one of them
            // moved after the human's move.
            var before = State.GetPieces(Player.AI).Select(p => p.m_Position).ToArray();
            Run("click 4 5", "wait 2");
            Assert.NotEqual(before, State.GetPieces(Player.AI).Select(p => p.m_Position));
        }

        [Fact]
        public void J08_AMoveInTheOpponentsTurnIsPlayedLater()
        {
            ClearOpponents();
            Place(PieceType.Pawn, 0, 8, Player.AI);
            // The second click comes during the AI's turn: the king stays on (4,2) at first, and
            // the queued move to (4,3) is played within two seconds.
            Run("click 4 2", "click 4 3");
            Assert.Equal(new IntVector2(4, 2), King.m_Position);
            Run("wait 2");
            Assert.Equal(new IntVector2(4, 3), King.m_Position);
        }

        [Fact]
        public void J09_TheBoardCrumblesAndMovesUp()
        {
            // A human pawn on (0,0) is lost when the first cell of row 0 crumbles, which is when
            // m_SplitX reaches 1.
            GameState.Piece lost = Place(PieceType.Pawn, 0, 0, Player.Human);
            WaitUntil(() => State.m_SplitX == 1, 5);
            Assert.DoesNotContain(lost, State.m_Pieces);
            Assert.False(State.IsInsideVisibleBoard(new IntVector2(0, 0)));
            Assert.Equal(79, Live<GridCell>().Count(c => c.transform.position != GridCell.k_PoolPosition));
            // m_SplitX runs up to 7 and then changes once the row has gone. Afterwards m_MinY is
            // 1, a new AI piece stands on row 10, a preview view stands on row 11, and the camera
            // target is 18 units per row times m_MinY 1.
            WaitUntil(() => State.m_SplitX == 7, 20);
            WaitUntil(() => State.m_SplitX != 7, 5);
            Assert.Equal(1, State.m_MinY);
            Assert.Contains(State.GetPieces(Player.AI), p => p.m_Position.Y == 10);
            Assert.Contains(Views(), p => p.m_Piece.m_Position.Y == 11);
            Assert.Equal(18f, Camera.main.GetComponent<PositionTween>().TargetPosition.y);
        }

        [Fact]
        public void J10_FiresComeDownAndBurn()
        {
            ClearOpponents();
            // Marks column 3 of an 8-wide row as burning, sets it in the state and announces it
            // for row 10, the way the game would.
            bool[] fires = new bool[8];
            fires[3] = true;
            State.m_NextRowFires = fires;
            Events.EventManager.Trigger("OnNextRowFires", fires, 10);
            WaitUntil(() => State.m_MinY == 1, 25);
            Assert.Equal(new[] { new IntVector2(3, 10) }, State.m_Fires);
            GameState.Piece burnt = Place(PieceType.Pawn, 3, 9, Player.AI);
            SpriteRenderer fire = Live<FireGUI>().Single().GetComponent<SpriteRenderer>();
            Sprite frame = fire.sprite;
            // After one human move and a second, the fire has moved from (3,10) down to (3,9). It
            // burns the pawn placed there, its view follows, and its sprite has changed frame.
            Run("click 4 2", "wait 1");
            Assert.Equal(new[] { new IntVector2(3, 9) }, State.m_Fires);
            Assert.DoesNotContain(burnt, State.m_Pieces);
            Assert.Equal(TableGUI.BoardToWorld(new IntVector2(3, 9)), fire.transform.position);
            Assert.NotEqual(frame, fire.sprite);
        }

        [Fact]
        public void J11_ADiamondGivesAPowerup()
        {
            var cell = new IntVector2(4, 2);
            // The diamond is added to the state and announced as the game would do. The king's
            // step onto it must remove it and its view and leave exactly one power-up, matching
            // the power-up component and the host's "Powerups:" line.
            State.m_Diamonds.Add(cell);
            Events.EventManager.Trigger("OnCreateDiamond", cell);
            Run("click 4 2", "wait 1");
            Assert.Empty(State.m_Diamonds);
            Assert.Null(GameObject.Find("DiamondPrefab(Clone)"));
            var powerup = (Powerup)State.m_Powerups.Single();
            Assert.Equal(powerup, Live<Chessrunner.Powerup>().Single().m_PowerupType);
            Assert.Contains("Powerups: " + powerup, Host.Show());
        }

        [Theory]
        [InlineData(Powerup.Archery, 3)]
        [InlineData(Powerup.RoyalWedding, 1)]
        [InlineData(Powerup.TwoKings, 1)]
        [InlineData(Powerup.Potion, 2)]
        [InlineData(Powerup.Berserk, 2)]
        [InlineData(Powerup.Prayer, 2)]
        [InlineData(Powerup.Meditation, 0)]
        [InlineData(Powerup.KingsGuard, 8)]
        public void J12_APowerupButtonUsesIt(Powerup powerup, int bursts)
        {
            // Same layout for every case: the king on (4,1) with a pawn on (2,1) and a knight on
            // (6,1); AI pieces are a rook on (2,5), a pawn on (6,6) and a queen on (0,8). bursts
            // is the number of particle effects the power-up leaves.
            ClearOpponents();
            GameState.Piece pawn = Place(PieceType.Pawn, 2, 1, Player.Human);
            GameState.Piece knight = Place(PieceType.Knight, 6, 1, Player.Human);
            Place(PieceType.Rook, 2, 5, Player.AI);
            Place(PieceType.Pawn, 6, 6, Player.AI);
            Place(PieceType.Queen, 0, 8, Player.AI);
            GivePowerup(powerup);
            // The half-second wait comes before "powerup 0" is used. Afterwards the power-up
            // button and the state's list must both be empty.
            Run("wait 0.5", "powerup 0");
            Assert.Equal(bursts, Live<ParticleAutoDelete>().Length);
            Assert.Empty(Live<Chessrunner.Powerup>());
            Assert.Empty(State.m_Powerups);
            switch (powerup)
            {
                case Powerup.Archery:
                    // Archery removes all three opponents, one burst each.
                    Assert.Empty(State.GetPieces(Player.AI));
                    break;
                case Powerup.RoyalWedding:
                    Assert.Equal(new IntVector2(5, 1), Human(PieceType.Queen).m_Position);
                    break;
                case Powerup.TwoKings:
                    Assert.Equal(new[] { new IntVector2(4, 1), new IntVector2(5, 1) }, State.GetPieces(Player.Human, PieceType.King).Select(k => k.m_Position));
                    break;
                case Powerup.Potion:
                    Assert.Equal(new[] { PieceType.Knight, PieceType.Bishop }, new[] { pawn.m_PieceType, knight.m_PieceType });
                    break;
                case Powerup.Berserk:
                    // Berserk moves the pawn onto the rook at (2,5) and the knight onto the AI
                    // pawn at (6,6). The queen, which neither can reach, stays: two bursts.
                    Assert.Equal(new[] { new IntVector2(2, 5), new IntVector2(6, 6) }, new[] { pawn.m_Position, knight.m_Position });
                    Assert.Equal(PieceType.Queen, State.GetPieces(Player.AI).Single().m_PieceType);
                    break;
                case Powerup.Prayer:
                    Assert.Equal(new[] { PieceType.Bishop, PieceType.Bishop }, new[] { pawn.m_PieceType, knight.m_PieceType });
                    break;
                case Powerup.Meditation:
                    Assert.Equal(float.MaxValue, State.TimeBetweenCellDrop);
                    break;
                case Powerup.KingsGuard:
                    // KingsGuard adds eight pieces, matching its eight bursts, to the three humans
                    // placed; (3,1) gets a knight and (3,0) a bishop.
                    Assert.Equal(11, State.GetPieces(Player.Human).Count);
                    Assert.Equal(PieceType.Knight, State.GetPiece(new IntVector2(3, 1)).m_PieceType);
                    Assert.Equal(PieceType.Bishop, State.GetPiece(new IntVector2(3, 0)).m_PieceType);
                    break;
            }
        }

        [Fact]
        public void J12_BerserkWithManyPiecesOfOneType()
        {
            ClearOpponents();
            // Sixteen human pawns on rows 2 and 3 face eight AI pawns on row 6. Berserk must take
            // each AI pawn exactly once, giving eight bursts and no opponents left.
            for (int x = 0; x < 8; x++)
            {
                Place(PieceType.Pawn, x, 2, Player.Human);
                Place(PieceType.Pawn, x, 3, Player.Human);
                Place(PieceType.Pawn, x, 6, Player.AI);
            }
            GivePowerup(Powerup.Berserk);
            Run("wait 0.5", "powerup 0");
            Assert.Equal(8, Live<ParticleAutoDelete>().Length);
            Assert.Empty(State.GetPieces(Player.AI));
        }

        [Fact]
        public void J13_TheKingOnTheLevelLineLevelsUp()
        {
            // The king starts on (4,13), one step below the level line on row 14.
            GameState.Piece king = KingBelowLevelLine();
            LineGUI line = Live<LineGUI>().Single(l => l.name == "LineGUI 14");
            // Reaching the line raises the level to 2, scores 1000 and gives the turn back to the
            // human. It adds a knight on (3,14), moves m_MinY to 12 and the camera target to 12 ×
            // 18 = 216, and lays out five opponents and one diamond; the line turns active green.
            Run("click 4 14", "wait 1");
            Assert.Equal(2, State.m_Level);
            Assert.Equal(1000, State.m_Points);
            Assert.Equal(Player.Human, State.m_ActivePlayer);
            Assert.Equal(new IntVector2(3, 14), Human(PieceType.Knight).m_Position);
            Assert.Equal(12, State.m_MinY);
            Assert.Equal(12 * 18f, Camera.main.GetComponent<PositionTween>().TargetPosition.y);
            Assert.Equal(5, State.GetPieces(Player.AI).Count);
            Assert.Single(State.m_Diamonds);
            Assert.Equal(LineGUI.LineState.Active, line.State);
            Assert.Equal(new Color(0.2f, 1f, 0.2f, 1), line.m_SpriteRenderer.color);
        }

        [Fact]
        public void J13_TheLevelElevenLayoutHoldsAllItsPieces()
        {
            KingBelowLevelLine();
            // Moving from level 10 to level 11 with System.Random seeded 0 makes the generated
            // layout the same on every run.
            State.m_Level = 10;
            State.m_Random = new System.Random(0);
            // Wait(5000) returns false if the click has not returned within five seconds, so the
            // test fails instead of blocking the run. The layout must then hold 16 nonzero entries
            // in m_PrecalcLevel.
            Assert.True(Task.Run(() => Run("click 4 14")).Wait(5000));
            Assert.Equal(11, State.m_Level);
            Assert.Equal(16, State.m_PrecalcLevel.Count(t => t > 0));
        }

        [Fact]
        public void J14_TheLastKingFallsAndTheGameEnds()
        {
            ClearOpponents();
            // The AI rook on (4,6) has a clear column down to the king on (4,1). The pawn move at
            // (0,3) hands it the turn, and the Archery power-up is never used.
            GameState.Piece rook = Place(PieceType.Rook, 4, 6, Player.AI);
            Place(PieceType.Pawn, 0, 2, Player.Human);
            GivePowerup(Powerup.Archery);
            Run("click 0 3");
            WaitUntil(() => State.m_GameEnded, 2);
            // The rook has taken the king, the game has ended with time slowed below 1, and a
            // tombstone stands.
            Assert.Equal(new IntVector2(4, 1), rook.m_Position);
            Assert.True(Time.timeScale < 1);
            Assert.NotNull(GameObject.Find("TombstonePrefab(Clone)"));
            // Five seconds later the rook's view has faded out and the panel is fully shown with
            // level, score and highscore. The score text reads GAMEOVER, unused power-ups are
            // gone, and a Highscore pref has been saved.
            Run("wait 5");
            Assert.Equal(0f, View(rook).m_SpriteRenderer.color.a);
            Assert.Equal(1f, GameObject.Find("Panel").GetComponent<CanvasGroup>().alpha);
            Assert.Contains("Panel: LEVEL 1 SCORE 0000000000 HIGHSCORE 0000000000", Host.Show());
            Assert.Contains("GAMEOVER", ScoreText);
            Assert.Empty(Live<Chessrunner.Powerup>());
            PlayerPrefs.path = PlayerPrefs.path;
            Assert.True(PlayerPrefs.HasKey("Highscore"));
        }

        [Fact]
        public void J15_RestartStartsAFreshGame()
        {
            // Restart must build a new Game object in its first-turn state, not reuse the ended
            // one.
            Game ended = Host.Game;
            GameOver();
            Run("press Restart");
            Assert.StartsWith("Level 1, your turn", Host.Run("show"));
            Assert.NotSame(ended, Host.Game);
            Assert.False(State.m_GameEnded);
            Assert.Equal(new IntVector2(4, 1), King.m_Position);
            Assert.False(Host.Game.m_GameOverPanel.activeSelf);
        }

        [Fact]
        public void J16_EscapeQuitsOnceTheGameEnded()
        {
            // Escape is ignored while the game runs and quits only after the game has ended.
            Run("key Escape");
            Assert.False(Engine.quit);
            GameOver();
            Run("key Escape");
            Assert.True(Engine.quit);
        }

        [Fact]
        public void J17_SoundsAndTheAudioSwitch()
        {
            ClearOpponents();
            Place(PieceType.Rook, 4, 2, Player.AI);
            // Printed() is called first to drop earlier output, so only the capture's sounds are
            // compared, and in order: the capture sound at volume 1, then the king move at 0.1.
            Printed();
            Run("click 4 2");
            Assert.Equal(new[] { "Sound: Eat at volume 1", "Sound: Move King at volume 0.1" }, Printed().Split('\n').Where(l => l.StartsWith("Sound")).Select(l => l.Trim()));
            GivePowerup(Powerup.Meditation);
            Run("wait 0.5", "powerup 0");
            GameOver();
            string printed = Printed();
            Assert.Contains("Sound: Levelup at volume 1", printed);
            Assert.Contains("Sound: Gameover at volume 0.2", printed);
            // Pressing Audio turns sound off before restarting, so the later move and power-up
            // must print no Sound line. The Audio button must show the AudioOff sprite, and after
            // quitting the saved AudioEnabled pref must be 0.
            Run("press Audio", "press Restart", "wait 0.1", "click 4 2", "wait 1");
            GivePowerup(Powerup.Meditation);
            Run("wait 0.5", "powerup 0");
            Assert.DoesNotContain("Sound:", Printed());
            Assert.Equal("AudioOff", GameObject.Find("Audio").GetComponent<Image>().sprite.name);
            Application.Quit();
            PlayerPrefs.path = PlayerPrefs.path;
            Assert.Equal(0, PlayerPrefs.GetInt("AudioEnabled"));
        }

        [Fact]
        public void J18_AnalyticsEvents()
        {
            var cell = new IntVector2(4, 2);
            State.m_Diamonds.Add(cell);
            Events.EventManager.Trigger("OnCreateDiamond", cell);
            Run("click 4 2", "wait 1", "powerup 0");
            KingBelowLevelLine();
            Run("click 4 14");
            GameOver();
            Run("press Replay");
            string printed = Printed();
            // The diamond here gives Archery. The level-up to 2 and the game over at level 2 with
            // 1000 points must appear as design events; "Session = " is matched by its prefix
            // only.
            foreach (string line in new[] { "Session = ", "Powerup_collect : Archery", "Powerup_used : Archery", "Level = 2", "Gameover = 2", "Score = 1000", "Replay = 1000" })
                Assert.Contains("GA event: " + line, printed);
        }

        [Fact]
        public void J19_AnAdAtGameOver()
        {
            GameOver();
            string printed = Printed();
            // Both lines must be present and in this order; IndexOf gives -1 for a missing line,
            // so a missing ads line makes this false or the order wrong.
            Assert.True(printed.IndexOf("Ads: initialised") < printed.IndexOf("Ads: no ad is shown"));
            Assert.Contains("Skipped", printed);
        }

        [Fact]
        public void J20_GameplayIsRecordedAndReplayed()
        {
            ClearOpponents();
            Place(PieceType.Pawn, 0, 8, Player.AI);
            Printed();
            // Recording starts once a move has been played; "wait 1.5" lets the AI answer first.
            Run("click 4 2", "wait 1.5");
            Assert.Contains("Recording started", Printed());
            GameOver();
            Assert.Contains("Recording stopped", Printed());
            RawImage thumbnail = GameObject.Find("Everyplaythumb").GetComponent<RawImage>();
            Assert.NotNull(thumbnail.texture);
            // The stub thumbnail is 320 × 180. The rect crops it to x from 0.25 to 0.75 (pixels 80
            // to 240) and y from 30 to 150 of 180, a centred 160 × 120 area.
            Assert.Equal(new Rect(0.25f, 30f / 180, 0.5f, 120f / 180), thumbnail.uvRect);
            Run("press Replay");
            // The stub's replay line lists the metadata the game set while recording: level 1 and
            // score 0.
            Assert.Contains("Everyplay: plays the last recording (level 1, score 0)", Printed());
        }

        [Fact]
        public void J20_ReplayIsHiddenWithoutRecording()
        {
            // s_Supported is static and is shared with the tests that run after this one, so
            // finally restores it even when an assertion fails.
            Everyplay.s_Supported = false;
            try
            {
                GameState.Piece pawn = Place(PieceType.Pawn, 0, 2, Player.Human);
                GameOver();
                // Without recording, the Replay button is not active, and the host answers the
                // press with this message instead of null.
                Assert.Equal("no active button Replay", Host.Run("press Replay"));
                State.RemovePiece(pawn, false);
                Run("wait 5");
                Assert.Null(GameObject.Find("Replay"));
            }
            finally
            {
                Everyplay.s_Supported = true;
            }
        }

        [Fact]
        public void J21_LayoutFollowsTheScreen()
        {
            // Checks the camera size, panel sprites, score font size and the Audio button's size
            // and position the layout chose for the host's screen.
            Assert.Equal(120f, Camera.main.orthographicSize);
            Assert.Equal("Toppanel 3", GameObject.Find("Bg1").GetComponent<Image>().sprite.name);
            Assert.Equal("Bottompanel 3", GameObject.Find("Bg2").GetComponent<Image>().sprite.name);
            Assert.Equal(40, GameObject.Find("Score").GetComponent<Text>().fontSize);
            Assert.Equal(new Vector2(64, 64), GameObject.Find("Audio").GetComponent<RectTransform>().sizeDelta);
            Assert.Equal(new Vector3(-254, -476, 0), GameObject.Find("Audio").transform.localPosition);
        }

        [Fact]
        public void J22_Md5AsLowercaseHex()
        {
            // These are the known MD5 digests of the empty string and of "abc"; they also fix the
            // lowercase hex output.
            Assert.Equal("d41d8cd98f00b204e9800998ecf8427e", MD5Wrapper.Md5Sum(""));
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", MD5Wrapper.Md5Sum("abc"));
        }

        [Fact]
        public void J23_EffectComponents()
        {
            var go = new GameObject("effects");
            go.AddComponent<SpriteRenderer>();
            go.AddComponent<TextMesh>();
            // go is active, so each tween wakes inside AddComponent, before its target is assigned
            // on the next line.
            var position = go.AddComponent<PositionTween>();
            position.m_UseCurve = true;
            position.TargetPosition = new Vector3(10, 0, 0);
            go.AddComponent<ColorTween>().m_TargetColor = Color.red;
            go.AddComponent<ScaleTween>().m_TargetScale = new Vector3(2, 2, 2);
            go.AddComponent<TextColorTween>().m_TargetColor = Color.green;

            var fire = new GameObject("fire");
            fire.AddComponent<SpriteRenderer>();
            fire.AddComponent<FireGUI>();
            var animated = new GameObject("animated");
            // animated stays inactive while its components are added, so AddComponent does not
            // wake the animation. Its sprites and m_Loop are therefore set before SetActive(true)
            // wakes it.
            animated.SetActive(false);
            animated.AddComponent<SpriteRenderer>();
            var animation = animated.AddComponent<SimpleSpriteAnimation>();
            animation.m_Animation = new[] { new Sprite(), new Sprite(), new Sprite() };
            animation.m_Loop = false;
            animated.SetActive(true);

            var burst = new GameObject("burst");
            burst.AddComponent<ParticleSystem>().duration = 0.5f;
            burst.AddComponent<ParticleAutoDelete>();
            // After two frames the half-second burst still exists. After 100 more frames the burst
            // has deleted itself, every tween has reached its target, the non-looping animation
            // rests on its last sprite and has stopped, and the fire has left its first frame.
            Engine.Frames(2);
            Assert.NotNull(GameObject.Find("burst"));
            Assert.Equal(Assetmanager.s_Fire[0], fire.GetComponent<SpriteRenderer>().sprite);
            Engine.Frames(100);
            Assert.Equal(new Vector3(10, 0, 0), go.transform.localPosition);
            Assert.Equal(Color.red, go.GetComponent<SpriteRenderer>().color);
            Assert.Equal(new Vector3(2, 2, 2), go.transform.localScale);
            Assert.Equal(Color.green, go.GetComponent<TextMesh>().color);
            Assert.Null(GameObject.Find("burst"));
            Assert.Equal(animation.m_Animation[2], animated.GetComponent<SpriteRenderer>().sprite);
            Assert.False(animation.playing);
            Assert.NotEqual(Assetmanager.s_Fire[0], fire.GetComponent<SpriteRenderer>().sprite);
        }
    }
}
