/*
 * Lets outside code fill a particle system's trigger module with colliders. On enable it clears
 * earlier colliders, applies the external-forces flag and the collision shape limit, then
 * broadcasts an immediate message carrying itself. AddCollider fills consecutive trigger slots. On
 * disable, the trigger module and external forces are switched off.
 */
using BeauCast;
using BeauUtil;
using UnityEngine;
using UnityEngine.Serialization;

namespace Lorbetor
{
    /// <summary>
    /// Particle system that queries for vacuums on enable.
    /// </summary>
    public class VacuumableParticles : MonoBehaviour
    {
        static public class Message
        {
			static public readonly MsgType<VacuumableParticles> AskForVacuumColliders = MsgType.Declare<VacuumableParticles>("VacuumableParticles.AskForVacuumColliders").Immediate().Discard();
        }

        [SerializeField] private bool m_CheckExternalForces = true;
        [SerializeField] private int m_MaxColShapes = 150;

        private ParticleSystem m_PS;
        /// <summary>
        /// Number of filled trigger slots, which is also the next slot AddCollider writes.
        /// ClearColliders nulls slots 0 through count-1.
        /// </summary>
        private int m_ColCount;

        private void Awake()
        {
            m_PS = GetComponent<ParticleSystem>();
        }

        private void OnEnable()
        {
            // Clearing first makes new colliders start at slot 0 and drops those from a previous
            // enable.
            ClearColliders();
            SetExternalForces(m_CheckExternalForces);
            
            Messenger.Root.Broadcast<VacuumableParticles>(Message.AskForVacuumColliders, this);
        }

        private void OnDisable()
        {
            var trigger = m_PS.trigger;
            trigger.enabled = false;
            SetExternalForces(false);
        }

        public void AddCollider(Collider inCollider)
        {
            var trigger = m_PS.trigger;
            if (!trigger.enabled)
            {
                // The trigger is enabled only once a collider arrives, so with no colliders it
                // stays off after OnDisable.
                trigger.enabled = true;
            }
            trigger.SetCollider(m_ColCount, inCollider);

            ++m_ColCount;
        }

        private void ClearColliders()
        {
            for(int i = 0; i < m_ColCount; ++i)
            {
                m_PS.trigger.SetCollider(i, null);
            }
            m_ColCount = 0;
        }

        private void SetExternalForces(bool inValue)
        {
            var forces = m_PS.externalForces;
            var collision = m_PS.collision;

            // The shape limit is reapplied on every call, including the one from OnDisable.
            collision.maxCollisionShapes = m_MaxColShapes;
            forces.enabled = inValue;
        }
    }
}
