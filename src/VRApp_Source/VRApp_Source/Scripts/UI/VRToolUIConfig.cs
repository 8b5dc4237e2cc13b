/*
 * An asset, created from the Lorbetor/VR menu, that maps each input of a VR controller to the icon
 * shown on it while a tool is active: button 1, grip, trigger, the four directions and the centre.
 * The icons are exposed through read-only properties, and VRToolResources holds one of these
 * assets per tool.
 */
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// Which icon each button of a hand shows while a VR tool is active (none hides the button).
    /// </summary>
    [CreateAssetMenu(menuName = "Lorbetor/VR/Tool UI Config", fileName = "VRToolUIConfig")]
    public class VRToolUIConfig : ScriptableObject
    {
        /// <summary>
        /// Each field starts null, so the asset must assign an icon to every button that should
        /// show one.
        /// </summary>
        [SerializeField] private VRToolIcon m_Button1Icon = null;
        [SerializeField] private VRToolIcon m_GripIcon = null;
        [SerializeField] private VRToolIcon m_TriggerIcon = null;
        [SerializeField] private VRToolIcon m_LeftIcon = null;
        [SerializeField] private VRToolIcon m_RightIcon = null;
        [SerializeField] private VRToolIcon m_UpIcon = null;
        [SerializeField] private VRToolIcon m_DownIcon = null;
        [SerializeField] private VRToolIcon m_CenterIcon = null;

        public VRToolIcon button1Icon { get { return m_Button1Icon; } }
        public VRToolIcon gripIcon { get { return m_GripIcon; } }
        public VRToolIcon triggerIcon { get { return m_TriggerIcon; } }
        public VRToolIcon leftIcon { get { return m_LeftIcon; } }
        public VRToolIcon rightIcon { get { return m_RightIcon; } }
        public VRToolIcon upIcon { get { return m_UpIcon; } }
        public VRToolIcon downIcon { get { return m_DownIcon; } }
        public VRToolIcon centerIcon { get { return m_CenterIcon; } }
    }
}
