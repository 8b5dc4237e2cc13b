/*
 * Emits a fixed number of particles at once, 20 by default, each time Explode is called.
 */
using UnityEngine;

namespace Lorbetor {
    /// <summary>
    /// The burst of bits shown when a tutorial step is completed.
    /// </summary>
    public class BitExplosionParticles : MonoBehaviour {
        [SerializeField] private ParticleSystem m_Particles = null;
        [SerializeField] private int m_Count = 20;

        /// <summary>
        /// Bursts the particles.
        /// </summary>
        public void Explode() {
            // With nothing assigned, it looks for a ParticleSystem on this same object and keeps
            // it, so the lookup runs at most until one is found; with neither, Explode does
            // nothing.
            if (!m_Particles) {
                m_Particles = GetComponent<ParticleSystem>();
            }
            if (m_Particles) {
                m_Particles.Emit(m_Count);
            }
        }
    }
}
