/*
 * Turns the hand into an eraser. While the tool runs, the hand's standard interactions are
 * switched off through a counted handle. Releasing the trigger trashes the hovered part inside one
 * build edit, and the laser and player-transform handlers run alongside for the tool's lifetime.
 */
using Beaudio;
using BeauUtil;

namespace Lorbetor
{
    /// <summary>
    /// Erase mode tool: the trigger trashes the part the hand hovers instead of grabbing it.
    /// </summary>
    public sealed class VREraseTool : VRTool
    {
        private LaserActionHandler m_LaserHandler = new LaserActionHandler();
        private PlayerTransformActionHandler m_TransformHandler = new PlayerTransformActionHandler();
        private uint m_InteractionHandle;
        private bool m_InteractionsDisabled;

        public override VRToolType toolType { get { return VRToolType.EraseTool; } }

        public override VRToolUIConfig GetUIConfig(VRToolResources inResources)
        {
            return inResources.eraseToolUI;
        }

        public override void Start(VRHandBase inHand)
        {
            base.Start(inHand);

            m_LaserHandler.Start(m_UI);
            m_TransformHandler.Start(m_UI);

            // The handle records this increment so End removes exactly it, and the flag stops a
            // second End from removing it again.
            m_Hand.standardInteractionsDisabled.Increment(out m_InteractionHandle);
            m_InteractionsDisabled = true;

            m_UI.triggerButton.SetVisible(true);
            m_UI.triggerButton.onUp += OnTriggerUp;
        }

        public override void End()
        {
            m_UI.triggerButton.onUp -= OnTriggerUp;

            if (m_InteractionsDisabled)
            {
                m_Hand.standardInteractionsDisabled.Decrement(m_InteractionHandle);
                m_InteractionsDisabled = false;
            }

            m_LaserHandler.End();
            m_TransformHandler.End();

            base.End();
        }

        private void OnTriggerUp()
        {
            Part part = m_Hand.hoveringInteractable ? m_Hand.hoveringInteractable.GetComponentInParent<Part>() : null;
            // Only parts of an editable robot can be trashed.
            if (part == null || part.robot == null || !part.robot.isEditable)
                return;

            RobotManager manager = Singleton<RobotManager>.I;
            // Prepare and commit wrap the trash so it counts as one edit.
            manager.TryPrepareBuildEdit();
            part.robot.Trash(part);
            AudioEngine.PostEvent(-181952935, null);
            manager.TryCommitBuildEdit();
        }
    }
}
