/*
 * Holds and advances a chess runner game: an 8-wide, 10-high window onto an endless board whose
 * bottom row loses one cell per timed tick while a pre-rolled row of AI pieces, diamonds and fires
 * enters at the top. StartGame must run first, as it builds the level layout and places the human
 * king. Methods share m_Pieces, m_Diamonds, m_Fires and the window edges m_MinY and m_SplitX, and
 * most changes are announced through EventManager.Trigger. A human king reaching a new highest row
 * that is a multiple of k_LevelUpFrequency levels up through Reboot. Move generation is static
 * over passed-in lists, so copied lists can be evaluated without touching live state.
 */
using UnityEngine;
using Events;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Chessrunner {
    /// <summary>
    /// Y grows toward the top of the window: human pawns advance by +1 in Y and AI pawns by -1, and
    /// new rows enter at m_MinY + k_BoardHeight.
    /// </summary>
    public class GameState {

        /// <summary>
        /// Factor for the fast drop interval used while no human piece is near the bottom;
        /// TimeBetweenCellDrop scales it by 5 / distance, so it is not a fixed interval.
        /// </summary>
        public const float k_EmptyBoardTick = 0.25f;
        /// <summary>
        /// These three terms build the slow drop interval used once a human piece is in the bottom
        /// two rows: a base of 1.5 s on level 1 and L seconds on level L above it, plus a share per
        /// human and per AI piece.
        /// </summary>
        public const float k_BaseTimeTick = 0.5f;
        public const float k_MoreTimePerPiece = 0.3f;
        public const float k_MoreTimePerOpponentPiece = 0.15f;
        /// <summary>
        /// Chance per entering row of one diamond, taken only while m_DiamondsThisLevel is above
        /// zero.
        /// </summary>
        public const float k_DiamondChancePerRow = 0.25f;
        /// <summary>
        /// Base fire chance per row; GetFiresForNextRow adds 0.1 per level on top.
        /// </summary>
        public const float k_FireChancePerRow = 0.2f;

        /// <summary>
        /// k_LevelUpFrequency is the number of rows per level: level L starts at row (L - 1) * 14,
        /// and the king levels up on rows 14, 28, 42 and so on.
        /// </summary>
        public const int k_BoardWidth = 8, k_BoardHeight = 10, k_LevelUpFrequency = 14;
        public const int k_SafeZoneHeight = 4;
        public const int k_MaxSpawnPerRow = 5;
        /// <summary>
        /// Diamonds placed directly by InstantiateDiamonds at each level start;
        /// k_MaxDiamondsPerLevel is the budget that entering rows may add afterwards.
        /// </summary>
        public const int k_DiamondsPerReboot = 1;
        public const int k_MaxDiamondsPerLevel = 3;
        public const int k_MaxPowerups = 3;
        public const int k_MaxPiecesForFirstLevel = 10;

        public enum Player {
            Human,
            AI
        }

        public enum Powerup {
            None,
            Archery,
            RoyalWedding,
            TwoKings,
            Potion,
            Berserk,
            Prayer,
            Meditation,
            KingsGuard
        }

        /// <summary>
        /// The values are also points multipliers, column indexes into k_PresetLevels, and the
        /// codes stored in m_PrecalcLevel and m_NextRow, where 0 means an empty cell; Reboot walks
        /// them from King down to Pawn.
        /// </summary>
        public enum PieceType
        {
            King = 6,
            Queen = 5,
            Rook = 4,
            Bishop = 3,
            Knight = 2,
            Pawn = 1
        }

        /// <summary>
        /// Clone copies every field, and IntVector2 is a struct (it is used as a Nullable), so a
        /// clone's position changes independently of the source.
        /// </summary>
        public class Piece : ICloneable {
            public PieceType m_PieceType;
            public IntVector2 m_Position;
            public Player m_Owner;
            /// <summary>
            /// m_HasMoved is cleared for all pieces by ChangeTurn; m_HasMovedSinceStart is never
            /// cleared in this class.
            /// </summary>
            public bool m_HasMoved;
            public bool m_HasMovedSinceStart;
            /// <summary>
            /// Seconds since the scene loaded, from Unity's Time.timeSinceLevelLoad, stamped at
            /// construction.
            /// </summary>
            public float m_TimeCreated;

            public Piece() {
                m_TimeCreated = Time.timeSinceLevelLoad;
            }

            public Piece(IntVector2 position, PieceType pieceType, Player owner) {
                m_Position = position;
                m_PieceType = pieceType;
                m_Owner = owner;
                m_TimeCreated = Time.timeSinceLevelLoad;
            }

            /// <summary>
            /// A piece may capture only while it has not moved this turn.
            /// </summary>
            public bool CanDestroy {
                get {
                    return !m_HasMoved;
                }
            }

            public object Clone() {
                // The parameterless constructor stamps the current time first; the initializer
                // then overwrites it with the source's m_TimeCreated.
                return new Piece() {
                    m_PieceType = this.m_PieceType,
                    m_Position = this.m_Position,
                    m_Owner = this.m_Owner,
                    m_HasMoved = this.m_HasMoved,
                    m_HasMovedSinceStart = this.m_HasMovedSinceStart,
                    m_TimeCreated = this.m_TimeCreated
                };
            }
        }

        /// <summary>
        /// Rows are levels 0 to 11 and columns are PieceType codes 0 to 5, giving how many of each
        /// type the level layout holds; row 0 and column 0 are all zero, and levels above 11 reuse
        /// row 11. Level 3's row {0,3,1,1,0,0} means 3 pawns, 1 knight and 1 bishop.
        /// </summary>
        public readonly int[,] k_PresetLevels = new int[,] {
            { 0, 0, 0, 0, 0, 0 },
            { 0, 2, 1, 0, 0, 0 },
            { 0, 3, 1, 1, 0, 0 },
            { 0, 3, 1, 1, 1, 0 },
            { 0, 3, 1, 1, 1, 1 },
            { 0, 3, 2, 2, 1, 1 },
            { 0, 3, 2, 2, 2, 1 },
            { 0, 3, 2, 2, 3, 2 },
            { 0, 3, 2, 3, 3, 2 },
            { 0, 3, 2, 3, 3, 3 },
            { 0, 3, 2, 3, 4, 3 },
            { 0, 3, 2, 4, 4, 3 }
        };

        /// <summary>
        /// Cap on the total piece count, human plus AI, beyond which GetRowOfOpponents adds
        /// nothing; indexed by level, with levels above 5 using 25.
        /// </summary>
        public readonly int[] k_MaxPieceCount = new int[] { 0, 7, 10, 15, 20, 25 };

        /// <summary>
        /// 64-cell layout of the current level's AI pieces: index = rows above the level's start
        /// row * 8 + column, value a PieceType code or 0.
        /// </summary>
        public int[] m_PrecalcLevel;
        /// <summary>
        /// Contents of the row that enters above the window next, rolled one row ahead so listeners
        /// can preview it through the OnNextRow events; each array is k_BoardWidth long.
        /// </summary>
        public int[] m_NextRow;
        public bool[] m_NextRowDiamonds;
        public bool[] m_NextRowFires;
        /// <summary>
        /// Board positions of diamonds and fires; fires step one row down each time the AI's turn
        /// begins.
        /// </summary>
        public List<IntVector2> m_Diamonds, m_Fires;
        public List<Piece> m_Pieces;

        public int m_Level = 1;
        public int m_Points = 0;
        /// <summary>
        /// Held power-ups as Powerup codes; a list index is the slot reported by OnCollectPowerup
        /// and checked by OnUsePowerup.
        /// </summary>
        public List<int> m_Powerups;
        public Player m_ActivePlayer;
        /// <summary>
        /// Seconds gathered since the last cell dropped, compared against TimeBetweenCellDrop in
        /// Tick.
        /// </summary>
        public float m_TimeSinceLastCellDrop = 0;
        public bool m_GameEnded;
        /// <summary>
        /// Diamonds that entering rows may still add this level; GetDiamondsForNextRow spends it
        /// and InstantiateDiamonds refills it to k_MaxDiamondsPerLevel, while its initial 0 blocks
        /// row diamonds.
        /// </summary>
        public int m_DiamondsThisLevel = 0;
        /// <summary>
        /// Count of cells already dropped from the bottom row, left to right; on reaching 8 the row
        /// is gone and this returns to 0.
        /// </summary>
        public int m_SplitX;
        /// <summary>
        /// Y of the window's bottom row.
        /// </summary>
        public int m_MinY;
        /// <summary>
        /// Highest Y the human king has reached; 1 matches the king's starting row.
        /// </summary>
        public int m_KingMaxPosition = 1;
        /// <summary>
        /// While true, TimeBetweenCellDrop returns float.MaxValue so no cell drops; ChangeTurn
        /// clears it.
        /// </summary>
        public bool m_InMeditation;
        public System.Random m_Random;

        public GameState() {
            m_Random = new System.Random();
            m_GameEnded = false;
            m_Diamonds = new List<IntVector2>();
            m_Fires = new List<IntVector2>();
            m_Pieces = new List<Piece>();
            m_Powerups = new List<int>();
        }

        /// <summary>
        /// Order matters: the layout and the first next-row rolls come first, AI pieces are placed
        /// from that layout, and the king goes last at (4, m_MinY + 1), which is (4, 1) on a fresh
        /// state, below the layout's rows 4 to 7.
        /// </summary>
        public void StartGame() {
            InitializePrecalcLevel(1);
            InstantiateAIPieces(1);
            EventManager.Initialize(this);
            InitializeKing();
        }

        private void InitializeKing() {
            var piece = CreateNewPiece(PieceType.King, new IntVector2(4, m_MinY + 1), Player.Human);
            Events.EventManager.Trigger("OnNewPiece", new object[] { piece, false });
        }

        /// <summary>
        /// k_PresetLevels.Length counts all 72 elements, so Length / 6 - 1 is 11, the highest
        /// preset row. The entering row's pieces are rolled before its diamonds and diamonds before
        /// fires, because diamond placement avoids piece columns and fire placement avoids both.
        /// </summary>
        private void InitializePrecalcLevel(int level) {
            m_PrecalcLevel = new int[8 * 8];
            level = Math.Min(k_PresetLevels.Length / 6 - 1, level);
            int minIndex = 4 * 8;

            int maxIndex = m_PrecalcLevel.Length;
            // Pawns (type 1) may use layout indexes 32..62, which start at layout row 4. The other
            // types use 48..63, which start at row 6, so the 13 of level 11 fit beside 3 pawns.
            // Random.Next excludes its upper bound.
            for (int i = 1; i <= 5; ++i) {
                int maxIndex1 = (i == 1) ? maxIndex - 1 : maxIndex;
                int minIndex1 = (i == 1) ? minIndex : minIndex + 2 * 8;
                AddToPrecalcLevel((PieceType)i, k_PresetLevels[level, i], minIndex1, maxIndex1);
            }

            m_NextRow = GetRowOfOpponents(m_MinY + k_BoardHeight);
            m_NextRowDiamonds = GetDiamondsForNextRow(m_MinY + k_BoardHeight);
            m_NextRowFires = GetFiresForNextRow(m_MinY + k_BoardHeight);
        }


        /// <summary>
        /// Draws random indexes in [minIndex, maxIndex) until it hits an empty slot, once per
        /// piece, so count must not exceed the free slots in that range.
        /// </summary>
        private void AddToPrecalcLevel(PieceType pieceType, int count, int minIndex, int maxIndex) {
            for (int i = 0; i < count; ++i) {
                int index = -1;
                while (index < 0 || m_PrecalcLevel[index] != 0) {
                    index = m_Random.Next(minIndex, maxIndex);
                }
                m_PrecalcLevel[index] = (int)pieceType;
            }
        }

        /// <summary>
        /// Walks the 80 cells of an 8 x 10 block starting at the level's first row, (level - 1) *
        /// 14 (the / 8 undoes the * 8), filling empty cells from m_PrecalcLevel. X advances and
        /// wraps to the next row at 8; occupied cells, such as those holding human pieces placed by
        /// Reboot, are skipped.
        /// </summary>
        private void InstantiateAIPieces(int level) {
            int increment = level - 1;
            int leveltop = increment * 8 * k_LevelUpFrequency;
            var position = new IntVector2(0, leveltop / 8);
            for (int i = 0; i < k_BoardWidth * k_BoardHeight; ++i) {
                if (GetPiece(position) == null) {
                    AddNewPrecalcPiece(position);
                }

                position.X++;
                if (position.X >= k_BoardWidth) {
                    position.X = 0;
                    position.Y++;
                }
            }
        }

        /// <summary>
        /// Rolls at most one diamond for row y: with chance 0.25 and a positive budget, up to 50
        /// random columns are tried and the first without a piece in m_NextRow is taken, spending
        /// one from the budget. If every try lands on a piece column the row gets none. The result
        /// is announced with y even when empty.
        /// </summary>
        private bool[] GetDiamondsForNextRow(int y) {
            var attemptsLeft = 50;
            var positions = new bool[k_BoardWidth];
            if ((m_Random.NextDouble() < k_DiamondChancePerRow) && (m_DiamondsThisLevel > 0)) {
                int xPos = m_Random.Next(0, k_BoardWidth);
                while (attemptsLeft > 0) {
                    if (m_NextRow[xPos] == 0) {
                        positions[xPos] = true;
                        m_DiamondsThisLevel--;
                        break;
                    }

                    xPos = m_Random.Next(0, k_BoardWidth);
                    --attemptsLeft;
                }
            }
            Events.EventManager.Trigger("OnNextRowDiamonds", new object[] { positions, y });
            return positions;
        }

        /// <summary>
        /// Chance is 0.2 + 0.1 * level: 0.5 at level 3, 0.7 at level 5, certain from level 8. A
        /// column qualifies only if the entering row has no piece or diamond there and no existing
        /// fire or diamond shares that X at any height; up to 50 columns are tried.
        /// </summary>
        private bool[] GetFiresForNextRow(int y) {
            var positions = new bool[k_BoardWidth];
            var attemptsLeft = 50;

            // Fires only appear from level 3 on, with a chance that grows with the level.
            if ((m_Random.NextDouble() < (k_FireChancePerRow + m_Level * 0.1f)) && m_Level > 2) {
                int xPos = m_Random.Next(0, k_BoardWidth);
                while (attemptsLeft > 0) {
                    if (m_NextRow[xPos] == 0 && !m_NextRowDiamonds[xPos] && m_Fires.FindAll(pos => pos.X == xPos).Count == 0 && m_Diamonds.FindAll(pos => pos.X == xPos).Count == 0) {
                        positions[xPos] = true;
                        break;
                    }

                    xPos = m_Random.Next(0, k_BoardWidth);
                    --attemptsLeft;
                }
            }
            Events.EventManager.Trigger("OnNextRowFires", new object[] { positions, y });
            return positions;
        }

        /// <summary>
        /// Places a diamond at each flagged column of row y.
        /// </summary>
        private void InstantiateDiamondsForRow(int y, bool[] diamonds) {
            for (int i = 0; i < k_BoardWidth; ++i) {
                if (diamonds[i]) {
                    CreateDiamond(new IntVector2(i, y));
                }
            }
        }

        /// <summary>
        /// Places a fire at each flagged column of row y.
        /// </summary>
        private void InstantiateFiresForRow(int y, bool[] fires) {
            for (int i = 0; i < k_BoardWidth; ++i) {
                if (fires[i]) {
                    CreateFire(new IntVector2(i, y));
                }
            }
        }

        /// <summary>
        /// Refills the budget and places k_DiamondsPerReboot diamonds on row (level - 1) * 14 + 5
        /// or + 6, for level 2 row 19 or 20. A spot is kept only if no piece stands there and the
        /// upcoming row has no fire in its column; continue exits the loop because spawnPos is no
        /// longer null, while any other draw is reset and redrawn.
        /// </summary>
        private void InstantiateDiamonds(int level) {
            m_DiamondsThisLevel = k_MaxDiamondsPerLevel;
            IntVector2? spawnPos = null;

            int increment = level - 1;
            int leveltop = increment * k_LevelUpFrequency + 5, toplevel = leveltop + 2;
            for (int j = 0; j < k_DiamondsPerReboot; j++) {

                while (spawnPos == null) {
                    spawnPos = new IntVector2(m_Random.Next(0, k_BoardWidth), m_Random.Next(leveltop, toplevel));
                    if (GetPiece(spawnPos.Value) == null && !m_NextRowFires[spawnPos.Value.X]) {
                        continue;
                    }
                    spawnPos = null;
                }

                CreateDiamond(spawnPos.Value);
                spawnPos = null;
            }
        }

        private void CreateDiamond(IntVector2 position) {
            m_Diamonds.Add(position);
            EventManager.Trigger("OnCreateDiamond", new object[] { position });
        }

        private void CreateFire(IntVector2 position) {
            m_Fires.Add(position);
            EventManager.Trigger("OnCreateFire", new object[] { position });
        }

        /// <summary>
        /// A power-up move (powerup true) leaves both moved flags as they were, so the piece can
        /// still act this turn; a normal move sets both. Only human pieces collect diamonds: the
        /// rolled power-up is announced with the slot index it is about to take, appended, and the
        /// diamond removed.
        /// </summary>
        public void MovePiece(Piece piece, IntVector2 from, IntVector2 to, bool powerup) {
            piece.m_Position = to;
            piece.m_HasMoved = !powerup || piece.m_HasMoved;
            piece.m_HasMovedSinceStart = !powerup || piece.m_HasMovedSinceStart;
            EventManager.Trigger("OnPieceMoved", new object[] { piece, from, to, powerup });
            if (m_Diamonds.Contains(to) && piece.m_Owner == Player.Human) {
                Powerup newPowerup = GetNewPowerup();
                EventManager.Trigger("OnCollectPowerup", new object[] { newPowerup, m_Powerups.Count, to });
                m_Powerups.Add((int)newPowerup);
                RemoveDiamond(to);
            }
        }

        /// <summary>
        /// Redraws up to 100 times while the draw is already held, Powerups.CanPowerup rejects it
        /// for this state, or it is TwoKings or RoyalWedding before level 3; after 100 redraws the
        /// last draw is returned as it is.
        /// </summary>
        private Powerup GetNewPowerup() {
            int attempts = 0;
            Powerup newPowerup = GetRandomPowerup();
            while (attempts < 100 && (m_Powerups.Contains((int)newPowerup) || !Powerups.CanPowerup(newPowerup, this) || (m_Level < 3 && newPowerup == Powerup.TwoKings) || (m_Level < 3 && newPowerup == Powerup.RoyalWedding))) {
                newPowerup = GetRandomPowerup();
                attempts++;
            }
            return newPowerup;
        }

        /// <summary>
        /// Random.Next excludes its upper bound, so codes 1 to 6 come out, Archery through Prayer;
        /// Meditation (7) and KingsGuard (8) are not drawn here.
        /// </summary>
        private Powerup GetRandomPowerup() {
            return (Powerup)m_Random.Next(1, (int)Powerup.Meditation);
        }

        /// <summary>
        /// The game-over flag is recomputed only when a king leaves, and is set only when no human
        /// king remains, so losing one of several human kings does not end the game. OnGameOver
        /// follows OnPieceRemoved.
        /// </summary>
        public void RemovePiece(Piece piece, bool powerup) {
            m_Pieces.Remove(piece);
            if (piece.m_PieceType == PieceType.King) m_GameEnded = CheckForWin();
            EventManager.Trigger("OnPieceRemoved", new object[] { piece, powerup });
            if (m_GameEnded) EventManager.Trigger("OnGameOver", new object[0]);
        }

        /// <summary>
        /// The removal event is raised even when no diamond lies at the position.
        /// </summary>
        public void RemoveDiamond(IntVector2 position) {
            EventManager.Trigger("OnRemoveDiamond", new object[] { position });
            if (m_Diamonds.Contains(position))
                m_Diamonds.Remove(position);
        }

        /// <summary>
        /// Clears the piece (as a normal removal), diamond and fire at the cell before announcing
        /// the cell itself, so listeners see its contents leave first.
        /// </summary>
        public void RemoveCell(IntVector2 position) {
            Piece piece = GetPiece(position);
            if (piece != null) {
                RemovePiece(piece, false);
            }
            if (m_Diamonds.Contains(position)) {
                RemoveDiamond(position);
            }
            if (m_Fires.Contains(position)) {
                RemoveFire(position);
            }
            EventManager.Trigger("OnRemoveCell", new object[] { position });
        }

        /// <summary>
        /// Only announces the cell; cells are not stored here, the visible area being derived from
        /// m_MinY and m_SplitX.
        /// </summary>
        public void CreateCell(IntVector2 position) {
            EventManager.Trigger("OnCreateCell", new object[] { position });
        }

        /// <summary>
        /// Spends held slot parameters[1], expecting parameters[0] to be its Powerup code. Requests
        /// are dropped outside the human turn or for an index past the list end. The slot is
        /// emptied before DoPowerup runs, so the effect sees the list without it.
        /// </summary>
        [Events.Listen("OnUsePowerup")]
        public void OnUsePowerup(object[] parameters) {
            // Check that the power-up at the selected index is still the one
            // the user chose before using it.
            Powerup powerup = (Powerup)(int)parameters[0];
            int index = (int)parameters[1];
            if (m_ActivePlayer != Player.Human) return;

            if (index >= m_Powerups.Count) return;

            if (m_Powerups[index] == (int)powerup) {
                m_Powerups.RemoveAt(index);
                DoPowerup(powerup);
                EventManager.Trigger("OnPowerupUsed", new object[] { powerup, index });
            }
        }

        /// <summary>
        /// Once the timer exceeds TimeBetweenCellDrop, the leftmost remaining bottom cell
        /// (m_SplitX, m_MinY) is removed and the window advances. The timer resets to 0 rather than
        /// subtracting the interval, so at most one cell drops per call; after game over it keeps
        /// growing but nothing drops.
        /// </summary>
        public void Tick(float deltaTime) {
            m_TimeSinceLastCellDrop += deltaTime;

            if (m_TimeSinceLastCellDrop > TimeBetweenCellDrop && !m_GameEnded) {
                // Remove cell from the left
                RemoveCell(new IntVector2(m_SplitX, m_MinY));
                IncrementBoard();
                m_TimeSinceLastCellDrop = 0;
            }
        }

        /// <summary>
        /// d is the number of rows between the bottom row and the lowest human piece. With d &gt; 0
        /// drops are fast: d = 5 and m_SplitX = 4 give 0.25 * (1 + 0.125) = 0.28 s. Once a human
        /// piece is in the bottom two rows, level 1 with 2 human and 10 AI pieces gives 1.5 + 0.6 +
        /// 1.5 = 3.6 s.
        /// </summary>
        public float TimeBetweenCellDrop {
            get {
                if (m_InMeditation) {
                    return float.MaxValue;
                }

                // With no human pieces GetMinPieceY returns int.MaxValue, which leads to a large
                // positive d and the fast branch.
                int humanYDistance = GetMinPieceY(Player.Human) - m_MinY - 1;

                if (humanYDistance > 0) {
                    return k_EmptyBoardTick * (5.0f / humanYDistance + m_SplitX * 0.25f / k_BoardWidth);
                } else if (m_Level == 1) {
                    return k_BaseTimeTick * 3 + k_MoreTimePerPiece * GetPieceCount(Player.Human) + k_MoreTimePerOpponentPiece * GetPieceCount(Player.AI);
                } else {
                    return k_BaseTimeTick * m_Level * 2 + k_MoreTimePerPiece * GetPieceCount(Player.Human) + k_MoreTimePerOpponentPiece * GetPieceCount(Player.AI);
                }
            }
        }

        /// <summary>
        /// Runs once per dropped cell. After the eighth, a row is created just above the window,
        /// filled from the pre-rolled arrays, and each array is rerolled for the next row right
        /// after use. Pieces, diamonds, fires in that order, because each roll checks the earlier
        /// ones, and the fire roll also checks m_Diamonds, which now holds this row's diamonds.
        /// Only then does m_MinY rise and OnMoveBoard report old and new bottom rows.
        /// </summary>
        private void IncrementBoard() {
            m_SplitX++;
            if (m_SplitX >= k_BoardWidth) {
                int nextRowY = m_MinY + k_BoardHeight;
                CreateRow(nextRowY);
                InstantiatePieces(nextRowY, m_NextRow);
                m_NextRow = GetRowOfOpponents(nextRowY + 1);
                InstantiateDiamondsForRow(nextRowY, m_NextRowDiamonds);
                m_NextRowDiamonds = GetDiamondsForNextRow(nextRowY + 1);
                InstantiateFiresForRow(nextRowY, m_NextRowFires);
                m_NextRowFires = GetFiresForNextRow(nextRowY + 1);

                m_MinY++;
                m_SplitX = 0;
                EventManager.Trigger("OnMoveBoard", new object[] { m_MinY - 1, m_MinY });
            }
        }

        private void CreateRow(int y) {
            for (int x = 0; x < k_BoardWidth; x++) {
                CreateCell(new IntVector2(x, y));
            }
        }

        /// <summary>
        /// Creates an AI piece for each nonzero code in the row array.
        /// </summary>
        private void InstantiatePieces(int y, int[] pieces) {
            for (int x = 0; x < k_BoardWidth; x++) {
                if (pieces[x] > 0) {
                    Piece nextRowPiece = CreateNewPiece((PieceType)pieces[x], new IntVector2(x, y), Player.AI);
                    EventManager.Trigger("OnNewPiece", new object[] { nextRowPiece, false });
                }
            }
        }

        /// <summary>
        /// Types are drawn from Pawn up to the level number, capped at Queen, so level 1 rolls only
        /// pawns. Example: level 2 with 4 human, 1 AI and a draw of -1 gives min(2, 5) = 2, the
        /// level cap is 10 - 5 = 5, so 2 pieces go into random free columns.
        /// </summary>
        private int[] GetRowOfOpponents(int y) {
            // The maximum number of possible piece types in a single round. This grows as the
            // levels progress. 
            int maxPieceType = 5;

            var myPieces = GetPieces(Player.Human);
            var row = new int[k_BoardWidth];

            // The maximum piece count per level is dictated by the total sum of pieces
            // in the specific level
            int maxPieceCount = Math.Max(Mathf.Min(myPieces.Count - GetPieceCount(Player.AI) + m_Random.Next(-2, 0), k_MaxSpawnPerRow), 1);
            maxPieceType = Math.Min(maxPieceType, m_Level);
            maxPieceCount = Mathf.Min(k_MaxPieceCount[Math.Min(m_Level, k_MaxPieceCount.Length - 1)] - m_Pieces.Count, maxPieceCount);

            for (int i = 0; i < maxPieceCount; ++i) {
                int index = -1;
                var pieceType = (PieceType)m_Random.Next(1, maxPieceType + 1);

                while (index < 0 || row[index] != 0) {
                    index = m_Random.Next(0, row.Length);
                }
                row[index] = (int)pieceType;
            }

            Events.EventManager.Trigger("OnNextRowPieces", new object[] { row, y });
            return row;
        }

        private int GetPieceCount(Player player) {
            return GetPieces(player).Count;
        }

        /// <summary>
        /// Gives every piece its move back. When the AI's turn begins, fires step down, walking
        /// from the end because MoveFire may remove the current entry and shift the indexes still
        /// to come. Meditation lasts only until the next turn change.
        /// </summary>
        public void ChangeTurn() {
            m_InMeditation = false;
            m_ActivePlayer = m_ActivePlayer == Player.Human ? Player.AI : Player.Human;
            foreach (Piece piece in m_Pieces) {
                piece.m_HasMoved = false;
            }
            if (m_ActivePlayer == Player.AI) {
                // Move Fire (AI)
                for (int i = m_Fires.Count - 1; i >= 0; --i) {
                    MoveFire(i);
                }
            }
            Events.EventManager.Trigger("OnTurnChange", new object[] { m_ActivePlayer });
        }

        /// <summary>
        /// Any piece on the square below is destroyed as a power-up removal. If that square lies
        /// outside the window, below m_MinY or on an already dropped bottom cell, the fire is
        /// removed instead of moved.
        /// </summary>
        public void MoveFire(int index) {
            if (m_Fires.Count <= index) return;
            var currentPos = m_Fires[index];
            var nextPos = currentPos + new IntVector2(0, -1);
            var piece = GetPiece(nextPos);
            if (piece != null) {
                RemovePiece(piece, true);
            }
            if (IsInsideVisibleBoard(nextPos, m_MinY, m_SplitX)) {
                m_Fires[index] = nextPos;
                Events.EventManager.Trigger("OnFireMove", new object[] { currentPos, nextPos });
            } else {
                RemoveFire(currentPos);
            }
        }

        private void RemoveFire(IntVector2 pos) {
            m_Fires.Remove(pos);
            EventManager.Trigger("OnFireRemove", new object[] { pos });
        }

        /// <summary>
        /// Positions below m_MinY are ignored. The index is relative to the current level's start
        /// row: at level 2, (3, 20) gives 20 * 8 + 3 - 112 = 51, layout row 6, column 3. Level 1
        /// announces OnNewPiece, later levels OnNewPieceAfterReboot.
        /// </summary>
        public void AddNewPrecalcPiece(IntVector2 position) {
            if (position.Y < m_MinY) return;
            var arrayPos = position.Y * 8 + position.X - (m_Level - 1) * 8 * k_LevelUpFrequency;

            if (arrayPos < m_PrecalcLevel.Length && m_PrecalcLevel[arrayPos] > 0) {
                Piece piece = CreateNewPiece((PieceType)m_PrecalcLevel[arrayPos], new IntVector2(position.X, position.Y), Player.AI);
                if (m_Level == 1) {
                    EventManager.Trigger("OnNewPiece", new object[] { piece, false });
                } else {
                    EventManager.Trigger("OnNewPieceAfterReboot", new object[] { piece });
                }
            }
        }

        /// <summary>
        /// The move must be among the piece's current moves and the piece still on the board. A
        /// capture is resolved before the mover lands; taking a non-pawn AI piece also gives the
        /// human a new piece of that type on the square the mover just left. The turn passes only
        /// without a level-up, since Reboot hands the turn to the human. m_KingMaxPosition is
        /// raised after the level check, which compares against the previous maximum.
        /// </summary>
        public bool TryMove(Piece piece, IntVector2 newPosition) {
            var possibleMoves = GetPossibleMoves(piece);
            var isValidMove = possibleMoves.Contains(newPosition);
            // If the piece still exists
            if (isValidMove && m_Pieces.Contains(piece)) {
                var oldPosition = piece.m_Position;
                var otherPiece = GetPiece(m_Pieces, newPosition);
                if (otherPiece != null) {
                    EatPiece(otherPiece, piece);
                }
                MovePiece(piece, oldPosition, newPosition, false);
                if (otherPiece != null && otherPiece.m_Owner == Player.AI &&
                    otherPiece.m_PieceType != PieceType.Pawn) {
                    Piece eatenPiece = CreateNewPiece(otherPiece.m_PieceType, oldPosition, Player.Human);
                    Events.EventManager.Trigger("OnNewPieceAfterEat", new object[] { eatenPiece });
                }

                bool levelUp = LevelUpChecks(piece, newPosition);
                if (!levelUp) ChangeTurn();
                if (piece.m_PieceType == PieceType.King && piece.m_Owner == Player.Human) {
                    m_KingMaxPosition = Math.Max(newPosition.Y, m_KingMaxPosition);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Awards 1000 points times the level being completed, 1000 for leaving level 1, then
        /// increments the level so Reboot builds the new one. OnLevelUp fires before the rebuild
        /// and OnPostLevelUp after it.
        /// </summary>
        public bool LevelUpChecks(Piece piece, IntVector2 newPosition) {
            bool levelUp = CheckForLevelUp(piece, newPosition);
            if (levelUp) {
                m_Points += m_Level * 1000;
                m_Level++;
                EventManager.Trigger("OnLevelUp", new object[0]);
                Reboot();
                EventManager.Trigger("OnPostLevelUp", new object[0]);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Points are given only for AI victims; the victim is announced with its eater before
        /// removal.
        /// </summary>
        private void EatPiece(Piece otherPiece, Piece eater) {
            if (otherPiece.m_Owner == Player.AI) {
                PointsForEating(otherPiece);
            }
            EventManager.Trigger("OnPlayerEaten", new object[] { otherPiece, eater });
            RemovePiece(otherPiece, false);
        }

        /// <summary>
        /// Points are the type value times 100 times the level: a queen (5) on level 3 gives 1500.
        /// </summary>
        private void PointsForEating(Piece otherPiece) {
            if (otherPiece.m_Owner == Player.Human)
                return;
            int pointsGiven = (int)otherPiece.m_PieceType * 100 * m_Level;
            EventManager.Trigger("OnPointsIncrease", new object[] { pointsGiven, otherPiece.m_Position });
            m_Points += pointsGiven;
        }

        /// <summary>
        /// Adds to the live list without an event; callers raise the event that fits the situation.
        /// </summary>
        public Piece CreateNewPiece(PieceType type, IntVector2 position, Player owner) {
            Piece piece = new Piece(position, type, owner);
            m_Pieces.Add(piece);
            return piece;
        }

        // Reboot method
        public void Reboot() {

            // Needs a human king, whose position anchors everything below. All diamonds, fires and
            // AI pieces go, the lists walked backwards or copied because removal mutates them. The
            // level's reward piece is a Knight at level 2, Bishop at 3, Rook at 4 and Queen from
            // 5, created at (4, king Y - 10).
            var king = GetKing();
            var opponentPieces = GetPieces(Player.AI);

            for (int i = m_Diamonds.Count - 1; i >= 0; --i) {
                RemoveDiamond(m_Diamonds[i]);
            }

            for (int i = m_Fires.Count - 1; i >= 0; --i) {
                RemoveFire(m_Fires[i]);
            }

            foreach (var piece in opponentPieces) {
                RemovePiece(piece, false);
            }

            // Create the next level's user piece to be placed after reboot
            Piece newPiece = CreateNewPiece((PieceType)Math.Min(5, m_Level), new IntVector2(4, king.m_Position.Y - 10), Player.Human);
            if (newPiece != null) {
                Events.EventManager.Trigger("OnNewPiece", new object[] { newPiece, true });
            }

            // Move all human pieces to secret area in order to have them come fluidly in to battle
            foreach (var piece in GetPieces(Player.Human)) {
                // Every other human piece, the new one included, is parked 1000 rows down so
                // GetPiece sees the area around the king as free while spots are assigned.
                if (piece != king) {
                    piece.m_Position.Y -= 1000;
                }
            }

            // The king's own square is occupied, so the search starts from the squares beside it.
            IntVector2 lastEmptyPosition = GetNextEmptyPosition(king.m_Position, king.m_Position);

            // Iterate the user pieces in a specific order, so that queens are closest
            // to the king, followed by rooks, bishops and knights. Pawns have the highest
            // spawning height. 
            for (int i = (int)PieceType.King; i >= (int)PieceType.Pawn; --i) {

                // Ignore the king, it's already at the right height. 
                foreach (var piece in GetPieces(Player.Human, (PieceType)i)) {
                    if (piece == king) {
                        continue;
                    }
                    // The from position adds the 1000 rows back so listeners see the move from the
                    // piece's earlier square.
                    MovePiece(piece, piece.m_Position + new IntVector2(0, 1000), lastEmptyPosition, false);
                    // MovePiece set both flags; only m_HasMoved is cleared again, so
                    // m_HasMovedSinceStart stays set.
                    piece.m_HasMoved = false;

                    // The search resumes from the spot just filled, which is now occupied.
                    lastEmptyPosition = GetNextEmptyPosition(lastEmptyPosition, king.m_Position);
                }
            }

            // Set the view on the board around the kings position
            MoveBoard(king.m_Position.Y - 2);

            // Initialize level schematic
            InitializePrecalcLevel(m_Level);

            // Instantiate AI pieces
            InstantiateAIPieces(m_Level);

            // Instantiate diamonds
            InstantiateDiamonds(m_Level);

            // The king may move on the first turn of the new level, and the human moves first.
            king.m_HasMoved = false;
            m_ActivePlayer = Player.Human;
        }

        // Figures out the next proper empty position to place the next piece. This method
        // has two purposes, it finds the next-best-empty piece when a position is already
        // taken, as well as finds a spot that alternates left and right of the king,
        // moving outwards row by row. 
        private IntVector2 GetNextEmptyPosition(IntVector2 position, IntVector2 kingPosition) {
            // The window matches the one Reboot sets through MoveBoard(king Y - 2): rows king Y -
            // 2 to king Y + 7. The first check skips the visibility test, so a free start is
            // returned as is.
            var minRow = kingPosition.Y - 2;
            var maxRow = minRow + k_BoardHeight;

            if (GetPiece(position) == null) {
                Debug.Log(position);
                return position;
            }

            // With the king at x = 4 the columns visited are 3, 5, 2, 6, 1, 7, 0, 8, -1, 9 and
            // onward, left then right, moving outward; off-board columns fail the visibility test,
            // and once |x| reaches 16 the search moves up a row back at the king's column. If no
            // row below maxRow has room, a position on row maxRow is returned.
            while (position.Y < maxRow) {
                if (IsInsideVisibleBoard(position, minRow, 0) && GetPiece(position) == null) {
                    return position;
                }
                // Increment Y when we get past the edges in order to continue on the next row. 
                if (Math.Abs(position.X) >= 2 * k_BoardWidth) {
                    position.Y++;
                    position.X = kingPosition.X;
                } else {
                    // Mirror the position around the king, stepping one further out on the left side. 
                    position.X = (2 * kingPosition.X - position.X) +
                        ((position.X >= kingPosition.X) ? -1 : 0);
                }
            }

            return position;
        }

        /// <summary>
        /// True when the human king moves to a multiple of 14 above any row it reached before, so
        /// returning to an old level-up row does nothing.
        /// </summary>
        private bool CheckForLevelUp(Piece piece, IntVector2 to) {
            if (piece.m_Owner == Player.Human && piece.m_PieceType == PieceType.King && to.Y % k_LevelUpFrequency == 0 && to.Y > m_KingMaxPosition)
                return true;
            return false;
        }

        /// <summary>
        /// Same test with a spacing of 3 rows.
        /// </summary>
        private bool CheckForSubLevelUp(Piece piece, IntVector2 to) {
            if (piece.m_Owner == Player.Human && piece.m_PieceType == PieceType.King && to.Y % 3 == 0 && to.Y > m_KingMaxPosition)
                return true;
            return false;
        }

        /// <summary>
        /// Each row from m_MinY up to toY - 1 is cleared cell by cell, removing what stands there,
        /// and a row is created 10 above it: for m_MinY 3 and toY 12, rows 3 to 11 go and 13 to 21
        /// appear. m_SplitX is reset first so the new bottom row starts whole.
        /// </summary>
        private void MoveBoard(int toY) {
            m_SplitX = 0;
            for (int y = m_MinY; y < toY; y++) {
                for (int x = 0; x < k_BoardWidth; x++) {
                    RemoveCell(new IntVector2(x, y));
                }
                CreateRow(y + k_BoardHeight);
            }
            EventManager.Trigger("OnMoveBoard", new object[] { m_MinY, toY });
            m_MinY = toY;
        }

        /// <summary>
        /// True when no human king is left; RemovePiece uses it as the game-over condition.
        /// </summary>
        private bool CheckForWin() {
            foreach (var piece in m_Pieces) {
                if (piece.m_PieceType == PieceType.King && piece.m_Owner == Player.Human) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Dispatches to the matching Powerups routine; None, and any value without a case, does
        /// nothing.
        /// </summary>
        public void DoPowerup(Powerup powerup) {
            switch (powerup) {
                case Powerup.Archery: Powerups.DoArchery(this); break;
                case Powerup.KingsGuard: Powerups.DoKingsGuard(this); break;
                case Powerup.RoyalWedding: Powerups.DoRoyalWedding(this); break;
                case Powerup.TwoKings: Powerups.DoTwoKings(this); break;
                case Powerup.Potion: Powerups.DoPotion(this); break;
                case Powerup.Berserk: Powerups.DoBerserk(this); break;
                case Powerup.Meditation: Powerups.DoMeditation(this); break;
                case Powerup.Prayer: Powerups.DoPrayer(this); break;
            }
        }

        #region Move Validation

        // Returns IntVector2 array of possible positions piece can move to
        public IntVector2[] GetPossibleMoves(Piece piece, bool canDestroy) {
            // The canDestroy argument is not passed on; capture rights come from the piece inside
            // the static overload.
            return GetPossibleMoves(m_Pieces, m_Diamonds, m_Fires, piece, false, m_MinY, m_SplitX);
        }

        /// <summary>
        /// overrideHasMoved lets a caller bypass the moved-this-turn rule.
        /// </summary>
        public IntVector2[] GetPossibleMoves(Piece piece, bool canDestroy, bool overrideHasMoved) {
            return GetPossibleMoves(m_Pieces, m_Diamonds, m_Fires, piece, overrideHasMoved, m_MinY, m_SplitX);
        }

        public IntVector2[] GetPossibleMoves(Piece piece) {
            return GetPossibleMoves(m_Pieces, m_Diamonds, m_Fires, piece, false, m_MinY, m_SplitX);
        }

        // Returns IntVector2 array of possible positions pieceToMove can move to
        // List of pieces must be passed as an argument to allow calculation of 
        // AI's decision
        public static IntVector2[] GetPossibleMoves(List<Piece> pieces, List<IntVector2> diamonds, List<IntVector2> fires, Piece piece, int minY, int splitX) {
            return GetPossibleMoves(pieces, diamonds, fires, piece, false, minY, splitX);
        }

        /// <summary>
        /// A piece that already moved this turn has no moves unless overrideHasMoved is set. Inside
        /// the branch the capture flag is always true, since reaching it needs an unmoved piece,
        /// which is what CanDestroy tests, or the override.
        /// </summary>
        public static IntVector2[] GetPossibleMoves(List<Piece> pieces, List<IntVector2> diamonds, List<IntVector2> fires, Piece piece, bool overrideHasMoved, int minY, int splitX) {
            if (!piece.m_HasMoved || overrideHasMoved) {
                switch (piece.m_PieceType) {
                    case PieceType.Bishop: return GetPossibleMovesForBishop(pieces, diamonds, fires, piece.m_Owner, piece.m_Position, piece.CanDestroy || overrideHasMoved, minY, splitX);
                    case PieceType.King: return GetPossibleMovesForKing(pieces, diamonds, fires, piece.m_Owner, piece.m_Position, piece.CanDestroy || overrideHasMoved, minY, splitX);
                    case PieceType.Knight: return GetPossibleMovesForKnight(pieces, diamonds, fires, piece.m_Owner, piece.m_Position, piece.CanDestroy || overrideHasMoved, minY, splitX);
                    case PieceType.Pawn: return GetPossibleMovesForPawn(pieces, diamonds, fires, piece.m_Owner, piece.m_Position, piece.CanDestroy || overrideHasMoved, minY, splitX);
                    case PieceType.Queen: return GetPossibleMovesForQueen(pieces, diamonds, fires, piece.m_Owner, piece.m_Position, piece.CanDestroy || overrideHasMoved, minY, splitX);
                    case PieceType.Rook: return GetPossibleMovesForRook(pieces, diamonds, fires, piece.m_Owner, piece.m_Position, piece.CanDestroy || overrideHasMoved, minY, splitX);
                }
            }
            return new IntVector2[0];
        }

        /// <summary>
        /// Four diagonal rays; 50 exceeds any board span, so rays end only at blockers or the
        /// window edge.
        /// </summary>
        public static IntVector2[] GetPossibleMovesForBishop(List<Piece> pieces, List<IntVector2> diamonds, List<IntVector2> fires, Player owner, IntVector2 position, bool canDestroy, int minY, int splitX) {
            var moves = new List<IntVector2>();
            moves.AddRange(GetPossibleMoves(pieces, diamonds, fires, owner, position, new IntVector2(-1, -1), 50, canDestroy, minY, splitX));
            moves.AddRange(GetPossibleMoves(pieces, diamonds, fires, owner, position, new IntVector2(1, -1), 50, canDestroy, minY, splitX));
            moves.AddRange(GetPossibleMoves(pieces, diamonds, fires, owner, position, new IntVector2(1, 1), 50, canDestroy, minY, splitX));
            moves.AddRange(GetPossibleMoves(pieces, diamonds, fires, owner, position, new IntVector2(-1, 1), 50, canDestroy, minY, splitX));
            return moves.ToArray();
        }

        /// <summary>
        /// Eight rays of a single step each.
        /// </summary>
        public static IntVector2[] GetPossibleMovesForKing(List<Piece> pieces, List<IntVector2> diamonds, List<IntVector2> fires, Player owner, IntVector2 position, bool canDestroy, int minY, int splitX) {
            var moves = new List<IntVector2>();
            moves.AddRange(GetPossibleMoves(pieces, diamonds, fires, owner, position, new IntVector2(1, 0), 1, canDestroy, minY, splitX));
            moves.AddRange(GetPossibleMoves(pieces, diamonds, fires, owner, position, new IntVector2(-1, 0), 1, canDestroy, minY, splitX));
            moves.AddRange(GetPossibleMoves(pieces, diamonds, fires, owner, position, new IntVector2(0, 1), 1, canDestroy, minY, splitX));
            moves.AddRange(GetPossibleMoves(pieces, diamonds, fires, owner, position, new IntVector2(0, -1), 1, canDestroy, minY, splitX));
            moves.AddRange(GetPossibleMoves(pieces, diamonds, fires, owner, position, new IntVector2(-1, -1), 1, canDestroy, minY, splitX));
            moves.AddRange(GetPossibleMoves(pieces, diamonds, fires, owner, position, new IntVector2(1, -1), 1, canDestroy, minY, splitX));
            moves.AddRange(GetPossibleMoves(pieces, diamonds, fires, owner, position, new IntVector2(1, 1), 1, canDestroy, minY, splitX));
            moves.AddRange(GetPossibleMoves(pieces, diamonds, fires, owner, position, new IntVector2(-1, 1), 1, canDestroy, minY, splitX));
            return moves.ToArray();
        }

        /// <summary>
        /// A jump is kept when its square is not held by an own piece (or by any piece if capture
        /// is off), lies in the window, holds no fire, and for the AI holds no diamond. Pieces in
        /// between do not block.
        /// </summary>
        public static IntVector2[] GetPossibleMovesForKnight(List<Piece> pieces, List<IntVector2> diamonds, List<IntVector2> fires, Player owner, IntVector2 position, bool canDestroy, int minY, int splitX) {
            var moves = new List<IntVector2>();
            var moveArray = new IntVector2[8];

            var i = 0;
            moveArray[i++] = (new IntVector2(-1, 2));
            moveArray[i++] = (new IntVector2(-2, 1));
            moveArray[i++] = (new IntVector2(-2, -1));
            moveArray[i++] = (new IntVector2(-1, -2));
            moveArray[i++] = (new IntVector2(1, -2));
            moveArray[i++] = (new IntVector2(2, -1));
            moveArray[i++] = (new IntVector2(2, 1));
            moveArray[i++] = (new IntVector2(1, 2));

            for (i = 0; i < 8; ++i) {
                var move = moveArray[i];
                var piece = GetPiece(pieces, position + move);
                if (piece != null && (piece.m_Owner == owner || !canDestroy)) {
                    continue;
                }
                var m = position + move;
                if (IsInsideVisibleBoard(m, minY, splitX)) {
                    if (owner == Player.Human || !diamonds.Contains(m)) {
                        if (!fires.Contains(m)) {
                            moves.Add(m);
                        }
                    }
                }
            }
            return moves.ToArray();
        }

        /// <summary>
        /// The forward step is a one-square ray with capture off, so any piece ahead blocks it. A
        /// forward diagonal is added only when an enemy stands there and capture is allowed.
        /// </summary>
        public static IntVector2[] GetPossibleMovesForPawn(List<Piece> pieces, List<IntVector2> diamonds, List<IntVector2> fires, Player owner, IntVector2 position, bool canDestroy, int minY, int splitX) {
            int direction = owner == Player.Human ? 1 : -1;
            var moves = new List<IntVector2>();
            moves.AddRange(GetPossibleMoves(pieces, diamonds, fires, owner, position, new IntVector2(0, direction), 1, false, minY, splitX));
            Piece piece1 = GetPiece(pieces, position + new IntVector2(-1, direction));
            Piece piece2 = GetPiece(pieces, position + new IntVector2(1, direction));
            if (piece1 != null && piece1.m_Owner != owner && canDestroy) {
                moves.Add(position + new IntVector2(-1, direction));
            }
            if (piece2 != null && piece2.m_Owner != owner && canDestroy) {
                moves.Add(position + new IntVector2(1, direction));
            }
            return moves.ToArray();
        }

        /// <summary>
        /// Rook and bishop rays combined.
        /// </summary>
        public static IntVector2[] GetPossibleMovesForQueen(List<Piece> pieces, List<IntVector2> diamonds, List<IntVector2> fires, Player owner, IntVector2 position, bool canDestroy, int minY, int splitX) {
            var moves = new List<IntVector2>();
            moves.AddRange(GetPossibleMoves(pieces, diamonds, fires, owner, position, new IntVector2(1, 0), 50, canDestroy, minY, splitX));
            moves.AddRange(GetPossibleMoves(pieces, diamonds, fires, owner, position, new IntVector2(-1, 0), 50, canDestroy, minY, splitX));
            moves.AddRange(GetPossibleMoves(pieces, diamonds, fires, owner, position, new IntVector2(0, 1), 50, canDestroy, minY, splitX));
            moves.AddRange(GetPossibleMoves(pieces, diamonds, fires, owner, position, new IntVector2(0, -1), 50, canDestroy, minY, splitX));
            moves.AddRange(GetPossibleMoves(pieces, diamonds, fires, owner, position, new IntVector2(-1, -1), 50, canDestroy, minY, splitX));
            moves.AddRange(GetPossibleMoves(pieces, diamonds, fires, owner, position, new IntVector2(1, -1), 50, canDestroy, minY, splitX));
            moves.AddRange(GetPossibleMoves(pieces, diamonds, fires, owner, position, new IntVector2(1, 1), 50, canDestroy, minY, splitX));
            moves.AddRange(GetPossibleMoves(pieces, diamonds, fires, owner, position, new IntVector2(-1, 1), 50, canDestroy, minY, splitX));
            return moves.ToArray();
        }

        /// <summary>
        /// Four straight rays.
        /// </summary>
        public static IntVector2[] GetPossibleMovesForRook(List<Piece> pieces, List<IntVector2> diamonds, List<IntVector2> fires, Player owner, IntVector2 position, bool canDestroy, int minY, int splitX) {
            var moves = new List<IntVector2>();
            moves.AddRange(GetPossibleMoves(pieces, diamonds, fires, owner, position, new IntVector2(1, 0), 50, canDestroy, minY, splitX));
            moves.AddRange(GetPossibleMoves(pieces, diamonds, fires, owner, position, new IntVector2(-1, 0), 50, canDestroy, minY, splitX));
            moves.AddRange(GetPossibleMoves(pieces, diamonds, fires, owner, position, new IntVector2(0, 1), 50, canDestroy, minY, splitX));
            moves.AddRange(GetPossibleMoves(pieces, diamonds, fires, owner, position, new IntVector2(0, -1), 50, canDestroy, minY, splitX));
            return moves.ToArray();
        }

        /// <summary>
        /// The walk stops on leaving the window, running out of maxMoves, or reaching a fire or,
        /// for AI pieces, a diamond; those squares are not included. An occupied square ends it and
        /// is included only for an enemy when canDestroy is set. A rook at (0, 2) facing +X with an
        /// enemy at (3, 2) gets (1, 2), (2, 2), (3, 2).
        /// </summary>
        public static IntVector2[] GetPossibleMoves(List<Piece> pieces, List<IntVector2> diamonds, List<IntVector2> fires, Player owner, IntVector2 start, IntVector2 direction, int maxMoves, bool canDestroy, int minY, int splitX) {
            var movesLeft = maxMoves;
            List<IntVector2> moves = new List<IntVector2>();
            for (IntVector2 m = start + direction; IsInsideVisibleBoard(m, minY, splitX) && movesLeft > 0 && (owner == Player.Human || !diamonds.Contains(m)) && !fires.Contains(m); m += direction, --movesLeft) {
                var piece = GetPiece(pieces, m);
                if (piece != null) {
                    if (piece.m_Owner != owner && canDestroy) {
                        moves.Add(m);
                    }
                    break;
                }
                moves.Add(m);
            }
            return moves.ToArray();
        }

        #endregion

        #region helpers
        public bool IsInsideVisibleBoard(IntVector2 position) {
            return IsInsideVisibleBoard(position, m_MinY, m_SplitX);
        }

        /// <summary>
        /// With splitX 0 the window is rows minY to minY + 9. Otherwise cells left of splitX on the
        /// bottom row have dropped: for minY 5 and splitX 3, (2, 5) is outside, (3, 5) and (0, 6)
        /// inside, and row 15 is outside either way.
        /// </summary>
        public static bool IsInsideVisibleBoard(IntVector2 position, int minY, int splitX) {
            if (position.X < 0 || position.Y < 0 || position.X >= k_BoardWidth) return false;
            if (splitX == 0) return position.X >= 0 && position.X < k_BoardWidth && position.Y >= minY && position.Y < minY + k_BoardHeight;
            if (position.Y > minY && position.Y < minY + k_BoardHeight) return true;
            if (position.Y == minY && position.X >= splitX && position.X < k_BoardWidth) return true;
            return false;
        }

        /// <summary>
        /// Returns int.MaxValue when the owner has no pieces.
        /// </summary>
        public int GetMinPieceY(Player owner) {
            var pieces = GetPieces(owner);
            int yPos = int.MaxValue;
            foreach (var piece in pieces) {
                yPos = Math.Min(piece.m_Position.Y, yPos);
            }
            return yPos;
        }

        /// <summary>
        /// Returns a new list, so callers may remove pieces from m_Pieces while iterating it.
        /// </summary>
        public List<Piece> GetPieces(Player owner) {
            return m_Pieces.FindAll(piece => piece.m_Owner == owner);
        }

        public List<Piece> GetPieces(Player owner, PieceType type) {
            return m_Pieces.FindAll(piece => piece.m_Owner == owner && piece.m_PieceType == type);
        }

        /// <summary>
        /// The human king furthest up the board, or null when there is none.
        /// </summary>
        public Piece GetKing() {
            var list = GetPieces(Player.Human, PieceType.King);
            list.Sort((a, b) => {
                return a.m_Position.Y > b.m_Position.Y ? -1 : 1;
            });
            return list.Count > 0 ? list[0] : null;
        }

        /// <summary>
        /// Copies every piece into a new list for simulation; edits to the copies do not reach live
        /// pieces.
        /// </summary>
        public List<Piece> ClonePieces() {
            var clone = new List<Piece>();
            foreach (var piece in m_Pieces) {
                clone.Add((Piece)piece.Clone());
            }
            return clone;
        }

        /// <summary>
        /// Leaves piecesNow untouched. The first copy on the target square is removed; with none,
        /// Remove(null) changes nothing. Every copy on movedPiece's square then moves there and is
        /// marked moved, so movedPiece is matched by position and need not come from piecesNow.
        /// </summary>
        public static List<Piece> GetFuturePieces(List<Piece> piecesNow, Piece movedPiece, IntVector2 to) {
            var pieces = new List<Piece>();
            foreach (var piece in piecesNow) {
                pieces.Add((Piece)piece.Clone());
            }

            Piece eaten = null;
            foreach (var piece in pieces) {
                if (piece.m_Position == to) {
                    eaten = piece;
                    break;
                }
            }
            pieces.Remove(eaten);

            foreach (var piece in pieces) {
                if (piece.m_Position == movedPiece.m_Position) {
                    piece.m_Position = to;
                    piece.m_HasMovedSinceStart = true;
                    piece.m_HasMoved = true;
                }
            }
            return pieces;
        }

        /// <summary>
        /// First piece at position, of either owner, or null.
        /// </summary>
        public Piece GetPiece(IntVector2 position) {
            return m_Pieces.Find(p => p.m_Position == position);
        }

        public Piece GetPiece(IntVector2 position, Player owner) {
            return m_Pieces.Find(p => p.m_Position == position && p.m_Owner == owner);
        }

        /// <summary>
        /// Static form over any list, such as one from GetFuturePieces.
        /// </summary>
        public static Piece GetPiece(List<Piece> pieces, IntVector2 position) {
            foreach (var piece in pieces) {
                if (piece.m_Position == position) {
                    return piece;
                }
            }
            return null;
        }

        public static Piece GetPiece(List<Piece> pieces, IntVector2 position, Player owner) {
            foreach (var piece in pieces) {
                if (piece.m_Position == position && piece.m_Owner == owner) {
                    return piece;
                }
            }
            return null;
        }

        #endregion
    }
}
