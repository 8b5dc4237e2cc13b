/*
 * Tracks which robots stand on the platform by grouping entering non-trigger colliders per robot.
 * The earliest robot still present counts as the current one. onRobotChanged fires whenever the
 * current robot changes, and SetText shows or hides the platform label.
 */
using UnityEngine;
using System.Collections.Generic;
using BeauRoutine;

namespace Lorbetor {
    public class StartPlatform : MonoBehaviour
    { 
        public class RobotColliders
        {
            public Robot robot;
            public List<Collider> colliders = new List<Collider>();
        }

        public delegate void RobotChangedDelegate(StartPlatform inPlatform);

        public event RobotChangedDelegate onRobotChanged;

        [SerializeField] private TextMesh m_Text;
        [SerializeField] private GameObject m_LoadingIcon;

        /// <summary>
        /// Returns current robot standing on the platform.
        /// </summary>
        public Robot robot
        {
            // Entries are kept in arrival order, so the current robot is the first to arrive among
            // those still on the platform.
            get { return m_Colliders.Count == 0 ? null : m_Colliders[0].robot; }
        }

        /// <summary>
        /// Returns select robot sprite.
        /// </summary>
        public GameObject sprite;

        /// <summary>
        /// Gets loading icon
        /// </summary>
        public GameObject loadingIcon {
            get { return m_LoadingIcon; }
        }

        /// <summary>
        /// Finds the colliders for a given robot.
        /// </summary>
        public RobotColliders FindColliders(Robot inRobot)
        {
            for (int i = 0, len = m_Colliders.Count; i < len; ++i)
            {
                if (m_Colliders[i].robot == inRobot)
                {
                    return m_Colliders[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Finds robot colliders index given a specific collider object.
        /// </summary>
        public int IndexOfColliders(Collider inCollider)
        {
            for(int i = 0, len = m_Colliders.Count; i < len; ++i)
            {
                if (m_Colliders[i].colliders.Contains(inCollider))
                {
                    return i;
                }
            }

            return -1;
        }


        private void OnDisable() {
            // Clearing here means a re-enabled platform starts empty; no event is raised.
            m_Colliders.Clear();
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.isTrigger)
                return;

            RoBit roBit = other.GetComponentInParent<RoBit>();
            // A RoBit resolves to the robot it reports; otherwise the nearest Robot among the
            // parents is used.
            Robot robot = roBit ? roBit.robot : other.GetComponentInParent<Robot>();
            if (robot)
            {
                RobotColliders platRobot = FindColliders(robot);
                if (platRobot == null)
                {
                    platRobot = new RobotColliders() { robot = robot };
                    m_Colliders.Add(platRobot);

                    // Only the first robot on an empty platform changes the current robot; later
                    // arrivals wait behind it.
                    if (m_Colliders.Count == 1 && onRobotChanged != null)
                    {
                        onRobotChanged(this);
                    }
                }

                // Every collider is recorded, so the robot counts as present until all of its
                // colliders have left.
                platRobot.colliders.Add(other);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.isTrigger)
                return;

            int platIndex = IndexOfColliders(other);
            if (platIndex != -1)
            {
                m_Colliders[platIndex].colliders.Remove(other);
                if (m_Colliders[platIndex].colliders.Count == 0)
                {
                    m_Colliders.RemoveAt(platIndex);

                    // Removing index 0 promotes the next robot, or leaves none, so the event
                    // fires; removing any later robot leaves the current one unchanged. Example: A
                    // then B enter and the event fires once; when A's last collider leaves, B
                    // becomes current and it fires again.
                    if (platIndex == 0)
                    {
                        if (onRobotChanged != null)
                        {
                            onRobotChanged(this);
                        }
                    }
                }
            }
        }

        public void SetText(string inText) {
            // Null or empty text hides the label object instead of showing it blank.
            m_Text.gameObject.SetActive(!string.IsNullOrEmpty(inText));
            m_Text.text = inText;
        }

        private List<RobotColliders> m_Colliders = new List<RobotColliders>();
    }

    /// <summary>
    /// Empty class created for match with start platform prefab to include empty mount point
    /// </summary>
    public class StartPlatformMount : MonoBehaviour
    {
    }
}
