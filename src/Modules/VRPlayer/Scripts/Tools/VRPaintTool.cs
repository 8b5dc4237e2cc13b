/*
 * Paints with the trigger. Start takes the paint manager, starts the laser and transform handlers,
 * turns off the hand's standard interactions and tells the hand which paint mode is active. When a
 * colour sampler exists, Start also opens a sampling session that follows the hand's hover sphere.
 * OnTriggerUp applies the manager's active mode to the hovered part inside one build edit, and End
 * undoes Start's steps.
 */
using BeauUtil;
using Lorbetor.ColorSampling.Types;

namespace Lorbetor
{
    /// <summary>
    /// Paint mode tool: the trigger paints the hovered part with the paint manager's active mode
    /// (theme roller, fill, detail brush on the colour slot under the brush, or texture).
    /// </summary>
    public sealed class VRPaintTool : VRTool
    {
        private LaserActionHandler m_LaserHandler = new LaserActionHandler();
        private PlayerTransformActionHandler m_TransformHandler = new PlayerTransformActionHandler();
        /// <summary>
        /// Fetched once per Start, but the mode is read again on each trigger press, so a change of
        /// mode applies at once.
        /// </summary>
        private PaintThemeManager m_PaintManager;
        private uint m_InteractionHandle;
        private bool m_InteractionsDisabled;
        /// <summary>
        /// Valid only while m_Sampling is true.
        /// </summary>
        private SessionHandle m_SamplingHandle;
        private bool m_Sampling;

        public override VRToolType toolType { get { return VRToolType.PaintTool; } }

        public override VRToolUIConfig GetUIConfig(VRToolResources inResources)
        {
            return inResources.paintUI;
        }

        public override void Start(VRHandBase inHand)
        {
            base.Start(inHand);

            m_PaintManager = Singleton<RobotManager>.I.paintThemeManager;
            m_LaserHandler.Start(m_UI);
            m_TransformHandler.Start(m_UI);

            m_Hand.standardInteractionsDisabled.Increment(out m_InteractionHandle);
            m_InteractionsDisabled = true;

            m_Hand.PaintModeActivated(m_PaintManager.activePaintToolMode, m_PaintManager);

            // With no sampler the tool still runs, but the detail brush can't find a slot.
            if (ColorSamplerJobManager.I.TryGetValue(out var sampler))
            {
                m_SamplingHandle = sampler.CreateTransformSession(m_Hand.hoverSphereTransform, m_Hand.hoverLayerMask);
                m_Sampling = true;
            }

            m_UI.triggerButton.SetVisible(true);
            m_UI.triggerButton.onUp += OnTriggerUp;
        }

        public override void End()
        {
            m_UI.triggerButton.onUp -= OnTriggerUp;

            // The session is ended only if one was opened, and the flag is cleared either way.
            if (m_Sampling && ColorSamplerJobManager.I.TryGetValue(out var sampler))
                sampler.EndSession(m_SamplingHandle);
            m_Sampling = false;

            m_Hand.PaintToolModeDeactivated();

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
            // Besides an editable robot, the part needs a material.
            if (part == null || part.robot == null || !part.robot.isEditable || part.material == null)
                return;

            RobotManager manager = Singleton<RobotManager>.I;
            manager.TryPrepareBuildEdit();

            switch (m_PaintManager.activePaintToolMode)
            {
                case PaintTool.PaintMode.ThemeRoller:
                    PaintThemeManager.AssignTheme(part, m_PaintManager.ActivePaintToolRollerTheme, true, true);
                    break;

                case PaintTool.PaintMode.VertexFill:
                    m_PaintManager.AssignOverrideFillColor(part, true);
                    break;

                case PaintTool.PaintMode.VertexBrush:
                    // Paints only when the session names a colour slot under the brush; otherwise
                    // the edit opens and commits with no change.
                    if (m_Sampling && ColorSamplerJobManager.I.TryGetValue(out var sampler)
                        && sampler.TryGetSlotNameForSession(m_SamplingHandle, out string slot))
                    {
                        m_PaintManager.AssignOverrideColorBySlot(part, slot, true);
                    }
                    break;

                case PaintTool.PaintMode.TextureBrush:
                    m_PaintManager.AssignMaterialOverride(part, m_PaintManager.ActiveTextureBrushPatternId, true);
                    break;
            }

            // The commit runs for every mode, whether anything was painted or not.
            manager.TryCommitBuildEdit();
        }
    }
}
