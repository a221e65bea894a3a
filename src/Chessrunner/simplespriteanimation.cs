/*
 * Steps the attached SpriteRenderer through m_Animation at m_FrameRate frames per second, either
 * looping or stopping on the last frame. Setting playing also resets the frame timer, so the next
 * change comes a full interval later. Awake shows frame 0, so m_Animation needs at least one
 * sprite.
 */
using UnityEngine;

namespace Chessrunner
{
	[RequireComponent(typeof(SpriteRenderer))]
	class SimpleSpriteAnimation : MonoBehaviour
	{
		float m_LastAnimFlip;
		bool m_Playing;
		int m_AnimIndex;
		
		SpriteRenderer m_SpriteRenderer;
		
		public bool playing
		{
			get { return m_Playing; }
			set { m_Playing = value; m_LastAnimFlip = Time.timeSinceLevelLoad; }
		}
		public float m_FrameRate = 4;
		public bool m_PlayOnAwake = true;
		public Sprite[] m_Animation;
		public bool m_Loop = true;
		
		public void Awake()
		{
			m_AnimIndex = 0;
			m_LastAnimFlip = m_PlayOnAwake ? Time.timeSinceLevelLoad : float.MaxValue;
			playing = m_PlayOnAwake;
			
			m_SpriteRenderer = GetComponent<SpriteRenderer>();
			m_SpriteRenderer.sprite = m_Animation[m_AnimIndex];
		}
		
		public void Update()
		{
			// The interval is 1/m_FrameRate; at the default of 4 fps, that is 0.25 seconds.
			if(m_Playing && Time.timeSinceLevelLoad - m_LastAnimFlip > 1.0f / m_FrameRate)
			{
				// When looping, the modulo wraps the last frame back to 0. Without looping,
				// reaching the last index stops playback and leaves that frame showing; with three
				// frames it stops on index 2.
				if(m_Loop || m_AnimIndex < m_Animation.Length - 1)
				{
					m_AnimIndex = (m_AnimIndex + 1) % m_Animation.Length;
				}
				else if(!m_Loop && m_AnimIndex == m_Animation.Length - 1)
				{
					playing = false;
				}
				
				m_SpriteRenderer.sprite = m_Animation[m_AnimIndex];
				m_LastAnimFlip = Time.timeSinceLevelLoad;
			}
		}
	}
}
