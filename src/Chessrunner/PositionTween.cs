/*
 * Moves its object's local position toward a target each frame, either along a fixed ease curve
 * over m_CurveTweenTime seconds or by lerping a share of the remaining distance. Setting
 * TargetPosition to a new value records the current position as the start and restarts the curve.
 * OnEnable sets start and target to the current spot, so enabling the tween causes no jump.
 */
using UnityEngine;

namespace Chessrunner {
    class PositionTween : MonoBehaviour {
        public AnimationCurve m_Curve;
        float m_CurvePosition;
        Vector3 m_StartPosition;
        Vector3 m_TargetPosition;
        public float m_CurveTweenTime = 1;
        public bool m_DestroyWhenDone;

        public bool m_UseCurve;

        public float m_LerpSpeed = 1;

        public Vector3 TargetPosition {
            get {
                return this.m_TargetPosition;
            }
            set {
                if (m_TargetPosition != value) {
                    m_StartPosition = transform.localPosition;
                    m_TargetPosition = value;
                    m_CurvePosition = 0;
                }
            }
        }

        public void OnEnable ()
        {
            m_TargetPosition = transform.localPosition;
            m_StartPosition = m_TargetPosition;
            InitializeCurve();
        }

        public void Update ()
        {
            if (m_Curve == null) {
                InitializeCurve();
            }
            m_CurvePosition += Time.deltaTime / m_CurveTweenTime;
            var magnitude = (m_TargetPosition - transform.localPosition).magnitude;
            // In lerp mode the object snaps to the target once it is within one unit. In curve
            // mode the curve keeps being evaluated, and past time 1 it holds its last key value,
            // so the object stays on the target.
            if ((!m_UseCurve && magnitude > 1) || m_UseCurve) {
                if (m_UseCurve) {
                    transform.localPosition = m_StartPosition + (m_TargetPosition - m_StartPosition) * m_Curve.Evaluate(m_CurvePosition);
                } else {
                    transform.localPosition = Vector3.Lerp(transform.localPosition, TargetPosition, Time.deltaTime * m_LerpSpeed);
                }
            } else {
                if (m_DestroyWhenDone)
                    Destroy(gameObject);
                transform.localPosition = TargetPosition;
            }
        }

        public void InitializeCurve ()
        {
            m_Curve = new AnimationCurve();
            m_Curve.AddKey(new Keyframe(0, 0, 0, 0));
            // With keys at 0, 0.5 and 1, the move covers 70% of the distance in the first half of
            // the time and then eases into the target.
            m_Curve.AddKey(new Keyframe(0.5f, 0.7f, 0, 0));
            m_Curve.AddKey(new Keyframe(1f, 1f, 0, 0));
            m_Curve.SmoothTangents(1, 0);
        }
    }
}
