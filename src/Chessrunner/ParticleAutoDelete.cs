/*
 * Destroys its object once the attached ParticleSystem's duration has passed since Awake, counted
 * in time since level load, or on the first Update if there is no ParticleSystem.
 */
using UnityEngine;

namespace Chessrunner {
    class ParticleAutoDelete : MonoBehaviour {
        ParticleSystem m_ParticleSystem;
        float m_StartTime;

        public void Awake ()
        {
            m_ParticleSystem = GetComponent<ParticleSystem>();
            m_StartTime = Time.timeSinceLevelLoad;
        }

        public void Update ()
        {
            if (m_ParticleSystem != null) {
                if (Time.timeSinceLevelLoad - m_StartTime > m_ParticleSystem.duration) {
                    Destroy(gameObject);
                }
            } else
                Destroy(gameObject);
        }
    }

}
