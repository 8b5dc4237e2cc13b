/*
 * Maps each head particle key to its particle system and gives each one a priority arbiter, which
 * plays or stops that system. The default state is NotPlaying at the lowest priority. HideAllBut
 * adds high-priority NotPlaying states to the systems not in its exception list and returns an
 * action that removes them. StopAll resets every arbiter to NotPlaying. Init runs on Awake or
 * lazily from the state getter, and only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Lorbetor.Settings;
using Beaudio;
using static Lorbetor.Playspace;
using UnityEngine.Rendering;
using Lorbetor.Humans.HumanTypes;

namespace Lorbetor.Humans {
    public class HumanParticleSystem : MonoBehaviour, ISerializationCallbackReceiver {
        [SerializeField]
        private HeadParticleSystem[] m_ParticleSystemList;
        private IReadOnlyDictionary<HeadParticleKey, HeadParticleSystem> m_ParticleSystems;
        private Dictionary<HeadParticleKey, StateArbiter<ParticleState>> m_State = new Dictionary<HeadParticleKey, StateArbiter<ParticleState>>();
        private bool m_Initialized = false;

        public enum ParticleState {
            Playing,
            NotPlaying,
        }

        public IReadOnlyDictionary<HeadParticleKey, StateArbiter<ParticleState>> state {
            get {
                if (!m_Initialized) {
                    Init();
                }

                return m_State;
            }
        }

        void ISerializationCallbackReceiver.OnAfterDeserialize() {
            // The serialized array becomes a lookup keyed by headParticles. ToDictionary throws if
            // two entries share a key.
            m_ParticleSystems = m_ParticleSystemList.ToDictionary(a => a.headParticles);
        }

        void ISerializationCallbackReceiver.OnBeforeSerialize() { }

        public void Awake() {
            Init();
        }

        public void Init() {
            if (m_Initialized) {
                return;
            }
            m_Initialized = true;

            foreach (var particleSystem in m_ParticleSystems.Values) {
                // Each arbiter starts as NotPlaying at the lowest priority. Any higher request
                // wins over it until that request is removed.
                m_State[particleSystem.headParticles] = new StateArbiter<ParticleState>(GenerateHandler(particleSystem), ParticleState.NotPlaying, StateArbiter.Priority.Lowest);
            }
        }

        private Action<ParticleState> GenerateHandler(HeadParticleSystem particles) {
            return (ParticleState state) => {
                switch (state) {
                    case ParticleState.Playing:
                        particles.particleSystem.Play();
                        break;
                    case ParticleState.NotPlaying:
                        // Passing true also stops child systems, and each system's own
                        // stopBehavior decides how its live particles end.
                        particles.particleSystem.Stop(true, particles.stopBehavior);
                        break;
                }
            };
        }

        public void StopAll() {
            foreach (var stateArbiter in m_State.Values) {
                // Reset returns each arbiter to its NotPlaying base state at the lowest priority.
                stateArbiter.Reset(ParticleState.NotPlaying, StateArbiter.Priority.Lowest);
            }
        }

        /// <summary>
        /// The systems listed in m_Exceptions are left alone. All other systems are held at
        /// NotPlaying with High priority until the caller invokes outUnhide.
        /// </summary>
        public void HideAllBut(out Action outUnhide, List<Lorbetor.Humans.HumanTypes.HeadParticleKey> m_Exceptions) {
            List<Tuple<StateArbiter<ParticleState>, StateArbiter<ParticleState>.Handle>> handles = new List<Tuple<StateArbiter<ParticleState>, StateArbiter<ParticleState>.Handle>>();

            // Add a temporary not-playing state to all things that are not in the exception list
            var affectedParticleSystems = m_State.Where(pair => !m_Exceptions.Contains(pair.Key)).Select(a => a.Value);
            foreach (var particleSystem in affectedParticleSystems) {
                StateArbiter<ParticleState>.Handle handle;
                particleSystem.AddTemporaryState(ParticleState.NotPlaying, out handle, StateArbiter.Priority.High);
                handles.Add(new Tuple<StateArbiter<ParticleState>, StateArbiter<ParticleState>.Handle>(particleSystem, handle));
            }

            // Generate an action that clears out the temporary state
            outUnhide = () => {
                // Removes only the states this call added and leaves other requests on the same
                // arbiters in place.
                handles.ForEach(tupl => tupl.Item1.RemoveState(tupl.Item2));
            };
        }
    }
}
