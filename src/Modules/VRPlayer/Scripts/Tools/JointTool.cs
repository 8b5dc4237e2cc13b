/*
 * Edits the type of one joint. Left and right step the joint type backward and forward, and grip
 * toggles clearing it. If the joint is part of the current joint selection, each action goes
 * through the selection so it applies to the whole group. Every edit sits between
 * TryPrepareBuildEdit and TryCommitBuildEdit, then the labels are refreshed and a sound is posted
 * on the joint. Button visibility is recomputed whenever the joint selection's visibility or
 * contents change.
 */
using BeauCast;
using Beaudio;
using UnityEngine;

namespace Lorbetor
{
    public sealed class JointTool : VRTool
    {
        private BuildJoint m_Joint;

        public override VRToolType toolType { get { return VRToolType.JointTool; } }

        private LaserActionHandler m_LaserHandler = new LaserActionHandler();
        private FreezeActionHandler m_FreezeHandler = new FreezeActionHandler();
        private SelectActionHandler<JointSelection, BuildJoint> m_SelectHandler = new SelectActionHandler<JointSelection, BuildJoint>();

        public override VRToolUIConfig GetUIConfig(VRToolResources inResources) {
            return inResources.jointUI;
        }

        public JointTool(BuildJoint inJoint)
        {
            m_Joint = inJoint;
        }

        public override void Start(VRHandBase inHand) {
            base.Start(inHand);
            
            // The laser handler gets the closest hovered part that has properties, found by the
            // same search PartTool uses.
            m_LaserHandler.Start(m_UI, PartTool.FindHoveredConfigurablePart(inHand));

            m_SelectHandler.Start(m_UI, RobotManager.I.jointSelection, m_Joint);
            Messenger.Root.Register<SelectionBase<BuildJoint>>(SelectionBase<BuildJoint>.Message.VisibleChanged, OnSelectionChanged);
            Messenger.Root.Register<SelectionBase<BuildJoint>>(SelectionBase<BuildJoint>.Message.SelectionChanged, OnSelectionChanged);
            
            m_UI.leftButton.onUp += OnLeftButtonUp;
            m_UI.rightButton.onUp += OnRightButtonUp;
            m_UI.gripButton.onUp += OnGripUp;

            UpdateVisibleButtons();
        }

        public override void End() {
            m_LaserHandler.End();
            m_SelectHandler.End();
            
            m_UI.gripButton.onUp -= OnGripUp;
            m_UI.leftButton.onUp -= OnLeftButtonUp;
            m_UI.rightButton.onUp -= OnRightButtonUp;
            Messenger.Root.Deregister<SelectionBase<BuildJoint>>(SelectionBase<BuildJoint>.Message.VisibleChanged, OnSelectionChanged);
            Messenger.Root.Deregister<SelectionBase<BuildJoint>>(SelectionBase<BuildJoint>.Message.SelectionChanged, OnSelectionChanged);
            base.End();
        }

        private void OnSelectionChanged(SelectionBase<BuildJoint> inSelection)
        {
            UpdateVisibleButtons();
        }

        private void UpdateVisibleButtons()
        {
            // When the joint selection is hidden, all three buttons are hidden and the labels are
            // left untouched.
            if (m_Joint.robot.manager.jointSelection.isVisible)
            {
                // A selected joint asks the selection whether every selected joint can change
                // type, while an unselected joint uses its own flag.
                bool groupButtonsEnabled = (m_Joint.isSelected) ? m_Joint.robot.manager.jointSelection.CanChangeJointTypes() : m_Joint.isTypeChangable;
                m_UI.leftButton.SetVisible(groupButtonsEnabled);
                m_UI.rightButton.SetVisible(groupButtonsEnabled);
                m_UI.gripButton.SetVisible(true);
                UpdateJointLabels();
            }
            else
            {
                m_UI.leftButton.SetVisible(false);
                m_UI.rightButton.SetVisible(false);
                m_UI.gripButton.SetVisible(false);
            }
        }

        private void UpdateJointLabels()
        {
            BuildJointResources res = m_Joint.resources;
            JointSelection select = RobotManager.I.jointSelection;

            JointType left;
            // For a selected joint, the label shows the type the selection would shift to. It
            // falls back to the joint's own previous type when the joint is unselected or
            // GetShiftedJointType returns false. The right label below follows the same rule going
            // forward.
            if (!m_Joint.isSelected || !select.GetShiftedJointType(false, out left))
                left = m_Joint.GetPrevJointType();

            m_UI.leftButton.icon.sprite = res.GetJointToolIcon(left);
            m_UI.leftButton.text.text = res.GetJointName(left);

            JointType right;
            if (!m_Joint.isSelected || !select.GetShiftedJointType(true, out right))
                right = m_Joint.GetNextJointType();

            m_UI.rightButton.icon.sprite = res.GetJointToolIcon(right);
            m_UI.rightButton.text.text = res.GetJointName(right);

            // The grip button is toggled when a selected group cannot be cleared, or when an
            // unselected joint's type is already None. When toggled it shows the icon for the
            // relationship and cleared type, and otherwise the None icon.
            m_UI.gripButton.isToggled = (m_Joint.isSelected) ? !select.CanClearJointTypes() : m_Joint.jointType == JointType.None;
            m_UI.gripButton.SetSprite(m_UI.gripButton.isToggled ? res.GetJointToolIcon(m_Joint.relationship, m_Joint.clearedType) : res.GetJointToolIcon(JointType.None));
        }

        private void OnLeftButtonUp() {
            // Preparing before the change and committing after it makes each button press a single
            // build edit.
            m_Joint.robot.manager.TryPrepareBuildEdit();
            if (m_Joint.isSelected)
                m_Joint.robot.manager.jointSelection.ShiftJointTypes(false);
            else
                m_Joint.SetPrevJointType();
            m_Joint.robot.manager.TryCommitBuildEdit();
            UpdateJointLabels();
            
            AudioEngine.PostEvent(-1151502865, AudioObject.Require(m_Joint));
        }

        private void OnRightButtonUp() {
            m_Joint.robot.manager.TryPrepareBuildEdit();
            if (m_Joint.isSelected)
                m_Joint.robot.manager.jointSelection.ShiftJointTypes(true);
            else
                m_Joint.SetNextJointType();
            m_Joint.robot.manager.TryCommitBuildEdit();
            UpdateJointLabels();
            
            AudioEngine.PostEvent(-1151502865, AudioObject.Require(m_Joint));
        }

        private void OnGripUp() {
            // With a selected joint, clearing is toggled across the selection, passing this joint
            // along.
            m_Joint.robot.manager.TryPrepareBuildEdit();
            if (m_Joint.isSelected)
                m_Joint.robot.manager.jointSelection.ToggleClearJointTypes(m_Joint);
            else
                m_Joint.ToggleClearJointType();
            m_Joint.robot.manager.TryCommitBuildEdit();
            UpdateJointLabels();
            
            AudioEngine.PostEvent(-890469980, AudioObject.Require(m_Joint));
        }
    }
}
