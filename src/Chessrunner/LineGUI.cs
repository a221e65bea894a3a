/*
 * Shows a dotted line sprite for one board row; each line is a new object, not taken from a pool.
 * Create places it at board column -3 of the given row, one unit lower, starts it fully
 * transparent and sets Passive, which gives the color tween a gray target. Activate turns only a
 * Passive line green. Kill fades the line toward transparent white and destroys the object after
 * one second.
 */
using System.Linq;
using UnityEngine;

namespace Chessrunner {
    class LineGUI : MonoBehaviour {
        public enum LineState {
            NotSet, Passive, Active
        }

        public SpriteRenderer m_SpriteRenderer;
        public ColorTween m_ColorTween;


        private LineState m_State = LineState.NotSet;

        public LineState State {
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

        public void Activate ()
        {
            // Activate ignores NotSet and Active lines, so the only step it makes is from Passive
            // to Active.
            if (State == LineState.Passive)
                State = LineState.Active;
        }

        void OnStateChange (LineState from, LineState to)
        {
            // NotSet has no case, so switching to it changes nothing visible.
            switch (to) {
                case LineState.Passive:
                    this.m_ColorTween.m_TargetColor = new Color(0.5f, 0.5f, 0.5f, 1);
                    this.m_ColorTween.m_Speed = 15;
                    m_SpriteRenderer.sortingOrder = 2;
                    break;
                case LineState.Active:
                    this.m_ColorTween.m_TargetColor = new Color(0.2f, 1f, 0.2f, 1);
                    this.m_ColorTween.m_Speed = 15;
                    m_SpriteRenderer.sortingOrder = 2;
                    break;
            }
        }

        public void Kill ()
        {
            this.m_ColorTween.m_TargetColor = new Color(1,1,1,0);
            this.m_ColorTween.m_Speed = 15;
            Destroy(gameObject, 1);
        }

        public static GameObject Create (int y)
        {
            var position = TableGUI.BoardToWorld(new Vector2(-3, y)) + new Vector3(0, -1, 0);
            var go = new GameObject("LineGUI " + y);
            go.transform.position = position;
            var line = go.AddComponent<LineGUI>();
            line.m_SpriteRenderer = go.AddComponent<SpriteRenderer>();
            line.m_ColorTween = go.AddComponent<ColorTween>();
            line.m_SpriteRenderer.sprite = Assetmanager.s_DottedLine;
            line.m_SpriteRenderer.color = new Color(1,1,1,0);
            line.State = LineGUI.LineState.Passive;
            return go;
        }
    }

}
