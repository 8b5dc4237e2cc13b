/*
 * Holds a list of poses plus a default pose as an asset. Find returns the first pose whose id
 * matches, or null when none does, so duplicate IDs resolve to the earliest entry.
 */
using System;
using UnityEngine;

namespace Lorbetor.Humans
{
    [CreateAssetMenu(menuName = "Lorbetor/Human Pose Library", fileName = "HumanPoseLibrary")]
    public class HumanPoseLibrary : ScriptableObject
    {
        #region Inspector

        [SerializeField] private HumanPose[] m_Poses = null;
        [SerializeField] private HumanPose m_DefaultPose = new HumanPose();

        public HumanPose this[int inIndex] => m_Poses[inIndex];
        public HumanPose defaultPose => m_DefaultPose;

        #endregion // Inspector

        public HumanPose Find(int inID)
        {
            return Array.Find(m_Poses, (p) => p.id == inID);
        }
    }
}
