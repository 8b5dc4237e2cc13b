/*
 * Attaches this object to the first unfrozen robot's biggest rigidbody during live mode and
 * restores it afterwards. Start records the starting pose. Update reparents onto m_robot every
 * frame while one is set. Leaving live mode clears it, detaches, reactivates the object and
 * restores the recorded position and rotation.
 */
using UnityEngine;

namespace Lorbetor
{
    public class FollowRobot : MonoBehaviour
    {

        private Rigidbody m_robot;
        BeauCast.Messenger m_Messenger;
        Vector3 m_startPos;
        Quaternion m_startRot;

        private void Awake()
        {
            // Registering in Awake means the handler is in place before Start records the pose.
            m_Messenger = BeauCast.Messenger.Require(this);
            m_Messenger.Register(Playspace.Message.LiveModeChanged, new BeauCast.MsgTypedHandler<bool>(OnLiveModeChanged));
        }

        void Start()
        {
            m_startPos = transform.position;
            m_startRot = transform.rotation;

        }

        private void OnLiveModeChanged(bool inMode)
        {
            if (inMode)
            {
               if (BeauUtil.Singleton<RobotManager>.I.unfrozenRobots.Count > 0 && BeauUtil.Singleton<RobotManager>.I.unfrozenRobots[0].FindBiggestRigidbody())
                {
                    m_robot = BeauUtil.Singleton<RobotManager>.I.unfrozenRobots[0].FindBiggestRigidbody();
                }
            }
            else
            {
                m_robot = null;
                transform.SetParent(null);
                // Reactivated in case the object was disabled while attached to the robot.
                gameObject.SetActive(true);
                transform.position = m_startPos;
                transform.rotation = m_startRot;
            }

        }

        private void Update()
        {
            if (m_robot)
            {
                transform.SetParent(m_robot.transform);
            }

        }
    }

}
