/*
 * Eases a sprite's color toward m_TargetColor every frame. OnEnable copies the current color into
 * the target, so nothing changes until another script assigns a new m_TargetColor.
 */
using UnityEngine;

namespace Chessrunner
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class ColorTween : MonoBehaviour
    {
        SpriteRenderer m_SpriteRenderer;
        public Color m_TargetColor = Color.white;
        public float m_Speed = 15.0f;

        public void OnEnable()
        {
            m_SpriteRenderer = GetComponent<SpriteRenderer>();
            m_TargetColor = m_SpriteRenderer.color;
        }

        public void Update()
        {
            if (!m_SpriteRenderer.enabled) return;
            // Color.Lerp clamps its factor to 1. At 60 fps the factor is 15/60 = 0.25, so each
            // frame closes a quarter of the remaining gap. Once the gap is within 0.01 the color
            // snaps to the target and the approach ends.
            if ((m_TargetColor - m_SpriteRenderer.color).magnitude > 0.01f)
            {
                m_SpriteRenderer.color = Color.Lerp(m_SpriteRenderer.color, m_TargetColor, Time.deltaTime * m_Speed);
            }
            else {
                m_SpriteRenderer.color = m_TargetColor;
            }
        }
    }
}
