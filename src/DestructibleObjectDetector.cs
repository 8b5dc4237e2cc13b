/*
 * Sums the collision impulses a rigidbody takes during each physics step and, after the step,
 * breaks the linked DestructibleObject when that sum exceeds its break limit. Impulses from
 * colliders tagged "Blade" are scaled by ten before they are summed. The check runs only while the
 * component is registered for late fixed update. ActivateRigidbody registers it, and
 * ResetRigidbody and OnDestroy deregister it. The rest pose is captured in the editor through
 * OnValidate and restored by ResetRigidbody.
 */
using System;
using System.Collections.Generic;
using BeauRoutine;
using UnityEngine;
using BeauCast;
using BeauUtil.Debugger;
using UpdateDispatching;

namespace Lorbetor
{
    /// <summary>
    /// Monobehavior that detects when the object experiences a big enough collision to break
    /// </summary>
    public class DestructibleObjectDetector : MonoBehaviour, ILateFixedUpdateHandler
    {
        public DestructibleObject   obj;

        #region Inspector

        [SerializeField, HideInInspector] Rigidbody m_Rigidbody  = null;
        [SerializeField, HideInInspector] Transform m_Transform  = null;

        #endregion

        private Vector3 m_FrameImpulse;
        
        #region Setup
        
        private void Awake() {
            // Registered once per instance; AddTagMultiplier uses Dictionary.Add, which throws on
            // a duplicate tag.
            AddTagMultiplier("Blade", 10.0f);
        }

        private void OnValidate() {
            m_Rigidbody        = GetComponent<Rigidbody>();
            m_Transform        = transform;
            // Captured at edit time and serialized, so the reset pose is whatever local pose the
            // object had when last validated in the editor.
            m_DefaultPosition  = m_Transform.localPosition;
            m_DefaultRotation  = m_Transform.localRotation;
        }
        
        private void OnDestroy() {
            m_UpdateContract.TryDeregisterLateFixedUpdate(this);
        }
        
        #endregion // Setup

        private void OnCollisionEnter(Collision collision) {
            // Colliders whose tag is not registered count at full weight.
            if (!m_MultiplierTags.TryGetValue(collision.collider.tag, out float tagMultiplier)) {
                tagMultiplier = 1.0f;
            }
            // Several contacts in one step add together. For example, an impulse of magnitude 2
            // from a Blade collider adds 20.
            m_FrameImpulse += collision.impulse * tagMultiplier;
        }
        
        #region LateFixedUpdate

        [NonSerialized] private UpdateContract m_UpdateContract = default;
        
        public void OnLateFixedUpdate() {
            if (!obj.invincible) {
                float breakThreshold = obj.breakLimit;
                // Squares the limit to compare against sqrMagnitude without a square root. A limit
                // of 5 gives 25, so an impulse of (3,4,0) with sqrMagnitude 25 does not break,
                // because the test is strictly greater.
                breakThreshold *= breakThreshold;
                if (m_FrameImpulse.sqrMagnitude > breakThreshold) {
                    obj.Break();
                }
            }

            // Cleared every step, invincible or not, so the threshold always applies to a single
            // step's impulse.
            m_FrameImpulse = Vector3.zero;
        }

        #endregion

        #region RB Management
        
        [SerializeField, HideInInspector] Vector3 m_DefaultPosition;
        [SerializeField, HideInInspector] Quaternion m_DefaultRotation;

        public void ResetRigidbody() {
            m_Rigidbody.isKinematic = true;
            m_Transform.localPosition = m_DefaultPosition;
            m_Transform.localRotation = m_DefaultRotation;
            m_UpdateContract.TryDeregisterLateFixedUpdate(this);
        }

        public void ActivateRigidbody() {
            m_Rigidbody.isKinematic = false;
            m_Rigidbody.Sleep();
            m_Rigidbody.velocity        = Vector3.zero;
            m_Rigidbody.angularVelocity = Vector3.zero;
            // Drops any impulse gathered before activation so it cannot count toward the first
            // checked step.
            m_FrameImpulse = Vector3.zero;
            m_UpdateContract.TryRegisterLateFixedUpdate(this);
        }

        #endregion

        #region Tag Support
        
        private Dictionary<string, float> m_MultiplierTags = new Dictionary<string, float>();

        private void AddTagMultiplier(string inTag, float inMultiplier) {
            m_MultiplierTags.Add(inTag, inMultiplier);
        }
        
        #endregion
    }
}
