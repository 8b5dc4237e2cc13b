/*
 * Removes a build part each time the left mouse button is pressed over it. Start tints highlights
 * with the invalid colour and starts a per-frame routine on the hand. End turns the tint off and
 * stops the routine.
 */
using System.Collections;
using UnityEngine;
using BeauUtil;
using BeauRoutine;
using Lorbetor.Rendering;
using Beaudio;

namespace Lorbetor
{
    /// <summary>
    /// Provides functionality for erasing build parts.
    /// </summary>
    public class EraseTool : DesktopTool
    {
        private Routine m_Routine;

        #region DeskopTool

        public override ToolType toolType { get { return ToolType.Erase; } }

        public override bool canEnd { get { return true; } }

        public override void Start(DesktopHand inHand)
        {
            base.Start(inHand);

            m_RobotMgr = Singleton<RobotManager>.I;
            // Falls back to red when no highlight settings are loaded; alpha is forced to 1 so the
            // tint is fully opaque.
            Color invalidColor = CameraHighlight.currentSettings != null ? CameraHighlight.currentSettings.invalidColor : Color.red;
            invalidColor.a = 1;
            RenderHighlightObjectsPass.overrideColor = invalidColor;
            RenderHighlightObjectsPass.useOverrideColor = true;

            m_RobotMgr.partSelection.Clear();

            m_Routine.Replace(inHand, EraseRoutine());
        }

        public override void End()
        {
            RenderHighlightObjectsPass.useOverrideColor = false;
            m_Routine.Stop();
            base.End();
        }

        #endregion // DeskopTool

        private IEnumerator EraseRoutine()
        {
            while (true)
            {
                // Yields first, so no click is checked on the frame the tool starts.
                yield return null;

                // Clicks only count while the hand's hover state is Normal; each delete is wrapped
                // in a build edit and followed by a sound event.
                if (m_Hand.hoverState == DesktopHand.HoverState.Normal)
                {
                    if (Input.GetMouseButtonDown(0))
                    {
                        Part part = m_Hand.hoveringInteractable ? m_Hand.hoveringInteractable.GetComponent<Part>() : null;
                        if (!ReferenceEquals(part, null))
                        {
                            m_RobotMgr.TryPrepareBuildEdit();
                            part.robot.Trash(part);
                            AudioEngine.PostEvent(-181952935, null);
                            m_RobotMgr.TryCommitBuildEdit();
                        }
                    }
                }
            }
        }
    }
}
