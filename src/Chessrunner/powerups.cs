/*
 * Implements each powerup as a static action on a GameState, plus checks that say whether a
 * powerup can be used now. Each Do method changes pieces through GameState (RemovePiece,
 * CreateNewPiece, MovePiece, or by writing m_PieceType directly). It then triggers a named event
 * carrying the affected pieces, so listeners can react. CanPowerup maps a Powerup value to its
 * check, and KingsGuard, RoyalWedding, TwoKings and Meditation are always allowed. Berserk's check
 * and action both call GetBerserkMoves, so they see the same captures. Royal Wedding and Two Kings
 * share GetPositionNextTo to choose a square beside the king.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Chessrunner
{
	internal class Powerups
	{
		/// <summary>
		/// One planned Berserk capture: the attacker's square and the square of the piece it takes.
		/// </summary>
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
		
		/// <summary>
		/// Removes up to three AI pieces and passes them to OnArchery; with fewer than three AI
		/// pieces, all of them are removed.
		/// </summary>
		public static void DoArchery(GameState gamestate)
		{
			List<GameState.Piece> pieces = gamestate.GetPieces(GameState.Player.AI);
			// Sorts the AI pieces by piece type, highest first, so the three strongest are shot.
			// The order among equal types is not fixed.
			pieces.Sort((x, y) => { return y.m_PieceType.CompareTo(x.m_PieceType); });
			
			List<GameState.Piece> killed = new List<GameState.Piece>();
			
			// The Count bound keeps the index in range when the AI has fewer than three pieces.
			for(int p = 0; p < 3 && p < pieces.Count; p++)
			{
				killed.Add(pieces[p]);
				gamestate.RemovePiece(pieces[p], true);
			}
			
			Events.EventManager.Trigger("OnArchery", killed);
		}
		
		public static bool CanArchery(GameState gamestate)
		{
			return gamestate.GetPieces(GameState.Player.AI).Count() > 0;
		}
		
		/// <summary>
		/// Surrounds the king with up to eight human guards, skipping squares off the visible
		/// board. A square where X+Y is even gets a Knight and an odd one gets a Bishop; for a king
		/// at (3,3), (2,2) gets a Knight and (3,2) a Bishop.
		/// </summary>
		public static void DoKingsGuard(GameState gamestate)
		{
			GameState.Piece king = gamestate.GetKing();
			
			List<GameState.Piece> guards = new List<GameState.Piece>();
			
			for(int i = king.m_Position.Y - 1; i <= king.m_Position.Y + 1; i++)
				for(int j = king.m_Position.X - 1; j <= king.m_Position.X + 1; j++)
				{
					IntVector2 pPos = new IntVector2(j, i);
					if(pPos != king.m_Position && gamestate.IsInsideVisibleBoard(pPos))
					{
						GameState.Piece p = gamestate.GetPiece(pPos);
						GameState.PieceType pt = (pPos.X + pPos.Y) % 2 == 0 ? GameState.PieceType.Knight : GameState.PieceType.Bishop;
						
						// A piece already on the square is replaced only if its type ranks below
						// the guard's type, so stronger pieces stay; the owner is not checked, so
						// AI pieces are replaced too.
						if(p == null || p.m_PieceType < pt)
						{
							if(p != null)
								gamestate.RemovePiece(p, true);
							
							GameState.Piece newP = gamestate.CreateNewPiece(pt, pPos, GameState.Player.Human);
							Events.EventManager.Trigger("OnNewPiece", newP, true);
							guards.Add(newP);
						}
					}
				}
			
			Events.EventManager.Trigger("OnKingsGuard", guards);
		}
		
		/// <summary>
		/// Whatever stands on the chosen square is removed first, because GetPositionNextTo can
		/// return an occupied square when neither side is free.
		/// </summary>
		public static void DoRoyalWedding(GameState gamestate)
		{
			GameState.Piece king = gamestate.GetKing();
			
			IntVector2 posNextToKing = GetPositionNextTo(gamestate, king.m_Position);
			
			GameState.Piece p = gamestate.GetPiece(posNextToKing);
			if(p != null)
				gamestate.RemovePiece(p, true);
			GameState.Piece newP = gamestate.CreateNewPiece(GameState.PieceType.Queen, posNextToKing, GameState.Player.Human);
			Events.EventManager.Trigger("OnNewPiece", newP, true);
			
			Events.EventManager.Trigger("OnRoyalWedding", newP);
		}
		
		/// <summary>
		/// Same steps as DoRoyalWedding, but it places a second human King.
		/// </summary>
		public static void DoTwoKings(GameState gamestate)
		{
			GameState.Piece king = gamestate.GetKing();
			
			IntVector2 posNextToKing = GetPositionNextTo(gamestate, king.m_Position);
			
			GameState.Piece p = gamestate.GetPiece(posNextToKing);
			if(p != null)
				gamestate.RemovePiece(p, true);
			GameState.Piece newP = gamestate.CreateNewPiece(GameState.PieceType.King, posNextToKing, GameState.Player.Human);
			Events.EventManager.Trigger("OnNewPiece", newP, true);
			
			Events.EventManager.Trigger("OnTwoKings", newP);
		}
		
		/// <summary>
		/// Moves the first two human pieces, in GetPieces order, whose type is Bishop or lower up
		/// by one enum step; later matches are left as they are.
		/// </summary>
		public static void DoPotion(GameState gamestate)
		{
			List<GameState.Piece> exploded = new List<GameState.Piece>();
			List<GameState.Piece> pieces = gamestate.GetPieces(GameState.Player.Human);
			int numberToPromote = 2;
			
			foreach (GameState.Piece p in pieces)
			{
				if(p.m_PieceType <= GameState.PieceType.Bishop && numberToPromote > 0)
				{
					p.m_PieceType = (GameState.PieceType)((int)p.m_PieceType + 1);
					exploded.Add(p);
					numberToPromote--;
				}
			}
			
			Events.EventManager.Trigger("OnPotion", exploded);
		}
		
		/// <summary>
		/// Needs more than one human piece; piece types are not checked here.
		/// </summary>
		public static bool CanPotion(GameState gameState)
		{
			return gameState.GetPieces(GameState.Player.Human).Count > 1;
		}
		
		/// <summary>
		/// Each capture removes the target before moving the attacker, so GetPiece(move.m_To) still
		/// returns the target and not the piece that moves there.
		/// </summary>
		public static void DoBerserk(GameState gamestate)
		{
			List<GameState.Piece> toBeEaten = new List<GameState.Piece>();
			List<Move> moves = GetBerserkMoves(gamestate, ref toBeEaten);
			
			foreach (Move move in moves)
			{
				gamestate.RemovePiece(gamestate.GetPiece(move.m_To), true);
				gamestate.MovePiece(gamestate.GetPiece(move.m_From), move.m_From, move.m_To, true);
			}
			
			Events.EventManager.Trigger("OnBerserk", toBeEaten);
		}
		
		/// <summary>
		/// For each human piece that is not a King, it looks up the piece's column for a capture
		/// and appends the target to toBeEaten. Because it appends in step with moves, index i of
		/// both lists refers to the same capture.
		/// </summary>
		private static List<Move> GetBerserkMoves(GameState gamestate, ref List<GameState.Piece> toBeEaten)
		{
			List<GameState.Piece> pieces = gamestate.GetPieces(GameState.Player.Human);
			// Weakest type first, so the moves list and the event follow that order.
			pieces.Sort((x, y) => { return x.m_PieceType.CompareTo(y.m_PieceType); });
			
			List<Move> moves = new List<Move>();
			
			foreach (GameState.Piece piece in pieces)
			{
				if(piece.m_PieceType != GameState.PieceType.King)
				{
					Move move = GetForwardEatingMove(gamestate, piece);
					if(move != null)
					{
						moves.Add(move);
						GameState.Piece eaten = gamestate.GetPiece(move.m_To);
						toBeEaten.Add(eaten);
					}
				}
			}
			
			return moves;
		}
		
		/// <summary>
		/// The list is a throwaway; only the number of moves matters.
		/// </summary>
		public static bool CanBerserk(GameState gamestate)
		{
			List<GameState.Piece> tmp = new List<GameState.Piece>();
			return GetBerserkMoves(gamestate, ref tmp).Count > 0;
		}
		
		/// <summary>
		/// Only sets the flag and triggers OnMeditation with no arguments.
		/// </summary>
		public static void DoMeditation(GameState gameState)
		{
			gameState.m_InMeditation = true;
			Events.EventManager.Trigger("OnMeditation");
		}
		
		/// <summary>
		/// Unlike DoPotion, it sets the type straight to Bishop instead of one step up.
		/// </summary>
		public static void DoPrayer(GameState gameState)
		{
			List<GameState.Piece> exploded = new List<GameState.Piece>();
			List<GameState.Piece> pieces = gameState.GetPieces(GameState.Player.Human);
			int numberToPromote = 2;
			
			foreach (GameState.Piece p in pieces)
			{
				// Pawns and knights, as CanPrayer counts them, are set to Bishop, at most two per
				// use.
				if(p.m_PieceType <= GameState.PieceType.Knight && numberToPromote > 0)
				{
					p.m_PieceType = GameState.PieceType.Bishop;
					exploded.Add(p);
					numberToPromote--;
				}
			}
			
			Events.EventManager.Trigger("OnPrayer", exploded);
		}
		
		/// <summary>
		/// True when the human player has at least one Pawn or Knight, which are the types DoPrayer
		/// can change.
		/// </summary>
		public static bool CanPrayer(GameState gamestate)
		{
			return gamestate.GetPieces(GameState.Player.Human, GameState.PieceType.Pawn).Count > 0 || gamestate.GetPieces(GameState.Player.Human, GameState.PieceType.Knight).Count > 0;
		}
		
		/// <summary>
		/// Scans nine squares upward in the piece's column; for a piece at (2,1) it checks (2,2)
		/// through (2,10). Squares off the visible board are skipped without ending the scan. The
		/// first piece found decides the result: an opponent gives a Move, and an own piece blocks
		/// with null.
		/// </summary>
		private static Move GetForwardEatingMove(GameState gamestate, GameState.Piece piece)
		{
			for(int i = piece.m_Position.Y + 1; i < piece.m_Position.Y + 10; i++)
			{
				IntVector2 pos = new IntVector2(piece.m_Position.X, i);
				if(gamestate.IsInsideVisibleBoard(pos))
				{
					GameState.Piece other = gamestate.GetPiece(pos);	
					if(other != null)
					{
						if(other.m_Owner != piece.m_Owner)
						{
							return new Move(piece.m_Position, pos);
						}
						else
						{
							return null;
						}
					}
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Prefers the side toward the board's middle. For X=6, polarity is 1, so it tries (5,y)
		/// and then (7,y); for X=2 it tries (3,y) and then (1,y). A square counts as free if it is
		/// on the visible board and has no piece, fire or diamond.
		/// </summary>
		private static IntVector2 GetPositionNextTo(GameState gamestate, IntVector2 position)
		{
			int polarity = position.X > 4 ? 1 : -1;
			IntVector2 pos1 = position + new IntVector2(polarity * -1, 0);
			IntVector2 pos2 = position + new IntVector2(polarity, 0);
			
			if(gamestate.IsInsideVisibleBoard(pos1) && gamestate.GetPiece(pos1) == null
				&& !gamestate.m_Fires.Contains(pos1) && !gamestate.m_Diamonds.Contains(pos1))
				return pos1;
			
			if(gamestate.IsInsideVisibleBoard(pos2) && gamestate.GetPiece(pos2) == null
				&& !gamestate.m_Fires.Contains(pos2) && !gamestate.m_Diamonds.Contains(pos2))
				return pos2;
			
			// If neither square is free, it takes pos1 if it is on the board, otherwise pos2, even
			// if that square is occupied.
			if(gamestate.IsInsideVisibleBoard(pos1))
				return pos1;
			
			return pos2;
		}
		
		/// <summary>
		/// Powerup values not listed in the switch fall through and return false.
		/// </summary>
		public static bool CanPowerup(GameState.Powerup powerupType, GameState gamestate)
		{
			switch(powerupType)
			{
				case GameState.Powerup.None:
					return false;
				case GameState.Powerup.Archery:
					return CanArchery(gamestate);
				case GameState.Powerup.KingsGuard:
					return true;
				case GameState.Powerup.RoyalWedding:
					return true;
				case GameState.Powerup.TwoKings:
					return true;
				case GameState.Powerup.Potion:
					return CanPotion(gamestate);
				case GameState.Powerup.Berserk:
					return CanBerserk(gamestate);
				case GameState.Powerup.Meditation:
					return true;
				case GameState.Powerup.Prayer:
					return CanPrayer(gamestate);
			}
			
			return false;
		}
	}
}
