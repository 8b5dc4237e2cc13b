/*
 * Keeps this object's position pinned to a point given in another transform's local space, and
 * updates it through UpdateContract. The target setter, OnEnable and OnDisable together keep the
 * component registered for updates exactly while it is enabled and has a target.
 */
using UnityEngine;
using UpdateDispatching;

namespace Lorbetor
{
    /// <summary>
    /// Forces this transform to follow another transform at an anchor.
    /// </summary>
    public class FollowTarget : MonoBehaviour, IUpdateHandler
    {
        #region Inspector

        [SerializeField] private Transform m_Target = null;
        public Vector3 anchor = Vector3.zero;

        #endregion // Inspector

        /// <summary>
        /// Only OnValidate fills this, and it is serialized, so the cached reference is stored with
        /// the component rather than looked up at run time.
        /// </summary>
        [SerializeField, HideInInspector] private Transform m_Transform = null;
        private bool m_Updating = false;

        #region Accessors

        /// <summary>
        /// Sets the target of this transform.
        /// </summary>
        public Transform target {
            get { return m_Target; }
            set {
                // Registration changes only when the target goes from null to non-null or back.
                // Swapping one target for another keeps the existing registration.
                if (m_Target != value) {
                    if (enabled) {
                        if (m_Target == null && value != null) {
                            UpdateContract.RegisterUpdate(this);
                        }
                        else if (m_Target != null && value == null) {
                            UpdateContract.DeregisterUpdate(this);
                        }
                    }

                    m_Target = value;
                }
            }
        }

        /// <summary>
        /// Returns the cached transform.
        /// </summary>
        public Transform cachedTransform {
            get { return m_Transform; }
        }

        /// <summary>
        /// Returns if a target is being followed.
        /// </summary>
        public bool isFollowing {
            get { return enabled && m_Target != null; }
        }

        #endregion // Accessors

        #region Unity Callbacks

        private void OnValidate() {
            m_Transform = transform;
        }

        private void OnEnable() {
            if (m_Target != null) {
                UpdateContract.RegisterUpdate(this);
            }
        }

        private void OnDisable() {
            if (m_Target != null) {
                UpdateContract.DeregisterUpdate(this);
            }
        }

        public void OnUpdate() {
            // The anchor is carried through the target's position, rotation and scale, so an
            // anchor of (0,1,0) on a target scaled by 2 lands two units above it.
            m_Transform.position = m_Target.TransformPoint(anchor);
        }

        #endregion // Unity Callbacks
    }
}
