/*
 * Tracks the non-trigger colliders that overlap a claw finger or the claw's grab area, skipping
 * ignored bodies and colliders that IgnoreClaw marks as ignorable. A late-update handler is
 * registered only while the list is non-empty. Each frame it prunes destroyed, disabled or
 * inactive colliders, and it deregisters once the list is empty. The component also carries the
 * finger joint, the lock flag and the last axis that Claw sets.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UpdateDispatching;

namespace Lorbetor
{
    public class ClawTrigger : MonoBehaviour, ILateUpdateHandler
    {
        private UpdateContract m_UpdateContract;
        private List<Collider> m_ActiveColliders = new List<Collider>();
        /// <summary>
        /// Created once and reused; it wraps the live list, so readers always see the current
        /// contacts.
        /// </summary>
        private ReadOnlyCollection<Collider> m_CollidersReadOnly;

        /// <summary>
        /// Bodies whose colliders are never added when they enter. Claw fills this set at power-up,
        /// and it is emptied on disable.
        /// </summary>
        private HashSet<Rigidbody> m_IgnoreBodies = new HashSet<Rigidbody>();

        [SerializeField] private MultiPartJoint m_Joint;
        [SerializeField, HideInInspector] private Collider m_Collider;

        private bool m_Locked;

        private void OnValidate()
        {
            Collider col = GetComponent<Collider>();
            if (col != m_Collider)
                m_Collider = col;
        }

        public ReadOnlyCollection<Collider> activeColliders
        {
            get
            {
                if (m_CollidersReadOnly == null)
                {
                    m_CollidersReadOnly = new ReadOnlyCollection<Collider>(m_ActiveColliders);
                }
                return m_CollidersReadOnly;
            }
        }

        public MultiPartJoint joint { get { return m_Joint; } }
        public Collider collider { get { return m_Collider; } }
        public bool locked { get { return m_Locked; } set { m_Locked = value; } }

        public float inputAxis { get; set; }
        public float maxForce { get; set; }

        #region Unity Events

        private void OnDisable()
        {
            // Deregisters only when a registration could exist, matching the rule that
            // registration happens on the first collider.
            if (m_ActiveColliders.Count > 0)
                m_UpdateContract.TryDeregisterLateUpdate(this);
            m_ActiveColliders.Clear();

            m_IgnoreBodies.Clear();
        }

        private void OnTriggerEnter(Collider other)
        {
            // Ignored bodies are checked only on enter, so a body ignored later stays in the list
            // until it exits or gets pruned.
            if (!other.isTrigger && !m_IgnoreBodies.Contains(other.attachedRigidbody) && !IgnoreClaw.IsColliderIgnorable(other))
            {
                m_ActiveColliders.Add(other);
                // Registers only on the change from an empty list to one collider.
                if (m_ActiveColliders.Count == 1)
                    m_UpdateContract.TryRegisterLateUpdate(this);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (!other.isTrigger)
            {
                // Exits are removed whether or not the collider was ever counted; removing an
                // absent collider changes nothing.
                m_ActiveColliders.Remove(other);
                if (m_ActiveColliders.Count == 0)
                    m_UpdateContract.TryDeregisterLateUpdate(this);
            }
        }

        public bool IsColliding(Rigidbody inRB)
        {
            for (int i = 0, cnt = m_ActiveColliders.Count; i < cnt; ++i)
            {
                // Compares by reference; a null argument matches any collider that has no attached
                // rigidbody.
                if (ReferenceEquals(inRB, m_ActiveColliders[i].attachedRigidbody))
                    return true;
            }

            return false;
        }

        public void IgnoreBody(Rigidbody inBody)
        {
            m_IgnoreBodies.Add(inBody);
        }

        void ILateUpdateHandler.OnLateUpdate()
        {
            // Runs in reverse so that RemoveAt does not skip the next entry.
            for (int i = m_ActiveColliders.Count - 1; i >= 0; --i)
            {
                if (!m_ActiveColliders[i] || !m_ActiveColliders[i].enabled || !m_ActiveColliders[i].gameObject.activeInHierarchy)
                    m_ActiveColliders.RemoveAt(i);
            }

            if (m_ActiveColliders.Count == 0)
                m_UpdateContract.TryDeregisterLateUpdate(this);
        }

        #endregion // Unity Events
    }
}
