/*
 * Loops a fire animation by stepping the sprite through the Assetmanager.s_Fire frames every 0.25
 * seconds and wrapping to the first frame. Awake shows the frame at the starting m_AnimIndex.
 */
using UnityEngine;
using System.Linq;

namespace Chessrunner
{
    [RequireComponent(typeof(SpriteRenderer))]
    internal class FireGUI : MonoBehaviour
    {
        const float k_AnimDelay = 0.25f;
        SpriteRenderer m_SpriteRenderer;
        public int m_AnimIndex;
        public float m_LastAnimFlip;

        public void Awake()
        {
            m_SpriteRenderer = GetComponent<SpriteRenderer>();
            m_SpriteRenderer.sprite = Assetmanager.s_Fire[m_AnimIndex];
        }

        public void Update()
        {
            // m_LastAnimFlip starts at 0, so the first flip comes 0.25 s after the level loads.
            // After that, frames advance at most once per frame.
            if (Time.timeSinceLevelLoad - m_LastAnimFlip > k_AnimDelay)
            {
                // With four frames the index runs 0, 1, 2, 3, 0, and so on.
                m_AnimIndex = m_AnimIndex < Assetmanager.s_Fire.Count() - 1 ? m_AnimIndex + 1 : 0;
                m_SpriteRenderer.sprite = Assetmanager.s_Fire[m_AnimIndex];
                m_LastAnimFlip = Time.timeSinceLevelLoad;
            }
        }
    }
}
