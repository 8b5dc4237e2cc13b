/*
 * Manages a serialized set of piece rigidbodies, each stored with its default local pose, and
 * raises every piece's solver iterations at startup. While the component is enabled, each piece
 * gets a CollisionListener, added if the body lacks one. That listener's enter and exit events
 * feed a RobotContactLog made for that piece. Disabling destroys and drops the logs, so every
 * enable builds fresh ones. ResetRigidbodies returns each piece to its stored pose with zero
 * velocity and then resets the logs. HasRB reports whether a given body is one of the pieces.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BeauRoutine;
using BeauUtil;
using UnityEngine;
using BeauCast;
using BeauUtil.Debugger;
using Lorbetor.ContactTracing;

namespace Lorbetor
{
    /// <summary>
    /// Container to manage multiple pieces of a destructible object
    /// </summary>
    public class DestructibleObjectPieces : MonoBehaviour
    {
        #region Types

        // Reference to a rigidbody and its default local pose
        [Serializable]
        public struct RBHandle {
            public Rigidbody rigidbody;
            public Vector3 localPosition;
            public Quaternion localRotation;

            /// <summary>
            /// Restores the stored local pose and zeroes both velocities. It touches only the
            /// referenced rigidbody and its transform.
            /// </summary>
            public void Reset() {
                Transform transform = rigidbody.transform;
                transform.localPosition = localPosition;
                transform.localRotation = localRotation;
                rigidbody.angularVelocity = Vector3.zero;
                rigidbody.velocity = Vector3.zero;
            }
        }

        #endregion // Types

        #region Inspector

        [SerializeField, HideInInspector] RBHandle[]    m_Bodies = null;

        #endregion

        private List<RobotContactLog> m_Logs = new List<RobotContactLog>();

        #region Properties

        /// <summary>
        /// Exposes the serialized array directly. Because RBHandle is a struct, enumerating it
        /// yields copies of each handle.
        /// </summary>
        public IEnumerable<RBHandle> handles {
            get { return m_Bodies; }
        }

        #endregion

        private void Awake() {
            foreach (RBHandle handle in m_Bodies) {
                handle.rigidbody.solverIterations = 10;
            }
        }

        private void OnEnable() {
            if (m_Bodies != null) {
                foreach (RBHandle body in m_Bodies) {
                    CollisionListener listener = body.rigidbody.GetComponent<CollisionListener>();
                    if (!listener) {
                        listener = body.rigidbody.gameObject.AddComponent<CollisionListener>();
                    }

                    // A new log per body; the two lambdas below capture this specific log.
                    RobotContactLog log = new RobotContactLog();
                    log.Init(body.rigidbody, 3.0f);

                    listener.onCollisionEnter.AddListener((collision) => {
                        // Only contacts with another rigidbody are logged; static colliders have
                        // no rigidbody and are skipped.
                        if (collision.rigidbody) {
                            log.OnCollisionEnter(collision.rigidbody);
                        }
                    });

                    listener.onCollisionExit.AddListener((collision) => {
                        if (collision.rigidbody) {
                            log.OnCollisionExit(collision.rigidbody);
                        }
                    });
                    
                    m_Logs.Add(log);
                }
            }
        }

        private void OnDisable() {
            // Paired with OnEnable, which rebuilds the list, so logs never outlive an enabled
            // period.
            m_Logs.ForEach((a) => a.Destroy());
            m_Logs.Clear();
        }

        #region RB Management
        
        public void ResetRigidbodies() {
            if (m_Bodies != null) {
                for (int i = 0; i < m_Bodies.Length; ++i) {
                    m_Bodies[i].Reset();
                }
            }

            // Runs after the poses are restored, so contact history starts empty from the reset
            // pose.
            m_Logs.ForEach((a) => a.Reset());
        }

        /// <summary>
        /// Linear scan comparing by Unity object equality; cost grows with the number of pieces.
        /// </summary>
        public bool HasRB(Rigidbody inRB) {
            foreach (RBHandle handle in m_Bodies) {
                if (handle.rigidbody == inRB) {
                    return true;
                }
            }

            return false;
        }

        #endregion
    }
}
