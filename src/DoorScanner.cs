/*
 * Opens and closes a door from this object's local z angle, using the same thresholds, impulse,
 * sounds and layer swaps as the handle-driven door. Here only the door body is cached and offered
 * to physics preprocessing. Entering live mode changes nothing. Leaving it restores the door's
 * cached pose, marks it closed and puts both objects back on layer 23.
 */
using UnityEngine;
using BeauCast;
using Beaudio;
using BeauUtil;
using BeauUtil.Debugger;
using UpdateDispatching;
using PhysicsPreprocessing;

namespace Lorbetor
{
    /// <summary>
    /// Controller for a door in the lab
    /// Opens and closes depending on its rotation
    /// </summary>
    public class DoorScanner : MonoBehaviour, IFixedUpdateHandler, IPhysicsPreprocessable
    {
        public Rigidbody doorRb;

        private Messenger m_Messenger;
        private RigidbodyState m_DoorCache;
        private bool m_isClosed = true;

        #region Unity Callbacks
        private void Awake()
        {
            m_Messenger = Messenger.Require(this);
            m_Messenger.Register<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged);

            doorRb.isKinematic = true;
            m_DoorCache = new RigidbodyState(doorRb, true);
        }

        private void OnEnable() {
            UpdateContract.RegisterFixedUpdate(this);
        }

        private void OnDisable() {
            UpdateContract.DeregisterFixedUpdate(this);
        }

        public void OnFixedUpdate() {
            // Example: a z angle of 230 while closed frees the door and pushes it.
            if (transform.localEulerAngles.z > 220 && m_isClosed == true) {
                m_isClosed = false;

                AudioEngine.PostEvent(2096281848).OverridePosition(transform.position);

                doorRb.isKinematic = false;
                // The impulse of 10 is taken along this object's backward axis at its own
                // position.
                doorRb.AddForceAtPosition(transform.forward * -10f, transform.position, ForceMode.Impulse);
                gameObject.layer = 0;
                doorRb.gameObject.layer = 0;
            }
            else if (transform.localEulerAngles.z <= 185 && Mathf.DeltaAngle(0f, doorRb.transform.localEulerAngles.y) <= 0 && m_isClosed == false) {
                m_isClosed = true;

                AudioEngine.PostEvent(1896095264).OverridePosition(transform.position);

                doorRb.isKinematic = true;
                gameObject.layer = 23;
                doorRb.gameObject.layer = 23;
            }
        }

        #endregion // Unity Callbacks

        private void OnLiveModeChanged(bool inMode) {
            // Only leaving live mode is handled; entering leaves the door kinematic until the
            // angle check opens it.
            if (!inMode) {
                m_isClosed = true;
                m_DoorCache.Reset();
                gameObject.layer = 23;
                doorRb.gameObject.layer = 23;
            }
        }

        #region IPhysicsPreprocessable

        void IPhysicsPreprocessable.RegisterRigidbodies(RegisterPreprocessableRigidbodyDelegate inRegisterDelegate, int inLayer)
        {
            inRegisterDelegate(doorRb, false, doorRb.detectCollisions);
        }

        bool IPhysicsPreprocessable.ShouldSimulate(int inLayer)
        {
            return false;
        }

        void IPhysicsPreprocessable.OnSimulate(float dt, int inLayer)
        {
            // do nothing - arena will simulate for us - fancy!
        }

        #endregion // IPhysicsPreprocessable
    }
}
