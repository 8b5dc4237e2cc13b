/*
 * Holds the selected build joints and applies joint-type edits to all of them at once. Type
 * shifting works only on the joints whose type can be changed. It cycles through the types that
 * all of those joints share, using the first such joint's type as the current one. Two static
 * scratch lists, shared by every instance, carry the joints and types between the helper calls.
 * Each edit ends by broadcasting SelectionChanged on the root messenger.
 */
using System.Collections.Generic;
using BeauCast;

namespace Lorbetor
{
    /// <summary>
    /// The build joints the player has selected, and the joint-type edits made on all of them at once.
    /// </summary>
    public class JointSelection : SelectionBase<BuildJoint>
    {
        /// <summary>
        /// These lists are reused to avoid allocating on each call. Their contents are valid only
        /// until the next call on any JointSelection instance.
        /// </summary>
        static private readonly List<JointType> s_TempTypes = new List<JointType>();
        static private readonly List<BuildJoint> s_TempJoints = new List<BuildJoint>();

        #region SelectionBase<BuildJoint>

        public override bool Add(Robot inRobot)
        {
            // Selecting a robot adds all of its build joints at once.
            return Add(inRobot.buildJoints, true);
        }

        public override bool Remove(Robot inRobot)
        {
            return Remove(inRobot.buildJoints, true);
        }

        #endregion // SelectionBase<BuildJoint>

        #region Joint Types

        /// <summary>
        /// If any selected joint can have its type changed.
        /// </summary>
        public bool CanChangeJointTypes()
        {
            // The quick scan below avoids building the scratch lists when no joint can change.
            if (m_Objects.Count == 0)
                return false;

            bool anyChangable = false;
            for (int i = 0; i < m_Objects.Count; ++i)
            {
                if (m_Objects[i].isTypeChangable)
                {
                    anyChangable = true;
                    break;
                }
            }

            if (!anyChangable)
                return false;

            GetChangableJoints(s_TempJoints);
            BuildJoint.GetCommonJointTypes(s_TempJoints, s_TempTypes);
            // Changing is possible only when the changeable joints share at least one type.
            return s_TempTypes.Count > 0;
        }

        /// <summary>
        /// If any selected joint has a type that can be cleared.
        /// When false, every selected joint is already cleared.
        /// </summary>
        public bool CanClearJointTypes()
        {
            for (int i = 0; i < m_Objects.Count; ++i)
            {
                BuildJoint joint = m_Objects[i];
                // A joint counts only if it has a type and both of its parts are present.
                if (joint.jointType != JointType.Nothing && joint.partA && joint.partB)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Finds the type the selected joints would take if shifted to the next (or previous) type common to all of them.
        /// </summary>
        public bool GetShiftedJointType(bool inNext, out JointType outType)
        {
            outType = JointType.Nothing;

            GetChangableJoints(s_TempJoints);
            if (s_TempJoints.Count == 0)
                return false;

            BuildJoint.GetCommonJointTypes(s_TempJoints, s_TempTypes);
            if (s_TempTypes.Count == 0)
                return false;

            // The first changeable joint stands for the whole selection, even when the others have
            // different types.
            JointType current = s_TempJoints[0].jointType;
            int index = s_TempTypes.IndexOf(current);
            if (index < 0)
            {
                // When the current type is not a common one, next picks the first common type and
                // previous picks the last.
                outType = inNext ? s_TempTypes[0] : s_TempTypes[s_TempTypes.Count - 1];
                return true;
            }

            index = inNext ? index + 1 : index - 1;
            // The index wraps around. For example, with common types [A, B, C], next from C goes
            // to index 3, which wraps to 0 and gives A; previous from A goes to -1 and gives C.
            if (index >= s_TempTypes.Count)
                index = 0;
            else if (index < 0)
                index = s_TempTypes.Count - 1;

            outType = s_TempTypes[index];
            return true;
        }

        /// <summary>
        /// Sets every changeable selected joint to the next (or previous) common type.
        /// </summary>
        public void ShiftJointTypes(bool inNext)
        {
            JointType type;
            if (!GetShiftedJointType(inNext, out type))
                return;

            GetChangableJoints(s_TempJoints);
            for (int i = 0; i < s_TempJoints.Count; ++i)
                s_TempJoints[i].SetJointType(type);

            // The message is sent as the base selection type, so it reaches listeners registered
            // for SelectionBase<BuildJoint>.
            Messenger.Root.Broadcast(Message.SelectionChanged, (SelectionBase<BuildJoint>) this);
        }

        /// <summary>
        /// Clears the types of the selected joints, or restores them when all are cleared.
        /// With a reference joint, its own state decides which.
        /// </summary>
        public void ToggleClearJointTypes(BuildJoint inReference = null)
        {
            // The choice is made once, before the loop. With a reference joint, its state decides:
            // if it has a type, the selection is cleared, and if it does not, the types are
            // restored.
            bool clear = inReference != null ? inReference.jointType != JointType.Nothing : CanClearJointTypes();

            for (int i = 0; i < m_Objects.Count; ++i)
            {
                BuildJoint joint = m_Objects[i];
                bool isCleared = joint.jointType == JointType.Nothing;
                // Only joints that are not already in the target state are toggled. For example,
                // with one joint cleared and one not, and clear set to true, only the second joint
                // changes.
                if (clear != isCleared)
                    joint.ToggleClearJointType();
            }

            Messenger.Root.Broadcast(Message.SelectionChanged, (SelectionBase<BuildJoint>) this);
        }

        /// <summary>
        /// The output list is refilled from scratch, so it holds only the changeable joints, in
        /// selection order.
        /// </summary>
        private void GetChangableJoints(List<BuildJoint> outJoints)
        {
            outJoints.Clear();
            for (int i = 0; i < m_Objects.Count; ++i)
            {
                if (m_Objects[i].isTypeChangable)
                    outJoints.Add(m_Objects[i]);
            }
        }

        #endregion // Joint Types
    }
}
