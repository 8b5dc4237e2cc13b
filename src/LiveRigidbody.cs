/*
 * Keeps a rigidbody kinematic at a cached pose outside live mode and hands it to physics when live
 * mode starts, using RigidbodyState to store and restore the pose. On entering live mode the cache
 * activates with the configured kinematic and wake flags, and gravity is optionally turned on. On
 * leaving, the pose and the contact log are reset. Collision enter and exit with other rigidbodies
 * feed the contact log. The body is offered to physics preprocessing, asking to be cooked and
 * simulated only when m_CookPhysics is set and it does not start kinematic.
 */
using UnityEngine;
using BeauCast;
using BeauUtil.Debugger;
using BeauUtil;
using PhysicsPreprocessing;
using BeauRoutine;
using Lorbetor.ContactTracing;

namespace Lorbetor
{
    /// <summary>
    /// Rigidbody that becomes live when Play is activated.
    /// </summary>
    public class LiveRigidbody : MonoBehaviour, IPhysicsPreprocessable
    {
        [SerializeField] private bool m_ResetInWorldSpace = true;
        [SerializeField] private bool m_WakeUpOnPlay = false;
        [SerializeField] private bool m_StartKinematic = false;
        [SerializeField] private bool m_UseGravityOnPlay = false;
        [SerializeField] private bool m_CookPhysics = true;
        [SerializeField, HideInInspector] private Rigidbody m_Rigidbody = null;

        private Messenger m_Messenger;
        private RobotContactLog m_ContactLog = new RobotContactLog();
        private RigidbodyState m_Cache;

        public IRobotContactLog contactLog { get { return m_ContactLog; } }
        
        #region Unity Events

        public Rigidbody rigidbody => m_Rigidbody;

        private void Awake() {
            m_Messenger = Messenger.Require(this);
            m_Messenger.Register<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged);

            // The cache is built before any live-mode message can arrive, since OnLiveModeChanged
            // and OnEnable both use it.
            ResetCache();
            m_ContactLog.Init(m_Rigidbody, 3.0f);
            m_Rigidbody.solverIterations = 20;
        }

        private void OnDestroy() {
            m_ContactLog.Destroy();
        }
        
        private void OnLiveModeChanged(bool inLive) {
            if (inLive) {
                m_Cache.Activate(m_StartKinematic, m_WakeUpOnPlay);

                if (m_UseGravityOnPlay) {
                    m_Rigidbody.useGravity = true;
                }
            } else {
                m_Cache.Reset();
                m_ContactLog.Reset();
            }
        }

        private void OnEnable() {
            // when re-enabling, restore if we're live
            if (Playspace.liveMode) {
                // On re-enable during live mode, the wake argument is always true rather than
                // m_WakeUpOnPlay.
                m_Cache.Activate(m_StartKinematic, true);
            } else {
                m_Cache.Reset();
            }
        }

        #endregion // Unity Events

        public void ResetCache() {
            // Passes m_ResetInWorldSpace as the cache's second argument and captures the current
            // pose as the new reset point.
            m_Cache = new RigidbodyState(m_Rigidbody, m_ResetInWorldSpace);
            // Forced kinematic at capture, so outside live mode the body stays fixed at the cached
            // pose.
            m_Cache.rigidbody.isKinematic = true;

            // If called while already live, activates at once so a re-cache mid-session does not
            // leave the body frozen.
            if (Playspace.liveMode) {
                m_Cache.Activate(m_StartKinematic, m_WakeUpOnPlay);
            }
        }

        void IPhysicsPreprocessable.RegisterRigidbodies(RegisterPreprocessableRigidbodyDelegate inRegisterDelegate, int inLayer) {
            Rigidbody rb = GetComponent<Rigidbody>();
            if (rb) {
                // The cook flag matches ShouldSimulate; a body that starts kinematic is never
                // cooked.
                inRegisterDelegate(rb, m_CookPhysics && !m_StartKinematic, rb.detectCollisions);
            }
        }

        bool IPhysicsPreprocessable.ShouldSimulate(int inLayer) {
            return m_CookPhysics && !m_StartKinematic;
        }

        void IPhysicsPreprocessable.OnSimulate(float dt, int inLayer) {
            // do nothing - arena will simulate for us - fancy!
        }

        private void OnCollisionEnter(Collision collision) {
            // Contacts with static colliders carry no rigidbody and are not logged.
            if (collision.rigidbody != null) {
                m_ContactLog.OnCollisionEnter(collision.rigidbody);
            }
        }

        private void OnCollisionExit(Collision collision) {
            if (collision.rigidbody != null) {
                m_ContactLog.OnCollisionExit(collision.rigidbody);
            }
        }
    }
}
