/*
 * Applies stored poses to a human's two rigs, an upper and a lower set of rigidbodies and targets,
 * each with its own pose library. Callers pick a rig by layer number, and that rig's library
 * supplies either a pose by ID or its default pose. The private ApplyPose copies each stored local
 * transform onto the matching body and can also jump an Animator to the pose's state. Physics
 * preprocessing steps are passed on to listeners through an event.
 */
using BeauRoutine;
using PhysicsPreprocessing;
using UnityEngine;

namespace Lorbetor.Humans
{
    public class HumanPoseController : MonoBehaviour, IPhysicsPreprocessable
    {
        #region Types

        public event System.Action<float, int> onPreprocessesPhysics;

        /// <summary>
        /// rigidbodies and targets are matched by index to a pose's rigibodyPoses and targetPoses;
        /// layer is the Animator layer played when an animator is given.
        /// </summary>
        [System.Serializable]
        public struct Rig
        {
            public int layer;
            public Rigidbody[] rigidbodies;
            public Transform[] targets;
            public HumanPoseLibrary library;
        }

        #endregion // Types

        #region Serialized

        [SerializeField] private Rig m_UpperRig = default(Rig);
        [SerializeField] private Rig m_LowerRig = default(Rig);

        #endregion // Serialized

        #region Properties

        public Rig upperRig => m_UpperRig;
        public Rig lowerRig => m_LowerRig;

        public const int UpperRigLayer = 0;
        public const int LowerRigLayer = 1;
        #endregion // Properties

        #region Controls

        public bool ApplyDefaultPose(int inLayer)
        {
            Rig rig = GetRig(inLayer);
            // Returns false when the rig has no library, the library has no default pose, or the
            // pose doesn't fit the rig.
            HumanPose defaultPose = rig.library?.defaultPose;
            if (defaultPose != null && ApplyPose(rig, defaultPose))
                return true;
            return false;
        }

        public bool ApplyPose(int inID, int inLayer)
        {
            Rig rig = GetRig(inLayer);
            HumanPose pose = rig.library?.Find(inID);
            if (pose != null && ApplyPose(rig, pose))
                return true;
            return false;
        }

        public bool ApplyPose(int inID, int inLayer, Animator inAnimator)
        {
            Rig rig = GetRig(inLayer);
            HumanPose pose = rig.library?.Find(inID);
            if (pose != null && ApplyPose(rig, pose, inAnimator))
                return true;
            return false;
        }

        /// <summary>
        /// Any layer other than LowerRigLayer, including unknown values, selects the upper rig.
        /// </summary>
        private ref Rig GetRig(int inLayer)
        {
            switch (inLayer)
            {
                case LowerRigLayer: return ref m_LowerRig;
                
                default:
                case UpperRigLayer: return ref m_UpperRig;
            }
            
        }

        private bool ApplyPose(Rig inRig, HumanPose inPose, Animator inAnimator = null)
        {
            // A pose is applied only if it is cooked and its arrays have exactly the rig's
            // lengths; otherwise nothing moves and false is returned.
            if (inPose.isCooked && inRig.rigidbodies.Length == inPose.rigibodyPoses.Length && inRig.targets.Length == inPose.targetPoses.Length)
            {
                for (int i = 0; i < inRig.rigidbodies.Length; ++i)
                {
                    // Empty slots are skipped but still use up their index, so later entries stay
                    // aligned with the pose arrays.
                    if (inRig.rigidbodies[i])
                    {
                        inPose.rigibodyPoses[i].Apply(inRig.rigidbodies[i].transform);
                    }
                }

                for (int i = 0; i < inRig.targets.Length; ++i)
                {
                    if (inRig.targets[i])
                    {
                        inPose.targetPoses[i].Apply(inRig.targets[i].transform);
                    }
                }

                if (inAnimator != null)
                {
                    inAnimator.Play(inPose.animatorState, inRig.layer, 0);
                    // Updating by the smallest positive time evaluates the newly played state at
                    // normalized time 0 right away, instead of waiting for the next frame.
                    inAnimator.Update(float.Epsilon);
                }

                return true;
            }
            return false;
        }

        #endregion // Controls

        #region IPhysicsPreprocessable

        void IPhysicsPreprocessable.RegisterRigidbodies(RegisterPreprocessableRigidbodyDelegate inRegisterDelegate, int inLayer)
        {
        }

        bool IPhysicsPreprocessable.ShouldSimulate(int inLayer)
        {
                return false;
        }

        void IPhysicsPreprocessable.OnSimulate(float dt, int inLayer)
        {
            // Forwards each preprocessing step, with its time step and layer, to every subscriber
            // of onPreprocessesPhysics.
            onPreprocessesPhysics?.Invoke(dt, inLayer);
        }

        #endregion // IPhysicsPreprocessable
    }
}
