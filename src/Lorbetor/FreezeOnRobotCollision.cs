/*
 * Makes this rigidbody kinematic while its RobotContactDetector reports contact, and dynamic
 * otherwise. It joins the fixed-update dispatch through m_UpdateContract when live mode is about
 * to turn on and leaves when it is about to turn off. As a result, the check runs only around live
 * mode.
 */
using UnityEngine;
using UpdateDispatching;

namespace Lorbetor
{
    public class FreezeOnRobotCollision : MonoBehaviour, IFixedUpdateHandler
    {
        [SerializeField]
        private RobotContactDetector m_Detector;

        private Rigidbody m_RB;

        private BeauCast.Messenger m_Messenger;

        [System.NonSerialized] private UpdateContract m_UpdateContract;

        private void Start()
        {
            m_RB = transform.GetComponent<Rigidbody>();

            // Listens to LiveModeWillChange rather than LiveModeChanged.
            m_Messenger = BeauCast.Messenger.Require(this)
                .Register(Playspace.Message.LiveModeWillChange, new BeauCast.MsgTypedHandler<bool>(LiveMode));
        }

        private void LiveMode(bool inLive)
        {
            if (inLive)
            {
                m_UpdateContract.TryRegisterFixedUpdate(this);
            }
            else
            {
                m_UpdateContract.TryDeregisterFixedUpdate(this);
            }
        }

        public void OnFixedUpdate()
        {
            // Without a detector, the body's kinematic state is left as it is.
            if (m_Detector)
            {
                if (m_Detector.InContact())
                {
                    m_RB.isKinematic = true;
                }
                else
                {
                    m_RB.isKinematic = false;
                }
            }
        }
    }
}
