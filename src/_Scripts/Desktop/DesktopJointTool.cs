/*
 * Edits the joint types of the selected build joints. Start hides the part selection, and End
 * restores it while hiding and clearing the joint selection. Between the two, hot keys change
 * joint types, with each change wrapped in TryPrepareBuildEdit and TryCommitBuildEdit.
 */
using System.Collections.Generic;
using UnityEngine;
using BeauUtil;
using Lorbetor.Rendering;

namespace Lorbetor
{
    /// <summary>
    /// Provides functionality for using the joint tool.
    /// </summary>
    public class DesktopJointTool : SelectTool<JointSelection, BuildJoint>
    {
        private HighlightMask m_CachedHighlightMask;
        private JointSelection m_Selection;

        #region Overrides

        /// <summary>
        /// Fetched lazily from RobotManager on first use and cached for later calls.
        /// </summary>
        protected override JointSelection selection { get { return m_Selection ?? (m_Selection = Singleton<RobotManager>.I.jointSelection); } }
        public override DesktopTool.ToolType toolType { get { return DesktopTool.ToolType.Joint; } }
        public override bool canEnd { get { return true; } }
        protected override HighlightMask highlightMask { get { return HighlightMask.DirectOutline; } }

        #endregion // Overrides

        #region DesktopTool

        public override void Start(DesktopHand inHand)
        {
            base.Start(inHand);
            // The part selection is hidden only while this tool runs, so its outlines do not mix
            // with the joint selection.
            m_RobotMgr.partSelection.isVisible = false;
        }

        public override void End()
        {
            m_Routine.Stop();
            m_RobotMgr.partSelection.isVisible = true;
            selection.isVisible = false;
            selection.Clear();

            base.End();
        }

        protected override void GetHotKeyListeners(List<DesktopTool.HotKeyListener> outList)
        {
            base.GetHotKeyListeners(outList);

            outList.Add(new DesktopTool.HotKeyListener(HotKeyCode.Leave, HotKeyEvent.Down, () =>
            {
                // Joint types are cleared only when the selection is non-empty and allows it, but
                // the selection is emptied in every case.
                if (selection.count != 0 && selection.CanClearJointTypes())
                {
                    m_RobotMgr.TryPrepareBuildEdit();
                    selection.ToggleClearJointTypes();
                    m_RobotMgr.TryCommitBuildEdit();
                }
                selection.Clear();
            }, CanHandleHotKey));

            outList.Add(new DesktopTool.HotKeyListener(HotKeyCode.PenDown, HotKeyEvent.Down, () =>
            {
                m_RobotMgr.TryPrepareBuildEdit();
                // PenDown and PenUp both call ShiftJointTypes, passing true and false
                // respectively.
                selection.ShiftJointTypes(true);
                m_RobotMgr.TryCommitBuildEdit();
            }, CanHandleHotKey));

            outList.Add(new DesktopTool.HotKeyListener(HotKeyCode.PenUp, HotKeyEvent.Down, () =>
            {
                m_RobotMgr.TryPrepareBuildEdit();
                selection.ShiftJointTypes(false);
                m_RobotMgr.TryCommitBuildEdit();
            }, CanHandleHotKey));
        }

        #endregion // DesktopTool

        /// <summary>
        /// Only colliders on the build-joint layer can be picked by this tool.
        /// </summary>
        protected override int selectMask { get { return (1 << Layers.buildJoint); } }
    }
}
