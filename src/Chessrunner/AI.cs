/*
 * Chooses and plays the computer side's moves. When a turn-change event names the AI, TryMoving
 * runs after a short delay and either passes the turn, if no AI piece can move, or starts the
 * FindBestMove coroutine. That coroutine scores every move of every AI piece on throwaway
 * MinimalGameState copies, yielding a frame between pieces, and leaves the winner in m_NextMove.
 * Update polls each frame: it executes m_NextMove once set, or hands the turn over if the search
 * runs past two seconds. The GameState from the game-start event must arrive before any AI turn.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Chessrunner
{
    public class AI : MonoBehaviour
    {
        public class Move
        {
            public IntVector2 m_From;
            public IntVector2 m_To;

            public Move(IntVector2 from, IntVector2 to)
            {
                m_From = from;
                m_To = to;
            }
        }

        public class ValuedMove
        {
            public Move m_Move;
            public int m_Points;

            public ValuedMove(Move move, int points)
            {
                m_Points = points;
                m_Move = move;
            }
        }

        /// <summary>
        /// A scratch board for lookahead. It holds pieces, diamonds and fires plus two caches, the
        /// occupant by square and the move list by piece, which Move rebuilds at its end.
        /// </summary>
        public class MinimalGameState
        {
            public int m_SplitX;
            public int m_MinY;
            public List<GameState.Piece> m_Pieces;
            public List<IntVector2> m_Diamonds;
            public List<IntVector2> m_Fires;
            public Dictionary<IntVector2, GameState.Piece> m_Positions;
            public Dictionary<GameState.Piece, IntVector2[]> m_Moves;

            /// <summary>
            /// The piece list is copied into a new list, but the piece objects are shared with the
            /// caller and the diamond and fire lists are kept by reference, so Move changes what
            /// the caller passed in. GetFreshCopyOfState passes ClonePieces output and ToList
            /// copies, which keeps these list changes off the live GameState's lists.
            /// </summary>
            public MinimalGameState(List<GameState.Piece> pieces, List<IntVector2> diamonds, List<IntVector2> fires, int minY, int splitX)
            {
                m_Diamonds = diamonds;
                m_Fires = fires;
                m_SplitX = splitX;
                m_MinY = minY;

                m_Pieces = new List<GameState.Piece>();
                foreach (GameState.Piece piece in pieces)
                {
                    m_Pieces.Add(piece);
                }
                UpdateCaches();
            }

            public void UpdateCaches()
            {
                UpdatePositions();
                UpdateMoves();
            }

            public void UpdatePositions()
            {
                if (m_Moves == null)
                    m_Positions = new Dictionary<IntVector2, GameState.Piece>();
                else
                    m_Positions.Clear();
                m_Positions = new Dictionary<IntVector2, GameState.Piece>();
                // Dictionary.Add throws ArgumentException if two pieces share a square, so pieces
                // in m_Pieces must have distinct positions.
                foreach (GameState.Piece piece in m_Pieces)
                {
                    m_Positions.Add(piece.m_Position, piece);
                }
            }

            public void UpdateMoves()
            {
                if (m_Moves == null)
                    m_Moves = new Dictionary<GameState.Piece, IntVector2[]>();
                else
                    m_Moves.Clear();
                // Move lists are computed for pieces of both owners, which lets GetThreat find
                // attackers from either side.
                foreach (GameState.Piece piece in m_Pieces)
                {
                    m_Moves.Add(piece, GetPossibleMoves(piece));
                }
            }

            /// <summary>
            /// Returns the first piece, in dictionary enumeration order, whose cached moves include
            /// the given piece's square, whichever side owns it, or null if none does. Only the
            /// argument's position is read, so the piece can come from another copy of the state.
            /// </summary>
            public GameState.Piece GetThreat(GameState.Piece piece)
            {
                foreach (KeyValuePair<GameState.Piece, IntVector2[]> entry in m_Moves)
                {
                    if (entry.Value.Contains(piece.m_Position))
                        return entry.Key;
                }
                return null;
            }

            /// <summary>
            /// Considers only cached moves that land on an occupied square and scores each by the
            /// occupant's value, regardless of owner. Ties keep the earlier move. Null means the
            /// piece has no such move or is not in the cache.
            /// </summary>
            public ValuedMove GetBestMove(GameState.Piece piece)
            {
                ValuedMove best = null;
                if (m_Moves.ContainsKey(piece))
                {
                    foreach (IntVector2 to in m_Moves[piece])
                    {
                        if (this.m_Positions.ContainsKey(to))
                        {
                            int points = GetPieceValue(this.m_Positions[to]);
                            if (best == null || points > best.m_Points)
                                best = new ValuedMove(new Move(piece.m_Position, to), points);
                        }
                    }
                }
                return best;
            }

            public IntVector2[] GetPossibleMoves(GameState.Piece piece)
            {
                return GameState.GetPossibleMoves(this.m_Pieces, this.m_Diamonds, this.m_Fires, piece, true, this.m_MinY, this.m_SplitX);
            }
            /// <summary>
            /// Applies a move in place. An AI-owned occupant of the target is moved to the mover's
            /// old square and turned Human, and any other occupant is removed. After a Human move,
            /// every fire shifts one row down in y and removes the piece the position cache lists
            /// at its new square.
            /// </summary>
            public void Move(GameState.Piece piece, IntVector2 to)
            {
                if (this.m_Positions.ContainsKey(to))
                {
                    if (this.m_Positions[to].m_Owner == GameState.Player.AI)
                    {
                        this.m_Positions[to].m_Position = piece.m_Position;
                        this.m_Positions[to].m_Owner = GameState.Player.Human;
                    }
                    else
                    {
                        this.m_Pieces.Remove(this.m_Positions[to]);
                    }
                }
                piece.m_Position = to;
                if (piece.m_Owner == GameState.Player.Human)
                {
                    for (int i = 0; i < m_Fires.Count; i++)
                    {
                        m_Fires[i] += new IntVector2(0, -1);
                        if (m_Positions.ContainsKey(m_Fires[i]))
                            m_Pieces.Remove(m_Positions[m_Fires[i]]);
                    }
                }
                // Rebuilds both caches so the next GetThreat or GetBestMove sees the new board.
                this.UpdateCaches();
            }
        }

        /// <summary>
        /// Not read anywhere.
        /// </summary>
        private const float k_TimeBeforeCanEat = 1.0f;

        private GameState m_GameState;
        private Game m_Game;

        private Move m_NextMove;

        /// <summary>
        /// Time since level load at which the current search began. Null means no search is
        /// pending, which also stops Update from acting.
        /// </summary>
        private float? m_StartedMakeMoves;

        private void Awake()
        {
            this.m_Game = this.GetComponent<Game>();
            if (this.m_Game == null)
            {
                Debug.Log("Game component missing!");
            }

            Events.EventManager.Initialize(this);
        }

        [Events.Listen("OnGameStart")]
        public void OnGameStart(object[] parameters)
        {
            m_GameState = (GameState)parameters[0];
        }

        public IEnumerator FindBestMove()
        {
            GameState.Piece king = m_GameState.GetKing();

            List<ValuedMove> moves = new List<ValuedMove>();
            MinimalGameState globalState = GetFreshCopyOfState();
            Dictionary<GameState.Piece, IntVector2[]> allMoves = globalState.m_Moves;
            yield return new WaitForEndOfFrame();

            GameState.Piece[] keys = allMoves.Keys.ToArray();
            for (int i = 0; i < keys.Count(); i++)
            {
                GameState.Piece piece = keys[i];
                if (piece == null || piece.m_Owner != GameState.Player.AI) continue;
                int threatAvoidPoints = 0;
                // If some cached move reaches this piece, its own value is added to every one of
                // its moves, which favours moving pieces under threat. An attacked rook, for
                // example, adds 12 to each of its moves.
                if (globalState.GetThreat(piece) != null)
                {
                    threatAvoidPoints += GetPieceValue(piece);
                }
                foreach (IntVector2 to in allMoves[piece])
                {
                    // Each move gets its own fresh copy because FindPointsForMove changes the
                    // state it receives. The global copy is only used to list moves and detect
                    // threats.
                    MinimalGameState localState = GetFreshCopyOfState();

                    Move newMove = new Move(piece.m_Position, to);
                    ValuedMove newValuedMove = new ValuedMove(newMove, FindPointsForMove(localState, newMove));
                    newValuedMove.m_Points += threatAvoidPoints;

                    // Outside level 1, a move is kept only if it beats the current best, so on a
                    // tie the earliest move found wins. At level 1 every move is kept for the
                    // king-distance check below.
                    if (moves.Count == 0 || newValuedMove.m_Points > moves.Last().m_Points || m_GameState.m_Level == 1)
                    {
                        moves.Add(newValuedMove);

                        // Ascending sort, so Last() is always the highest-scoring move kept.
                        moves.Sort(delegate (ValuedMove m1, ValuedMove m2)
                        {
                            return m1.m_Points.CompareTo(m2.m_Points);
                        });
                    }
                }

                // Yielding here spreads the search across frames, and each of these frames counts
                // toward Update's two-second limit.
                yield return new WaitForEndOfFrame();
            }

            // At level 1, the top move can be replaced if it starts more than 3 units from
            // GetKing's piece and moves away from it. The replacement is the highest-scoring move
            // that brings its piece closer, using Euclidean distances. For example, with the king
            // at (0,0), a top move from (4,0) to (5,0) qualifies, since 4 > 3 and 4 < 5.
            if (m_GameState.m_Level == 1 && moves.Count > 0)
            {
                IntVector2 moveFrom = moves.Last().m_Move.m_From;
                IntVector2 moveTo = moves.Last().m_Move.m_To;
                ValuedMove best = null;
                if ((king.m_Position - moveFrom).ToVector2().magnitude < (king.m_Position - moveTo).ToVector2().magnitude &&
                    (king.m_Position - moveFrom).ToVector2().magnitude > 3)
                {
                    foreach (ValuedMove valuedMove in moves)
                    {
                        if (best == null || valuedMove.m_Points > best.m_Points)
                        {
                            if ((king.m_Position - valuedMove.m_Move.m_From).ToVector2().magnitude >
                                (king.m_Position - valuedMove.m_Move.m_To).ToVector2().magnitude)
                            {
                                best = valuedMove;
                            }
                        }
                    }
                }
                if (best != null)
                {
                    m_NextMove = best.m_Move;
                    // This yield gives Update a frame to execute the chosen move. Once it has, the
                    // timer is cleared and the later value of m_NextMove is not acted on.
                    yield return new WaitForEndOfFrame();
                }
            }

            // Used when there is no level-1 replacement. With no moves at all, m_NextMove stays
            // null and Update's two-second limit eventually passes the turn.
            if (moves.Count > 0)
            {
                m_NextMove = moves.Last().m_Move;
            }
            yield return new WaitForEndOfFrame();
        }

        private MinimalGameState GetFreshCopyOfState()
        {
            return new MinimalGameState(m_GameState.ClonePieces(), m_GameState.m_Diamonds.ToList(), m_GameState.m_Fires.ToList(),
                        m_GameState.m_MinY, m_GameState.m_SplitX);
        }

        /// <summary>
        /// Scores a move by playing it on the given state and following any recaptures recursively.
        /// Example: an AI knight takes a Human rook for +12. A Human pawn that can reach the square
        /// then takes the knight for -2×5 = -10, plus 1 if the pawn then has a capture and nothing
        /// threatens it, for a total of 2 or 3.
        /// </summary>
        private int FindPointsForMove(MinimalGameState state, Move move)
        {
            int points = 0;
            // A move from an empty square returns int.MinValue, so it ranks below any real move
            // even after threatAvoidPoints is added.
            if (!state.m_Positions.ContainsKey(move.m_From)) return int.MinValue;
            GameState.Piece movedPiece = state.m_Positions[move.m_From];
            if (state.m_Positions.ContainsKey(move.m_To))
            {
                GameState.Piece opponent = state.m_Positions[move.m_To];
                // Taking a Human piece earns its value, while landing on an AI piece costs twice
                // its value. A rook, for example, gives +12 or -24.
                points += GetPieceValue(opponent) * (opponent.m_Owner == GameState.Player.Human ? 1 : -2);
            }
            state.Move(movedPiece, move.m_To);

            // If any piece can then reach the new square, the exchange continues with that piece
            // taking there, and its score is added.
            GameState.Piece oppPiece = state.GetThreat(movedPiece);
            if (oppPiece != null)
            {
                points += FindPointsForMove(state, new Move(oppPiece.m_Position, move.m_To));
            }
            else
            {
                ValuedMove bestMove = state.GetBestMove(movedPiece);
                // With no recapture, one point rewards a mover that still has a capture available
                // afterwards.
                points += bestMove != null ? 1 : 0;
            }
            return points;
        }

        /// <summary>
        /// Checks the live GameState rather than a copy, and returns true as soon as one AI piece
        /// has a move.
        /// </summary>
        private bool AnyPossibleMovesExist()
        {
            List<GameState.Piece> pieces = m_GameState.GetPieces(GameState.Player.AI);
            foreach (GameState.Piece piece in pieces)
            {
                IntVector2[] moves = GameState.GetPossibleMoves(m_GameState.m_Pieces, m_GameState.m_Diamonds, m_GameState.m_Fires, piece,
                    m_GameState.m_MinY, m_GameState.m_SplitX);
                if (moves.Length > 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Fixed material values, with the king highest at 40. Any type not listed scores 0.
        /// </summary>
        private static int GetPieceValue(GameState.Piece piece)
        {
            int points = 0;
            switch (piece.m_PieceType)
            {
                case GameState.PieceType.Pawn:
                    points += 2;
                    break;
                case GameState.PieceType.Bishop:
                    points += 8;
                    break;
                case GameState.PieceType.Knight:
                    points += 5;
                    break;
                case GameState.PieceType.Rook:
                    points += 12;
                    break;
                case GameState.PieceType.Queen:
                    points += 20;
                    break;
                case GameState.PieceType.King:
                    points += 40;
                    break;
            }
            return points;
        }

        [Events.Listen("OnTurnChange")]
        public void OnTurnChange(object[] parameters)
        {
            GameState.Player player = (GameState.Player)(int)parameters[0];
            if (player == GameState.Player.AI)
            {
                // TryMoving is invoked by name after 0.3 seconds. A turn change to the human
                // schedules nothing.
                Invoke("TryMoving", 0.3f);
            }
        }

        public void TryMoving()
        {
            // Clearing m_NextMove first stops Update from executing a move left over from an
            // earlier search once the new timer starts.
            m_NextMove = null;
            if (!AnyPossibleMovesExist())
            {
                // With no legal AI move, the turn passes straight back and no timer is started.
                m_GameState.ChangeTurn();
                return;
            }
            if (m_GameState.m_ActivePlayer == GameState.Player.AI && !m_GameState.m_GameEnded)
            {
                MakeMoves();
            }
        }

        void Update()
        {
            if (m_StartedMakeMoves != null && m_GameState.m_ActivePlayer == GameState.Player.AI)
            {
                // If takes more than 2 seconds to make a move, give it up...
                if (Time.timeSinceLevelLoad - m_StartedMakeMoves.Value > 2f)
                {
                    m_StartedMakeMoves = null;
                    m_GameState.ChangeTurn();
                    return;
                }

                if (m_NextMove != null)
                {
                    ExecuteMove();
                }
            }
        }

        private void MakeMoves()
        {
            // Recording the start time arms both the timeout and move execution in Update.
            m_StartedMakeMoves = Time.timeSinceLevelLoad;
            StartCoroutine(this.FindBestMove());
        }

        private void ExecuteMove()
        {
            // Clearing the timer first means Update ignores m_NextMove from now on, whether the
            // move succeeds or a new search starts.
            m_StartedMakeMoves = null;
            Move move = m_NextMove;
            GameState.Piece pieceToMove = this.m_GameState.GetPiece(move.m_From);
            if (pieceToMove != null)
            {
                if (this.m_GameState.TryMove(pieceToMove, move.m_To))
                {
                    return;
                }
            }
            // A missing piece or a rejected move falls back to TryMoving, which either searches
            // again with a new timer or passes the turn.
            TryMoving();
        }
    }
}
