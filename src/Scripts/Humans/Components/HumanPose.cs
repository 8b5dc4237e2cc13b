/*
 * Serialized pose data: an id used for lookup, an Animator state name, and two arrays of local
 * transform poses that must match a rig's rigidbodies and targets by index and length. Only poses
 * flagged as cooked are applied.
 */
using UnityEngine;

namespace Lorbetor.Humans
{
    [System.Serializable]
    public class HumanPose
    {
        [SerializeField] private string m_Name;

        [SerializeField] private int m_ID = -1;
        [SerializeField] private string m_AnimatorState = null;

        [SerializeField] private TransformPose[] m_RigibodyPoses = null;
        [SerializeField] private TransformPose[] m_TargetPoses = null;
        [SerializeField] private bool m_Cooked = false;

        #region Properties

        public string name => m_Name;
        public int id => m_ID;
        public string animatorState => m_AnimatorState;

        public bool isCooked => m_Cooked;
        public TransformPose[] rigibodyPoses => m_RigibodyPoses;
        public TransformPose[] targetPoses => m_TargetPoses;

        #endregion // Properties
    }
}
