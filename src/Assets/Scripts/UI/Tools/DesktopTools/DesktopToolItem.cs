/*
 * Ties a badged toolbar toggle to one desktop tool, Grab unless set in the inspector, which code
 * can read but not change; it also carries a flag, true by default, for whether that tool can be
 * picked in the current scene.
 */
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// Toolbar toggle that picks a desktop tool.
    /// </summary>
    public class DesktopToolItem : BadgedToggleItem
    {
        [SerializeField] private DesktopTool.ToolType m_ToolType = DesktopTool.ToolType.Grab;

        public DesktopTool.ToolType toolType
        {
            get { return m_ToolType; }
        }

        /// <summary>
        /// If the tool can be picked in this scene.
        /// </summary>
        public bool availableTool { get; set; } = true;
    }
}
