/*
 * Copies followTarget's position onto this object every physics step, except on axes flagged in
 * lockAxis, which keep their current value. Entering live mode with no target picks the heaviest
 * rigidbody of the first unfrozen robot. Leaving live mode clears the target, including one
 * assigned in the Inspector.
 */
using UnityEngine;

namespace Lorbetor
{
    public class FollowObject : MonoBehaviour
    {
        [SerializeField, EnumFlagsAttribute]
        public LockAxis lockAxis;
        private BeauCast.Messenger m_Messenger;

        /// <summary>
        /// Each axis is a single bit so several can combine in one field, for example X | Z = 5.
        /// </summary>
        public enum LockAxis
        {
            X = 1 << 0,
            Y = 1 << 1,
            Z = 1 << 2
        }

        public Transform followTarget;


        /// <summary>
        /// Marker attribute applied to lockAxis.
        /// </summary>
        public class EnumFlagsAttribute : PropertyAttribute
        {
            public EnumFlagsAttribute() { }
        }


        void Start()
        {
            
            m_Messenger = BeauCast.Messenger.Require(this);
            m_Messenger.Register(Playspace.Message.LiveModeChanged, new BeauCast.MsgTypedHandler<bool>(OnLiveModeChanged));

        }

        private void OnLiveModeChanged(bool inLive)
        {
            // Only an empty target is filled, so a target that is already assigned stays.
            if (inLive && followTarget == null)
            {
                if (BeauUtil.Singleton<RobotManager>.I.unfrozenRobots.Count > 0)
                {
                    followTarget = BeauUtil.Singleton<RobotManager>.I.unfrozenRobots[0].FindHeaviestRigibody().transform;
                }
            }
            else if (!inLive)
            {
                followTarget = null;
            }
        }

        void FixedUpdate()
        {
            if (followTarget != null)
            {

                float resultX = followTarget.position.x;
                float resultY = followTarget.position.y;
                float resultZ = followTarget.position.z;


                // A set bit keeps this object's own coordinate. With only Y set, the object tracks
                // x and z but holds its height.
                if ((lockAxis & LockAxis.X) != 0)
                {
                    resultX = this.transform.position.x;
                }

                if ((lockAxis & LockAxis.Y) != 0)
                {
                    resultY = this.transform.position.y;
                }

                if ((lockAxis & LockAxis.Z) != 0)
                {
                    resultZ = this.transform.position.z;
                }

                this.transform.position = new Vector3(resultX, resultY, resultZ);
            }
        }
    }
}
