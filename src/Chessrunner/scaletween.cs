/*
 * Eases the object's local scale toward m_TargetScale each frame. OnEnable takes the current scale
 * as the target, so nothing changes until another target is set.
 */
using UnityEngine;

namespace Chessrunner
{
	public class ScaleTween : MonoBehaviour
	{
		public Vector3 m_TargetScale;
		public float m_Speed = 3;
		
		public void OnEnable() {
			m_TargetScale = transform.localScale;
		}
		
		public void Update()
		{
			// Lerp by a fraction only narrows the gap, so within 0.01 the scale snaps to the
			// target. At 60 fps with speed 3, each frame covers 5% of the gap.
			if ((m_TargetScale - transform.localScale).magnitude > 0.01f)
			{
				transform.localScale = Vector3.Lerp(transform.localScale, m_TargetScale, Time.deltaTime * m_Speed);
			}
			else
			{
				transform.localScale = m_TargetScale;
			}
		}
	}
}
