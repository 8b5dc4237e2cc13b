/*
 * While the tool runs, the left button calls the target's ShiftSelect and the right button calls
 * its ControlSelect.
 */
namespace Lorbetor
{
    /// <summary>
    /// Hover tool of a list item that can be added to a selection: left adds a range (shift), right toggles it (control).
    /// </summary>
    public sealed class ShiftSelectTool : VRTool
    {
        private readonly IShiftSelect m_Target;

        public override VRToolType toolType { get { return VRToolType.UI; } }

        public ShiftSelectTool(IShiftSelect inTarget)
        {
            m_Target = inTarget;
        }

        public override VRToolUIConfig GetUIConfig(VRToolResources inResources)
        {
            return inResources.selectToolUI;
        }

        public override void Start(VRHandBase inHand)
        {
            base.Start(inHand);
            // Hooked after base.Start and removed in End before base.End. Because m_Target is
            // readonly, -= matches exactly the delegates added here.
            m_UI.leftButton.onUp += m_Target.ShiftSelect;
            m_UI.rightButton.onUp += m_Target.ControlSelect;
        }

        public override void End()
        {
            m_UI.leftButton.onUp -= m_Target.ShiftSelect;
            m_UI.rightButton.onUp -= m_Target.ControlSelect;
            base.End();
        }
    }
}
