/*
 * Lets button 1 skip the intro while the tool runs, by asking the scene's IntroController to skip.
 */
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// Tool of the hands during a level's intro: button 1 skips it.
    /// </summary>
    public sealed class VRIntroTool : VRTool
    {
        public override VRToolType toolType { get { return VRToolType.Intro; } }

        public override VRToolUIConfig GetUIConfig(VRToolResources inResources)
        {
            return inResources.introUI;
        }

        public override void Start(VRHandBase inHand)
        {
            base.Start(inHand);
            m_UI.button1.onUp += OnSkip;
            m_UI.button1.SetVisible(true);
        }

        public override void End()
        {
            m_UI.button1.onUp -= OnSkip;
            base.End();
        }

        private void OnSkip()
        {
            // Searched for on each press; with no IntroController in the scene, the press does
            // nothing.
            IntroController intro = Object.FindObjectOfType<IntroController>();
            if (intro != null)
                intro.Skip();
        }
    }
}
