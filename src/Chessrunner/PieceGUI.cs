/*
 * Pools 100 sprite objects that show chess pieces and drives their tint, draw order and movement.
 * Create takes the last pooled object, puts it at the piece's world position, enables its tweens
 * and starts it transparent so the color tween fades it in. Kill resets the state, disables the
 * tweens and parks the object back in the pool. Setting State restyles the piece only on a change,
 * and the Reveal methods set up its entrance.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Chessrunner {
    class PieceGUI : MonoBehaviour {
        public static List<GameObject> s_Pool;
        public static Vector3 k_PoolPosition = new Vector3(-1000,-1000,-1000);
        public static void InitializePool ()
        {
            s_Pool = new List<GameObject>();
            // The tweens start disabled, so parked objects do no tween work each frame until
            // Create enables them.
            for (int i=0; i < 100; i++) {
                GameObject go = new GameObject();
                PieceGUI pgui = go.AddComponent<PieceGUI>();
                pgui.m_SpriteRenderer = go.AddComponent<SpriteRenderer>();
                pgui.m_ColorTween = go.AddComponent<ColorTween>();
                pgui.m_PositionTween = go.AddComponent<PositionTween>();
                pgui.m_PositionTween.m_UseCurve = true;
                pgui.m_PositionTween.m_CurveTweenTime = 0.25f;
                pgui.m_PositionTween.enabled = false;
                pgui.m_ColorTween.enabled = false;
                s_Pool.Add(go);
            }
        }

        /// <summary>
        /// Holds the game piece this sprite shows; its owner, type and color decide visibility,
        /// sprite and tint.
        /// </summary>
        public GameState.Piece m_Piece;
        public SpriteRenderer m_SpriteRenderer;
        public ColorTween m_ColorTween;
        public PositionTween m_PositionTween;

        public enum PieceState {
            Default, Hovered, Selected, Moved, Potential
        }

        private PieceState m_State = PieceState.Default;

        public PieceState State {
            get {
                return this.m_State;
            }
            set {
                if (value != m_State) {
                    OnStateChange(m_State, value);
                }
                this.m_State = value;
            }
        }

        public bool Visible {
            get {
                return m_SpriteRenderer.enabled;
            }
            set {
                m_SpriteRenderer.enabled = value;
            }
        }

        /// <summary>
        /// Each state sets its own tween speed: 60 for Potential, 30 for Hovered and Selected, 5
        /// for Default and 1 for Moved. Selected and Moved draw at order 10, above the usual 3.
        /// </summary>
        void OnStateChange (PieceState from, PieceState to)
        {
            switch (to) {
                case PieceState.Default:
                    this.m_ColorTween.m_TargetColor = Game.GetColor(m_Piece);
                    this.m_ColorTween.m_Speed = 5;
                    m_SpriteRenderer.sortingOrder = 3;
                    break;
                case PieceState.Hovered:
                    this.m_ColorTween.m_TargetColor = Color.white;
                    this.m_ColorTween.m_Speed = 30;
                    m_SpriteRenderer.sortingOrder = 3;
                    break;
                case PieceState.Selected:
                    this.m_ColorTween.m_TargetColor = Color.yellow;
                    this.m_ColorTween.m_Speed = 30;
                    m_SpriteRenderer.sortingOrder = 10;
                    break;
                case PieceState.Moved:
                    this.m_ColorTween.m_TargetColor = Game.GetColor(m_Piece);
                    this.m_ColorTween.m_Speed = 1;
                    m_SpriteRenderer.sortingOrder = 10;
                    break;
                case PieceState.Potential:
                    this.m_ColorTween.m_TargetColor = Color.yellow;
                    this.m_ColorTween.m_Speed = 60;
                    m_SpriteRenderer.sortingOrder = 3;
                    break;
            }
        }

        void Awake ()
        {
            // Only missing references are looked up. On a pooled object Awake runs inside
            // AddComponent, before the renderer and tweens exist, so InitializePool assigns those
            // fields afterwards.
            if (m_SpriteRenderer == null) {
                m_SpriteRenderer = GetComponent<SpriteRenderer>();
            }
            if (m_ColorTween == null) {
                m_ColorTween = GetComponent<ColorTween>();
            }
            if (m_PositionTween == null) {
                m_PositionTween = GetComponent<PositionTween>();
            }
        }

        public void Reveal ()
        {

            // Reveal lifts the piece 30 units up and 15 toward its own side (left when x is
            // negative). It then tweens the piece back to where it was while it fades in from
            // transparent.
            var oldTargetPosition = this.transform.position;
            var spawnOffset = new Vector3(this.transform.position.x < 0 ? -15 : 15, 30, 0);
            this.transform.position = this.transform.position + spawnOffset;
            this.m_PositionTween.m_CurveTweenTime = 0.4f;
            // Setting the raised position first makes the next set count as a change, which resets
            // the start to the raised spot and the curve to zero, even if the old target already
            // equalled the final one.
            this.m_PositionTween.TargetPosition = this.transform.position;
            this.m_PositionTween.TargetPosition = oldTargetPosition;
            this.m_ColorTween.m_TargetColor = Game.GetColor(m_Piece);
            this.m_ColorTween.m_Speed = 3;
            this.m_SpriteRenderer.color = new Color(m_ColorTween.m_TargetColor.r, m_ColorTween.m_TargetColor.g, m_ColorTween.m_TargetColor.b, 0);
        }

        public void RevealNewPiece ()
        {
            this.m_ColorTween.m_TargetColor = Game.GetColor(m_Piece);
            this.m_SpriteRenderer.color = this.m_ColorTween.m_TargetColor;
            // A new piece is shown only if the AI owns it or it is a king. Other pieces stay
            // hidden until something enables the renderer, as RevealAfterEat and RevealPowerup do.
            m_SpriteRenderer.enabled = (m_Piece.m_Owner == GameState.Player.AI) || (m_Piece.m_PieceType == GameState.PieceType.King);
        }

        public void RevealAfterEat ()
        {
            this.m_ColorTween.m_TargetColor = Game.GetColor(m_Piece);
            this.m_SpriteRenderer.color = this.m_ColorTween.m_TargetColor;
            m_SpriteRenderer.enabled = true;
        }

        public void RevealPowerup ()
        {
            this.m_ColorTween.m_TargetColor = Game.GetColor(m_Piece);
            this.m_SpriteRenderer.color = this.m_ColorTween.m_TargetColor;
            m_SpriteRenderer.enabled = true;
        }

        public void Kill ()
        {
            // Resetting to Default first restyles a piece left in any other state, so it comes
            // back from the pool in its base look.
            State = PieceState.Default;
            s_Pool.Add(this.gameObject);
            // The tweens are disabled before the object is parked.
            m_PositionTween.enabled = false;
            m_ColorTween.enabled = false;
            this.gameObject.transform.position = k_PoolPosition;
        }

        public static GameObject Create (GameState.Piece piece)
        {
            // Needs InitializePool to have run, because s_Pool is null until then.
            var go = s_Pool.LastOrDefault();
            go.transform.position = TableGUI.BoardToWorld(piece.m_Position);
            var color = Game.GetColor(piece);
            var pgui = go.GetComponent<PieceGUI>();
            pgui.m_PositionTween.enabled = true;
            pgui.m_ColorTween.enabled = true;
            pgui.m_PositionTween.m_UseCurve = true;
            pgui.m_PositionTween.m_CurveTweenTime = 0.25f;
            pgui.m_ColorTween.m_TargetColor = color;
            // The alpha starts at zero while the target has the piece's full color, so the color
            // tween fades the piece in.
            pgui.m_SpriteRenderer.color = new Color(color.r, color.g, color.b, 0);
            pgui.m_SpriteRenderer.sprite = TypeToSprite(piece.m_PieceType);
            pgui.m_Piece = piece;
            s_Pool.Remove(go);
            return go;
        }

        public static Sprite TypeToSprite (GameState.PieceType pieceType)
        {
            switch (pieceType) {
                case GameState.PieceType.Bishop:
                    return Assetmanager.s_Bishop;
                case GameState.PieceType.King:
                    return Assetmanager.s_King;
                case GameState.PieceType.Knight:
                    return Assetmanager.s_Knight;
                case GameState.PieceType.Pawn:
                    return Assetmanager.s_Pawn;
                case GameState.PieceType.Queen:
                    return Assetmanager.s_Queen;
                case GameState.PieceType.Rook:
                    return Assetmanager.s_Rook;
                // Any type without a case falls back to the pawn sprite.
                default:
                    return Assetmanager.s_Pawn;
            }
        }
    }
}
