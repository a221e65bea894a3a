/*
 * Draws the board for a GameState and turns mouse input into moves. Grid cells, hover overlays,
 * piece sprites, diamonds, fires and level lines are kept in dictionaries keyed by board position
 * or by piece. Update reads clicks, drags and hovers and raises "OnMovePiece" through
 * EventManager; this class never changes GameState itself. The game logic reports back through the
 * [Listen] callbacks, which create, move, recolour or kill the visuals to match. OnGameStart must
 * run before any input or cell event, because it sets m_GameState and builds m_Grid and
 * m_HoverCells. TextColorTween, at the end, eases a TextMesh colour toward a target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Events;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

namespace Chessrunner
{
		public class TableGUI : MonoBehaviour
		{
				/// <summary>
				/// Keyed by Piece instance. OnNewPiece can re-key an existing PieceGUI to a new
				/// Piece at the same position, so one visual may serve several Piece objects in
				/// turn.
				/// </summary>
				private Dictionary<GameState.Piece, PieceGUI> m_Pieces;
				private Dictionary<IntVector2, GameObject> m_Diamonds;
				private Dictionary<IntVector2, GameObject> m_Fires;
				private Dictionary<IntVector2, HoverCell> m_HoverCells;
				private Dictionary<IntVector2, GridCell> m_Grid;
				private Dictionary<int, LineGUI> m_Lines;
				/// <summary>
				/// Positions of dimmed next-row previews for pieces, diamonds and fires. An entry
				/// is removed when its item is confirmed, and OnLevelUp destroys whatever is still
				/// listed.
				/// </summary>
				private List<IntVector2> m_FutureItems;
				/// <summary>
				/// Gap between the mouse's world point and the piece's transform, captured on mouse
				/// down so the piece does not jump to sit centred under the cursor while dragged.
				/// </summary>
				private Vector3 m_DraggedPieceOffset;
				private GameState.Piece m_DraggedPiece;
				private GameState.Piece m_Selected;
				/// <summary>
				/// Piece shown as Potential because GuessBestMove chose it for the hovered cell; it
				/// is reset to Default on the next unselected hover change.
				/// </summary>
				private GameState.Piece m_PotentialMover;
				/// <summary>
				/// Last cell the hover logic handled. Update compares it with BoardMouse each frame
				/// to detect movement; on mobile it is only updated while a piece is dragged.
				/// </summary>
				private IntVector2 m_Hovered;
				/// <summary>
				/// Cell where a King piece was removed; OnGameOver places the tombstone there.
				/// </summary>
				private IntVector2 m_KingDied;
				/// <summary>
				/// Piece that ate the King, recorded by OnPlayerEaten and faded out in OnGameOver.
				/// </summary>
				private GameState.Piece m_KingSlayer;
				/// <summary>
				/// Used as a multiplier on RGB with alpha kept at 1, so previews look darkened
				/// rather than transparent: white becomes (0.3, 0.3, 0.3, 1).
				/// </summary>
				private const float k_NextRowAlpha = 0.3f;
				private GameObject m_GridParent;
				private GameState m_GameState;

				public IntVector2 BoardMouse
				{
						// Recomputed from the mouse through the main camera on every read.
						get { return ScreenToBoard(Input.mousePosition); }
				}

				public bool pieceSelected
				{
						get { return m_Selected != null; }
				}
				/// <summary>
				/// Cell size in world units; every board/world conversion below scales by these.
				/// </summary>
				public static float s_CellHeight = 18;
				public static float s_CellWidth = 18;
				
				/// <summary>
				/// Creates the containers and pools. m_Grid and m_HoverCells stay null until
				/// OnGameStart, so OnGameStart must arrive before any OnCreateCell or OnRemoveCell.
				/// </summary>
				public void Awake()
				{
						m_Lines = new Dictionary<int, LineGUI>();
						m_Diamonds = new Dictionary<IntVector2, GameObject>();
						m_Fires = new Dictionary<IntVector2, GameObject>();
						m_Pieces = new Dictionary<GameState.Piece, PieceGUI>();
						m_FutureItems = new List<IntVector2>();
						m_GridParent = new GameObject();
						m_GridParent.name = "Grid";
						HoverCell.InitializePool();
						GridCell.InitializePool();
						PieceGUI.InitializePool();
						EventManager.Initialize(this);
				}

				private void InitializePiece(GameState.Piece piece)
				{
						GameObject go = PieceGUI.Create(piece);
						m_Pieces.Add(piece, go.GetComponent<PieceGUI>());
				}
				/// <summary>
				/// Builds k_BoardHeight rows starting at m_MinY, each k_BoardWidth cells wide; rows
				/// added later come one cell at a time through OnCreateCell.
				/// </summary>
				private void InitializeGrid()
				{
						m_Grid = new Dictionary<IntVector2, GridCell>();
						m_HoverCells = new Dictionary<IntVector2, HoverCell>();
						for (int y = m_GameState.m_MinY; y < m_GameState.m_MinY + GameState.k_BoardHeight; y++) {
								InitializeBoardRow(y);
						}
				}

				private void InitializeBoardRow(int y)
				{
						for (int x = 0; x < GameState.k_BoardWidth; x++) {
								IntVector2 position = new IntVector2(x, y);
								InitializeBoardCell(position);
						}
				}

				/// <summary>
				/// Adds a grid sprite under the "Grid" parent and a hover overlay parented to that
				/// cell, so both are placed together.
				/// </summary>
				private void InitializeBoardCell(IntVector2 position){
						Vector3 world = BoardToWorld(position);
						GameObject go = GridCell.Create(m_GridParent.transform, world, GridSprite(position));
						GameObject hover = HoverCell.Create(go.transform, Assetmanager.s_GridHover);

						// Every cell of a row reaches this check, so ContainsKey makes sure only
						// one level line is made per row. Row 0 and negative rows never get a
						// line.
						if (position.Y % GameState.k_LevelUpFrequency == 0 && !m_Lines.ContainsKey(position.Y) && position.Y > 0) {
								GameObject lineGo = LineGUI.Create(position.Y);
								m_Lines.Add(position.Y, lineGo.GetComponent<LineGUI>());
						}

						// Dictionary.Add throws on a repeated position, so a cell must be removed
						// through OnRemoveCell before it is created again.
						m_Grid.Add(position, go.GetComponent<GridCell>());
						m_HoverCells.Add(position, hover.GetComponent<HoverCell>());
				}

				/// <summary>
				/// Returns at once after the game ends, so the board no longer reacts. Otherwise
				/// the order is press, release, hover change, drag follow, then hover visibility,
				/// which shows the states set earlier in the same frame.
				/// </summary>
				public void Update()
				{
						if (m_GameState != null && m_GameState.m_GameEnded) {
								return;
						}
						if (Input.GetMouseButtonDown(0)) {
								OnMouseDown(BoardMouse);
						}
						if (Input.GetMouseButtonUp(0)) {
								OnMouseUp(BoardMouse);
						}
						if (m_Hovered != BoardMouse) {
								OnMouseMove(m_Hovered, BoardMouse);
						}
						if (m_DraggedPiece != null) {
								UpdateDrag();
						}
						ApplyHoverVisibility();
				}

				/// <summary>
				/// Three outcomes. A click on a legal target of the selected piece sends that move.
				/// A click on a human piece selects it and starts a drag. Any other click asks
				/// GuessBestMove for a piece that can go there and sends that move. A click that
				/// finds neither leaves nothing selected.
				/// </summary>
				private void OnMouseDown(IntVector2 position)
				{
						GameState.Piece oldSelection = m_Selected;
						if (pieceSelected && m_GameState.GetPossibleMoves(m_Selected).Contains(position)) {
								EventManager.Trigger("OnMovePiece", m_Selected, position);
								m_Selected = null;
						}
						else {
								m_Selected = m_GameState.GetPiece(position, GameState.Player.Human);
								m_DraggedPiece = m_Selected;
			
								if (m_Selected != null) {
										// Offset is taken before UpdateDrag first moves the
										// sprite, so the grab point stays under the cursor.
										m_DraggedPieceOffset = Camera.main.ScreenToWorldPoint(Input.mousePosition) - m_Pieces[m_DraggedPiece].transform.position;
								}
								else {
										GameState.Piece piece = GuessBestMove(position);
										if (piece != null) {
												EventManager.Trigger("OnMovePiece", piece, position);
												m_Selected = null;
										}
								}
						}
						// Runs after every branch so highlights always match the selection that
						// results.
						OnSelectionChanged(oldSelection, m_Selected);
				}

				/// <summary>
				/// Picks the human piece to move to a clicked or hovered cell, or null if none can
				/// reach it. Candidates are ranked by forward direction (deltaY clamped to -1..1,
				/// so 1 beats 0 beats -1), then shorter king-step distance, then smaller sideways
				/// shift, then higher priority, which is 6 minus the piece type value. Example:
				/// pieces at (3,2) and (3,0) both reaching (3,3) give deltaY 1 for each, with
				/// distances 1 and 3, so the first wins.
				/// </summary>
				private GameState.Piece GuessBestMove(IntVector2 position)
				{
						List<GameState.Piece> humanPieces = m_GameState.GetPieces(GameState.Player.Human);
						GameState.Piece chosen = null;
						int bestDistance = int.MaxValue;
						// Starting at int.MinValue means the first candidate always wins through
						// deltaY > bestY; bestX's starting value never decides anything.
						int bestY = int.MinValue;
						int bestX = 0;
						int bestPriority = 0;

						bool isCheck = IsCheck();
						foreach (GameState.Piece p in humanPieces) {
								if (m_GameState.GetPossibleMoves(p, true).Contains(position)) {
										// In check, a King that can reach the cell gets
										// int.MaxValue priority and always replaces the current
										// choice. After that, bestPriority blocks any later piece
										// from replacing it.
										bool canEatKing = isCheck && p.m_PieceType == GameState.PieceType.King;
										// Clamping makes a three-row advance count the same as a
										// one-row advance, so distance decides between them.
										int deltaY = Math.Max(Math.Min(position.Y - p.m_Position.Y, 1), -1);
										int deltaX = Math.Abs(position.X - p.m_Position.X);
										// Chebyshev distance, the larger of the column gap and the
										// row gap.
										int distance = Math.Max(Math.Abs(p.m_Position.X - position.X), Math.Abs(p.m_Position.Y - position.Y));
										int priority = canEatKing ? int.MaxValue : (6 - (int)p.m_PieceType);
										if (bestPriority < int.MaxValue && (deltaY > bestY || 
												(deltaY == bestY && distance < bestDistance) ||
												(deltaY == bestY && distance == bestDistance && deltaX < bestX) ||
												(deltaY == bestY && distance == bestDistance && deltaX == bestX && priority > bestPriority) || canEatKing)) {
												chosen = p;
												bestX = deltaX;
												bestDistance = distance;
												bestY = deltaY;
												bestPriority = priority;
										}
								}
						}
						return chosen;
				}

				/// <summary>
				/// True when the king from GetKing sits among the possible moves of any AI piece,
				/// computed with both extra flags set. Returns false when there is no king.
				/// </summary>
				private bool IsCheck()
				{
						GameState.Piece king = m_GameState.GetKing();
						if (king == null) {
								return false;
						}
						List<GameState.Piece> aiPieces = m_GameState.GetPieces(GameState.Player.AI);
						foreach (GameState.Piece p in aiPieces) {
								IntVector2[] moves = m_GameState.GetPossibleMoves(p, true, true);
								if (moves.Contains(king.m_Position)) {
										return true;
								}
						}
						return false;
				}

				/// <summary>
				/// On release, the dragged piece goes to the drop cell if legal, otherwise to the
				/// legal move nearest the drop point. If no move is closer than its own cell, it
				/// snaps back. Example: a piece at (2,2) dropped on (5,5) with moves (3,3) and
				/// (4,4) has distances 4.24, 2.83 and 1.41, so it goes to (4,4).
				/// </summary>
				private void OnMouseUp(IntVector2 position)
				{
						if (m_DraggedPiece != null) {
								// Turns back on the tween that UpdateDrag disabled, so the sprite
								// animates to its final place.
								m_Pieces[m_DraggedPiece].m_PositionTween.enabled = true;
								IntVector2[] moves = m_GameState.GetPossibleMoves(m_DraggedPiece);
								IntVector2 closestMove = moves.Contains(position) ? position : GetNearest(moves, position, m_DraggedPiece.m_Position);
								if (closestMove != m_DraggedPiece.m_Position) {
										// Sends m_Selected, which OnMouseDown set to the same
										// piece as m_DraggedPiece.
										EventManager.Trigger("OnMovePiece", m_Selected, closestMove);
										OnSelectionChanged(m_Selected, null);
										m_Selected = null;
								}
								else {
										m_Pieces[m_DraggedPiece].m_PositionTween.TargetPosition = BoardToWorld(m_DraggedPiece.m_Position);
								}
								m_DraggedPiece = null;
						}
				}

				/// <summary>
				/// On desktop, every cell change updates the hover. On mobile only a drag does,
				/// because there is no pointer to hover without a touch.
				/// </summary>
				private void OnMouseMove(IntVector2 from, IntVector2 to)
				{
						if (!Application.isMobilePlatform || m_DraggedPiece != null) {
								m_Hovered = to;
						}
						if (!pieceSelected && !Application.isMobilePlatform) {
								OnMouseMoveWhileUnselected(from, to);
						}
						else if (!Application.isMobilePlatform || m_DraggedPiece != null) {
								OnMouseMoveWhileSelected(from, to);
						}
				}

				/// <summary>
				/// Clears earlier highlights, then either shows the hovered human piece's moves as
				/// Target, or, for another cell, marks the cell as Target and GuessBestMove's piece
				/// as Potential.
				/// </summary>
				private void OnMouseMoveWhileUnselected(IntVector2 from, IntVector2 to)
				{
						ResetHoverStates();
						GameState.Piece prev = m_GameState.GetPiece(from);
						if (prev != null) {
								m_Pieces[prev].State = PieceGUI.PieceState.Default;
						}
						if (m_HoverCells.ContainsKey(from) && m_HoverCells[from].State == HoverCell.HoverState.Target) {
								m_HoverCells[from].State = HoverCell.HoverState.Hide;
						}

						if (m_PotentialMover != null) {
								if (m_Pieces.ContainsKey(m_PotentialMover)) {
										m_Pieces[m_PotentialMover].State = PieceGUI.PieceState.Default;
								}
								m_PotentialMover = null;
						}
						// Off-board cells, or rows not yet built, have no hover cell, so nothing
						// more is shown.
						if (!m_HoverCells.ContainsKey(to)) {
								return;
						}

						GameState.Piece piece = m_GameState.GetPiece(to, GameState.Player.Human);
			
						if (piece != null) {
								m_Pieces[piece].State = PieceGUI.PieceState.Hovered;
								IntVector2[] moves = m_GameState.GetPossibleMoves(piece);
								ChangeState(moves, HoverCell.HoverState.Target);
						}
						else {
								piece = GuessBestMove(to);
								if (piece != null) {
										m_HoverCells[to].State = HoverCell.HoverState.Target;
										m_Pieces[piece].State = PieceGUI.PieceState.Potential;
										m_PotentialMover = piece;
								}
						} 
				}

				private void OnMouseMoveWhileSelected(IntVector2 from, IntVector2 to)
				{
						UpdateStatesWhileSelected(to);
				}

				/// <summary>
				/// Resets every hover and the old piece, then highlights the new piece. It passes
				/// the piece's own cell as the hover, so no single target is emphasised yet.
				/// </summary>
				private void OnSelectionChanged(GameState.Piece from, GameState.Piece to)
				{
						ResetHoverStates();
						if (from != null && m_Pieces.ContainsKey(from)) {
								m_Pieces[from].State = PieceGUI.PieceState.Default;
						}
						if (to != null && m_Pieces.ContainsKey(to)) {
								m_Pieces[to].State = PieceGUI.PieceState.Selected;
								UpdateStatesWhileSelected(to.m_Position);
						}
				}

				/// <summary>
				/// Marks all moves as ActiveTarget and the one nearest the hover as HoveredTarget.
				/// It uses the same GetNearest rule as OnMouseUp, so the emphasised cell is where a
				/// release would land.
				/// </summary>
				private void UpdateStatesWhileSelected(IntVector2 hovered)
				{
						IntVector2[] moves = m_GameState.GetPossibleMoves(m_Selected);
						ChangeState(moves, HoverCell.HoverState.ActiveTarget);
						IntVector2 closestMove = moves.Contains(hovered) ? hovered : GetNearest(moves, hovered, m_Selected.m_Position);
						if (closestMove != m_Selected.m_Position) {
								m_HoverCells[closestMove].State = HoverCell.HoverState.HoveredTarget;
						}
				}

				/// <summary>
				/// Starts from the default cell and its distance; a move replaces it only when
				/// strictly closer. Ties keep the earlier choice, and an empty move list returns
				/// the default.
				/// </summary>
				private IntVector2 GetNearest(IntVector2[] moves, IntVector2 position, IntVector2 defaultPosition)
				{
						IntVector2 nearest = defaultPosition;
						float lowestScore = (position - defaultPosition).ToVector2().magnitude;
						foreach (IntVector2 move in moves) {
								if ((position - move).ToVector2().magnitude < lowestScore) {
										lowestScore = (position - move).ToVector2().magnitude;
										nearest = move;
								}
						}

						return nearest;
				}

				/// <summary>
				/// Follows the cursor but keeps the sprite's current z, so draw depth does not
				/// change. The tween is disabled each frame so it cannot pull the piece back.
				/// </summary>
				private void UpdateDrag()
				{
						if (m_DraggedPiece != null) {
								PieceGUI piece = m_Pieces[m_DraggedPiece];
								Vector3 pos = Camera.main.ScreenToWorldPoint(Input.mousePosition) - m_DraggedPieceOffset;
								pos.z = piece.transform.position.z;
								piece.m_PositionTween.enabled = false;
								piece.transform.position = pos;
						}
				} 

				#region event_callbacks

				/// <summary>
				/// parameters[0] is the GameState; it must be stored before InitializeGrid reads
				/// m_MinY.
				/// </summary>
				[Listen("OnGameStart")]
				public void OnGameStart(object[] parameters)
				{
						m_GameState = (GameState)parameters[0];
						InitializeGrid();
				}

				[Listen("OnCreateCell")]
				public void OnCreateCell(object[] parameters)
				{
						IntVector2 position = (IntVector2)parameters[0];
						InitializeBoardCell(position);
				}

				/// <summary>
				/// Removes the cell's grid and hover visuals. The row's level line goes with the
				/// first cell of that row that is removed.
				/// </summary>
				[Listen("OnRemoveCell")]
				public void OnRemoveCell(object[] parameters)
				{
						IntVector2 position = (IntVector2)parameters[0];
						if (m_HoverCells.ContainsKey(position)) {
								m_HoverCells[position].Kill();
								m_HoverCells.Remove(position);
						}
						if (m_Grid.ContainsKey(position)) {
								m_Grid[position].Kill();
								m_Grid.Remove(position);
						}
						if (m_Lines.ContainsKey(position.Y)) {
								m_Lines[position.Y].Kill();
								m_Lines.Remove(position.Y);
						}
				}
		
				/// <summary>
				/// types is indexed by column and holds a piece type value, with 0 meaning empty.
				/// The AI Piece objects made here live only in this view as dimmed previews.
				/// Setting the ColorTween target as well stops the tween from restoring full
				/// colour.
				/// </summary>
				[Listen("OnNextRowPieces")]
				public void OnNextRowPieces(object[] parameters)
				{
						int[] types = (int[])parameters[0];
						int y = (int)parameters[1];
						for (int i = 0; i < types.Length; i++) {
								if (types[i] > 0) {
										GameState.PieceType type = (GameState.PieceType)types[i];
										IntVector2 position = new IntVector2(i, y);
										GameState.Piece piece = new GameState.Piece(position, type, GameState.Player.AI);
										InitializePiece(piece);
										Color col = Game.GetColor(piece);
										col = new Color(col.r * k_NextRowAlpha, col.g * k_NextRowAlpha, col.b * k_NextRowAlpha, 1);
										m_Pieces[piece].GetComponent<SpriteRenderer>().color = col;
										m_Pieces[piece].GetComponent<ColorTween>().m_TargetColor = col;
										m_FutureItems.Add(position);
								}
						}
				}

			
				/// <summary>
				/// Each true column gets a dimmed diamond preview; Add throws if a diamond already
				/// sits at that position.
				/// </summary>
				[Listen("OnNextRowDiamonds")]
				public void OnNextRowDiamonds(object[] parameters)
				{
						bool[] diamonds = (bool[])parameters[0];
						int y = (int)parameters[1];
						for (int i = 0; i < diamonds.Length; i++) {
								if (diamonds[i]) {
										IntVector2 position = new IntVector2(i, y);
										m_Diamonds.Add(position, (GameObject)Instantiate(Assetmanager.s_DiamondPrefab, BoardToWorld(position), Quaternion.identity));
										m_Diamonds[position].GetComponent<SpriteRenderer>().color = new Color(k_NextRowAlpha, k_NextRowAlpha, k_NextRowAlpha, 1);
										m_FutureItems.Add(position);
								}
						}
				}

				[Listen("OnNextRowFires")]
				public void OnNextRowFires(object[] parameters)
				{
						bool[] fires = (bool[])parameters[0];
						int y = (int)parameters[1];
						for (int i = 0; i < fires.Length; i++) {
								if (fires[i]) {
										IntVector2 position = new IntVector2(i, y);
										m_Fires.Add(position, (GameObject)Instantiate(Assetmanager.s_FirePrefab, BoardToWorld(position), Quaternion.identity));
										m_Fires[position].GetComponent<SpriteRenderer>().color = new Color(k_NextRowAlpha, k_NextRowAlpha, k_NextRowAlpha, 1);
										m_FutureItems.Add(position);
								}
						}
				}

				/// <summary>
				/// Looks for any visual at the new piece's position, with the last match winning. A
				/// match, such as a next-row preview, is re-keyed to the real piece, its target
				/// colour is set to full so it brightens, and it leaves m_FutureItems. Otherwise a
				/// new visual is made. changePowerup picks the reveal animation.
				/// </summary>
				[Listen("OnNewPiece")]
				public void OnNewPiece(object[] parameters)
				{
						GameState.Piece piece = (GameState.Piece)parameters[0];
						bool changePowerup = (bool)parameters[1];
						GameState.Piece prevPiece = null;
						for (int i = 0; i < m_Pieces.Count; i++) {
								if (m_Pieces.ElementAt(i).Key.m_Position == piece.m_Position) {
										prevPiece = m_Pieces.ElementAt(i).Key;
								}
						}
		
						if (prevPiece != null) {
								PieceGUI guiPiece = m_Pieces[prevPiece];
								m_Pieces.Remove(prevPiece);
								m_Pieces.Add(piece, guiPiece);
								Color col = Game.GetColor(piece);
								m_Pieces[piece].GetComponent<ColorTween>().m_TargetColor = col;
								m_FutureItems.Remove(piece.m_Position);
						}
						else {
								InitializePiece(piece);
						}
						if (m_Pieces.ContainsKey(piece)) {
								if (changePowerup) {
										m_Pieces[piece].RevealPowerup();
								}
								else {
										m_Pieces[piece].RevealNewPiece();
								}
						}
				}
 
				/// <summary>
				/// Same reuse-or-create step as OnNewPiece. Both branches add the key, so the
				/// reveal needs no ContainsKey guard.
				/// </summary>
				[Listen("OnNewPieceAfterEat")]
				public void OnNewPieceAfterEat(object[] parameters)
				{
						GameState.Piece piece = (GameState.Piece)parameters[0];
						GameState.Piece prevPiece = null;
						for (int i = 0; i < m_Pieces.Count; i++) {
								if (m_Pieces.ElementAt(i).Key.m_Position == piece.m_Position) {
										prevPiece = m_Pieces.ElementAt(i).Key;
								}
						}
		
						if (prevPiece != null) {
								PieceGUI guiPiece = m_Pieces[prevPiece];
								m_Pieces.Remove(prevPiece);
								m_Pieces.Add(piece, guiPiece);
								Color col = Game.GetColor(piece);
								m_Pieces[piece].GetComponent<ColorTween>().m_TargetColor = col;
								m_FutureItems.Remove(piece.m_Position);
						}
						else {
								InitializePiece(piece);
						}
						
								m_Pieces[piece].RevealAfterEat();
			
				}

				/// <summary>
				/// Always makes a new visual; InitializePiece's Add throws if this Piece already
				/// has one.
				/// </summary>
				[Listen("OnNewPieceAfterReboot")]
				public void OnNewPieceAfterReboot(object[] parameters)
				{
						GameState.Piece piece = (GameState.Piece)parameters[0];
						InitializePiece(piece);
						if (m_Pieces.ContainsKey(piece)) {
								m_Pieces[piece].Reveal();
						}
				}     

				/// <summary>
				/// Tweens the sprite to the new cell over 0.25 s. A King reaching a row with a
				/// level line activates it. Hovers are refreshed because the legal moves have
				/// changed.
				/// </summary>
				[Listen("OnPieceMoved")]
				public void OnPieceMoved(object[] parameters)
				{
						GameState.Piece piece = (GameState.Piece)parameters[0];
						IntVector2 from = (IntVector2)parameters[1];
						IntVector2 to = (IntVector2)parameters[2];
		
						if (m_Pieces.ContainsKey(piece)) {
								PositionTween posTween = m_Pieces[piece].GetComponent<PositionTween>();
								posTween.m_CurveTweenTime = 0.25f;
								posTween.TargetPosition = BoardToWorld(to);
								if (piece.m_PieceType == GameState.PieceType.King && m_Lines.ContainsKey(to.Y)) {
										m_Lines[to.Y].Activate();
								}
								UpdateHovers();
						}
						else {
								Debug.Log("Can't move piece: " + piece.m_PieceType + ", from: " + from + ", to: " + to); 
						}
				}

				/// <summary>
				/// Each listed position removes one item: a fire if present, otherwise a diamond,
				/// otherwise the first piece found there. A position listed twice therefore removes
				/// two items.
				/// </summary>
				[Listen("OnLevelUp")]
				public void OnLevelUp(object[] parameters)
				{
						foreach (IntVector2 position in m_FutureItems) {
								if (m_Fires.ContainsKey(position)) {
										Destroy(m_Fires[position].gameObject);
										m_Fires.Remove(position);
								}
								else if (m_Diamonds.ContainsKey(position)) {
										Destroy(m_Diamonds[position].gameObject);
					m_Diamonds.Remove(position);
								}
								else {
										for (int i = 0; i < m_Pieces.Count; i++) {
												if (m_Pieces.ElementAt(i).Key.m_Position == position) {
														m_Pieces.ElementAt(i).Value.Kill();
														// The loop breaks right after Remove, since the
														// dictionary must not be read by index once it has
														// changed.
														m_Pieces.Remove(m_Pieces.ElementAt(i).Key);
														break;
												}
										}
								}
						}
						m_FutureItems.Clear();
				}

				/// <summary>
				/// Every listed piece's old visual is killed before any is recreated, so each gets
				/// a fresh PieceGUI with the powerup reveal.
				/// </summary>
				[Listen("OnPrayer")]
				public void OnPrayer(object[] parameters)
				{
						List<GameState.Piece> changedPieces = (List<GameState.Piece>)parameters[0];
						foreach (var piece in changedPieces) {
								if (m_Pieces.ContainsKey(piece)) {
										m_Pieces[piece].Kill();
										m_Pieces.Remove(piece);
								}
						}
						foreach (var piece in changedPieces) {
								InitializePiece(piece);
								if (m_Pieces.ContainsKey(piece)) {
										m_Pieces[piece].RevealPowerup();
								}
						}
				}

				/// <summary>
				/// Same replacement as OnPrayer.
				/// </summary>
				[Listen("OnPotion")]
				public void OnPotion(object[] parameters)
				{
						List<GameState.Piece> changedPieces = (List<GameState.Piece>)parameters[0];
						foreach (var piece in changedPieces) {
								if (m_Pieces.ContainsKey(piece)) {
										m_Pieces[piece].Kill();
										m_Pieces.Remove(piece);
								}
						}
						foreach (var piece in changedPieces) {
								InitializePiece(piece);
								if (m_Pieces.ContainsKey(piece)) {
										m_Pieces[piece].RevealPowerup();
								}
						}
				}

				/// <summary>
				/// The indexer throws if the piece has no visual. Drag and selection references are
				/// cleared so input never acts on a removed piece.
				/// </summary>
				[Listen("OnPieceRemoved")]
				public void OnPieceRemoved(object[] parameters)
				{
						GameState.Piece piece = (GameState.Piece)parameters[0];
						m_Pieces[piece].Kill();
						m_Pieces.Remove(piece);
						if (piece.m_PieceType == GameState.PieceType.King) {
								m_KingDied = piece.m_Position;
						}
						if (m_DraggedPiece == piece) {
								m_DraggedPiece = null;
						}
						if (m_Selected == piece) {
								m_Selected = null;
						}
						UpdateHovers();
				}

				/// <summary>
				/// Fades out the King's killer, if one was recorded, and drops a tombstone offset
				/// (1, 2, 0) from the lower-left corner of the King's last cell.
				/// </summary>
				[Listen("OnGameOver")]
				public void OnGameOver(object[] parameters)
				{
						if (m_KingSlayer != null) {
								m_Pieces[m_KingSlayer].GetComponent<ColorTween>().enabled = false;
								m_Pieces[m_KingSlayer].enabled = false;
								m_Pieces[m_KingSlayer].gameObject.FadeTo(0, 0.5f, 0.5f);
						}
						Instantiate(Assetmanager.s_TombstonePrefab, BoardToWorld(m_KingDied) + new Vector3(1, 2, 0), Quaternion.identity);
				}

				/// <summary>
				/// A new turn resets every piece to Default and recomputes the highlights.
				/// </summary>
				[Listen("OnTurnChange")]
				public void OnTurnChange(object[] parameters)
				{
						ResetPieceColors();
						UpdateHovers();
				}

				/// <summary>
				/// The killer is kept only when the victim is a King.
				/// </summary>
				[Listen("OnPlayerEaten")]
				public void OnPlayerEaten(object[] parameters)
				{
						GameState.Piece piece = (GameState.Piece)parameters[0];
						GameState.Piece killer = (GameState.Piece)parameters[1];
						if (piece.m_PieceType == GameState.PieceType.King) {
								m_KingSlayer = killer;
						}
        		}

				/// <summary>
				/// A previewed diamond is made full white and leaves m_FutureItems. Otherwise a new
				/// one appears with the prefab's own colour.
				/// </summary>
				[Listen("OnCreateDiamond")]
				public void OnCreateDiamond(object[] parameters)
				{
						IntVector2 position = (IntVector2)parameters[0];
						if (m_Diamonds.ContainsKey(position)) {
								m_Diamonds[position].GetComponent<SpriteRenderer>().color = Color.white;
								m_FutureItems.Remove(position);
						}
						else {
								m_Diamonds.Add(position, (GameObject)Instantiate(Assetmanager.s_DiamondPrefab, BoardToWorld(position), Quaternion.identity));
						}
				}

				/// <summary>
				/// Expects a preview fire at this position; the indexer throws if none exists.
				/// </summary>
				[Listen("OnCreateFire")]
				public void OnCreateFire(object[] parameters)
				{
						IntVector2 position = (IntVector2)parameters[0];
						m_Fires[position].GetComponent<SpriteRenderer>().color = Color.white;
						m_FutureItems.Remove(position);
				}

				/// <summary>
				/// Re-keys the fire under its destination and tweens it there over a random 0.4 to
				/// 0.9 s. Unknown or unmoved fires are ignored, and Add throws if a fire already
				/// occupies the destination.
				/// </summary>
				[Listen("OnFireMove")]
				public void OnFireMove(object[] parameters)
				{
						IntVector2 from = (IntVector2)parameters[0];
						IntVector2 to = (IntVector2)parameters[1];
						if (m_Fires.ContainsKey(from) && from != to) {
								GameObject obj = m_Fires[from];
								obj.GetComponent<PositionTween>().m_CurveTweenTime = UnityEngine.Random.Range(0.4f, 0.9f);
								obj.GetComponent<PositionTween>().TargetPosition = BoardToWorld(to);
								m_Fires.Remove(from);
								m_Fires.Add(to, obj);
						}
				}

				[Listen("OnFireRemove")]
				public void OnFireRemove(object[] parameters)
				{
						IntVector2 position = (IntVector2)parameters[0];
						if (m_Fires.ContainsKey(position)) {
								Destroy(m_Fires[position].gameObject);
								m_Fires.Remove(position);
						}
				}

				[Listen("OnRemoveDiamond")]
				public void OnRemoveDiamond(object[] parameters)
				{
						IntVector2 position = (IntVector2)parameters[0];
						if (m_Diamonds.ContainsKey(position)) {
								Destroy(m_Diamonds[position]);
								m_Diamonds.Remove(position);
						}
				}

				[Listen("OnCollectPowerup")]
				public void OnCollectPowerup(object[] parameters)
				{

				}

				#endregion

				/// <summary>
				/// Re-runs hover logic with the current cell as both old and new, so highlights
				/// match the changed state without waiting for the mouse to move.
				/// </summary>
				private void UpdateHovers()
				{
						ResetHoverStates();
						OnMouseMove(BoardMouse, BoardMouse);
				}

				private void ApplyHoverVisibility()
				{
						foreach (var pair in m_HoverCells) {
								pair.Value.ApplyVisibility();
						}
				}

				/// <summary>
				/// Positions without a hover cell are skipped.
				/// </summary>
				private void ChangeState(IntVector2[] positions, HoverCell.HoverState state)
				{
						foreach (IntVector2 position in positions) {
								if (m_HoverCells.ContainsKey(position)) {
										m_HoverCells[position].State = state;
								}
						}
				}

				private void ResetHoverStates()
				{
						foreach (var pair in m_HoverCells) {
								pair.Value.State = HoverCell.HoverState.Hide;
						}
				}

				private void ResetPieceColors()
				{
						foreach (var pair in m_Pieces) {
								pair.Value.State = PieceGUI.PieceState.Default;
						}
				}

				/// <summary>
				/// Checkerboard pattern: (0,0) gets s_Grid and (1,0) gets s_Grid2. For negative
				/// sums, C#'s % gives -1 on odd values, so those cells still get s_Grid2.
				/// </summary>
				private Sprite GridSprite(IntVector2 position)
				{
						return (position.Y + position.X) % 2 == 0 ? Assetmanager.s_Grid : Assetmanager.s_Grid2;
				}

				#region static
				/// <summary>
				/// Centre of a cell, with the board centred on the world origin: column 0 maps to
				/// -k_BoardWidth*s_CellWidth/2 + 9.
				/// </summary>
				public static Vector3 BoardMiddleToWorld(IntVector2 board)
				{
						return new Vector3(-GameState.k_BoardWidth * s_CellWidth / 2 + (board.X + 0.5F) * s_CellWidth,
							-GameState.k_BoardHeight * s_CellHeight / 2 + (board.Y + 0.5f) * s_CellHeight, 0);
				}

				/// <summary>
				/// Lower-left corner of a cell, on the same origin as BoardMiddleToWorld.
				/// </summary>
				public static Vector3 BoardToWorld(IntVector2 board)
				{
						return new Vector3(-GameState.k_BoardWidth * s_CellWidth / 2 + board.X * s_CellWidth,
							-GameState.k_BoardHeight * s_CellHeight / 2 + board.Y * s_CellHeight, 0);
				}
				public static Vector3 BoardToWorld(Vector2 board)
				{

						return new Vector3(-GameState.k_BoardWidth * s_CellWidth / 2 + board.x * s_CellWidth,
							-GameState.k_BoardHeight * s_CellHeight / 2 + board.y * s_CellHeight, 0);
				}

				/// <summary>
				/// Inverse of BoardToWorld: adds half the board size back and divides by the cell
				/// size, giving fractional cell coordinates that are passed to IntVector2's
				/// constructor.
				/// </summary>
				public static IntVector2 WorldToBoard(Vector3 world)
				{
						return new IntVector2((world.x + GameState.k_BoardWidth * s_CellWidth / 2) / s_CellWidth, (world.y + GameState.k_BoardHeight * s_CellHeight / 2) / s_CellHeight);
				}

				public static IntVector2 ScreenToBoard(Vector2 screen)
				{
						return WorldToBoard(Camera.main.ScreenToWorldPoint(screen));
				}
				public static Vector2 BoardToScreen(Vector2 board)
				{
						Vector3 world = BoardToWorld(board);
						return Camera.main.WorldToScreenPoint(world);
				}
				#endregion
		}

		/// <summary>
		/// Adopts the text's current colour as the target on enable, so nothing changes until
		/// m_TargetColor is set. Each frame it eases toward the target by a fraction of
		/// deltaTime*m_Speed (15 at 60 fps gives 0.25). Once the RGBA distance drops to 0.25 or
		/// less it snaps to the target and, if flagged, destroys the object.
		/// </summary>
		[RequireComponent(typeof(TextMesh))]
		public class TextColorTween : MonoBehaviour
		{
				private TextMesh m_TextMesh;
				public Color m_TargetColor = Color.white;
				public float m_Speed = 15;
				public bool m_DestroyWhenDone;

				public void OnEnable()
				{
						m_TextMesh = GetComponent<TextMesh>();
						m_TargetColor = m_TextMesh.color;
				}

				public void Update()
				{
						if (((Vector4)m_TargetColor - (Vector4)m_TextMesh.color).magnitude > 0.25f) {
								m_TextMesh.color = Color.Lerp(m_TextMesh.color, m_TargetColor, Time.deltaTime * m_Speed);
						}
						else {
								if (m_DestroyWhenDone) {
										Destroy(gameObject);
								}
								// Still runs after Destroy, because Unity destroys the object at
								// the end of the frame.
								m_TextMesh.color = m_TargetColor;
						}
				}
		}
}
