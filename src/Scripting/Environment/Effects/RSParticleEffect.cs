/*
 * Drives a set of Unity particle systems through the hooks RSEffect calls to play, reset, query
 * and kill an effect. Each hook loops over the serialized array, so an empty array makes every
 * hook do nothing and the effect never reports as playing. Play either restarts each system from
 * time zero or, when looping is set, only calls Play so running systems carry on. Reset and
 * immediate kill clear live particles at once, while the plain kill only stops emission and lets
 * existing particles finish.
 */
using RuleScript;
using RuleScript.Data;
using RuleScript.Runtime;
using UnityEngine;

namespace Lorbetor.Scripting
{
        /// <summary>
        /// Component to play particle systems.
        /// </summary>
        [RSComponent("particle-effect")]
        [AddComponentMenu("Scripting/Environment/RS Particle Effect")]
        public sealed class RSParticleEffect : RSEffect
        {
                [SerializeField, Tooltip("Array of particle systems to play")] private ParticleSystem[] m_ParticleSystems;
                /// <summary>
                /// PlayEffect reads this flag: when true it skips the stop and time reset, so a
                /// second Play leaves a running loop untouched.
                /// </summary>
                [SerializeField, Tooltip("If set, particle systems are treated as looping and will not reset if already playing when Play is called again")] private bool m_Looping;
                protected override void ResetEffect()
                {
                        for (int i = m_ParticleSystems.Length - 1; i >= 0; --i)
                        {
                                // The first argument includes child particle systems, and
                                // StopEmittingAndClear also removes particles already alive, so
                                // nothing stays visible after a reset.
                                m_ParticleSystems[i].Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                        }
                }

                protected override void PlayEffect()
                {
                        for (int i = m_ParticleSystems.Length - 1; i >= 0; --i)
                        {
                                if (!m_Looping)
                                {
                                        // Without the looping flag, each system is halted and
                                        // rewound to time 0 before Play, so a repeated Play
                                        // restarts the effect from its start.
                                        m_ParticleSystems[i].Stop(true, ParticleSystemStopBehavior.StopEmitting);
                                        m_ParticleSystems[i].time = 0;
                                }
                                // Play(true) also starts child systems, matching the children
                                // included in every Stop call.
                                m_ParticleSystems[i].Play(true);
                        }
                }

                protected override bool IsPlayingEffect()
                {
                        for (int i = m_ParticleSystems.Length - 1; i >= 0; --i)
                        {
                                // The effect counts as playing while any one system is alive,
                                // meaning it is still emitting or still has particles.
                                if (m_ParticleSystems[i].IsAlive()) return true;
                        }
                        return false;
                }

                protected override void KillEffectImmediate()
                {
                        for (int i = m_ParticleSystems.Length - 1; i >= 0; --i)
                        {
                                m_ParticleSystems[i].Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                        }
                }

                protected override void KillEffect()
                {
                        for (int i = 0; i < m_ParticleSystems.Length; ++i)
                        {
                                // StopEmitting keeps live particles, so IsPlayingEffect stays true
                                // until the last of them dies out.
                                m_ParticleSystems[i].Stop(true, ParticleSystemStopBehavior.StopEmitting);
                        }
                }
        }
}
