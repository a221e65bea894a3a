/*
 * Spawns a burst effect on the board for the pieces that a powerup event affects. Awake passes
 * this component to EventManager.Initialize, and each handler carries a Listen attribute that
 * names its event. Five handlers expect parameters[0] to be a list of pieces, and OnRoyalWedding
 * and OnTwoKings expect a single piece. Each handler converts a piece's board position to the
 * world point at that cell's middle and instantiates the burst prefab there.
 */
using UnityEngine;
using System.Collections.Generic;
using Events;

namespace Chessrunner {
    class Particles : MonoBehaviour {
        void Awake ()
        {
            EventManager.Initialize(this);
        }

        [Listen("OnArchery")]
        public void OnArchery (object[] parameters)
        {
            // The cast throws if the first argument is not a list of pieces, and an empty list
            // spawns nothing.
            List<GameState.Piece> pieces = (List<GameState.Piece>)parameters[0];
            foreach (var piece in pieces) {
                var wpos = TableGUI.BoardMiddleToWorld(piece.m_Position);
                Instantiate(Assetmanager.s_Burst, wpos, Quaternion.identity);
            }
        }

        [Listen("OnKingsGuard")]
        public void OnKingsGuard (object[] parameters)
        {
            List<GameState.Piece> pieces = (List<GameState.Piece>)parameters[0];
            foreach (var piece in pieces) {
                var wpos = TableGUI.BoardMiddleToWorld(piece.m_Position);
                Instantiate(Assetmanager.s_Burst, wpos, Quaternion.identity);
            }
        }

        [Listen("OnRoyalWedding")]
        public void OnRoyalWedding (object[] parameters)
        {
            // Here the first argument is one piece, not a list.
            var piece = (GameState.Piece)parameters[0];
            var wpos = TableGUI.BoardMiddleToWorld(piece.m_Position);
            Instantiate(Assetmanager.s_Burst, wpos, Quaternion.identity);
        }

        [Listen("OnTwoKings")]
        public void OnTwoKings (object[] parameters)
        {
            var piece = (GameState.Piece)parameters[0];
            var wpos = TableGUI.BoardMiddleToWorld(piece.m_Position);
            Instantiate(Assetmanager.s_Burst, wpos, Quaternion.identity);
        }

        [Listen("OnPotion")]
        public void OnPotion (object[] parameters)
        {
            List<GameState.Piece> pieces = (List<GameState.Piece>)parameters[0];
            foreach (var piece in pieces) {
                var wpos = TableGUI.BoardMiddleToWorld(piece.m_Position);
                Instantiate(Assetmanager.s_Burst, wpos, Quaternion.identity);
            }
        }


        [Listen("OnPrayer")]
        public void OnPrayer (object[] parameters)
        {
            List<GameState.Piece> pieces = (List<GameState.Piece>)parameters[0];
            foreach (var piece in pieces) {
                var wpos = TableGUI.BoardMiddleToWorld(piece.m_Position);
                Instantiate(Assetmanager.s_Burst, wpos, Quaternion.identity);
            }
        }

        [Listen("OnBerserk")]
        public void OnBerserk (object[] parameters)
        {
            List<GameState.Piece> pieces = (List<GameState.Piece>)parameters[0];
            foreach (var piece in pieces) {
                var wpos = TableGUI.BoardMiddleToWorld(piece.m_Position);
                Instantiate(Assetmanager.s_Burst, wpos, Quaternion.identity);
            }
        }
    }
}
