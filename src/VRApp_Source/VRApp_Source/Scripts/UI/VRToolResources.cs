/*
 * A ScriptableObject asset, created from the Lorbetor/VR menu, that holds one button layout per VR
 * tool or UI mode and a few shared icons, and hands them out read-only. Code that activates a tool
 * reads the matching layout property. The free and lock icons have no properties of their own and
 * are reached only through GetPlayerTransformLockIcon, which picks one from a VRTransformLock
 * value.
 */
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// The VR tools' button layouts and shared icons.
    /// </summary>
    [CreateAssetMenu(menuName = "Lorbetor/VR/Tool Resources", fileName = "VRToolResources")]
    public class VRToolResources : ScriptableObject
    {
        /// <summary>
        /// There is one layout per tool or UI mode, assigned in the asset. Any layout left
        /// unassigned stays null, and its property then returns null.
        /// </summary>
        [Header("Tool Layouts")]
        [SerializeField] private VRToolUIConfig m_SelectToolUI = null;
        [SerializeField] private VRToolUIConfig m_EraseToolUI = null;
        [SerializeField] private VRToolUIConfig m_PaintUI = null;
        [SerializeField] private VRToolUIConfig m_TransformUI = null;
        [SerializeField] private VRToolUIConfig m_ResizeToolUI = null;
        [SerializeField] private VRToolUIConfig m_PartUI = null;
        [SerializeField] private VRToolUIConfig m_JointUI = null;
        [SerializeField] private VRToolUIConfig m_PlayerTransformToolUI = null;
        [SerializeField] private VRToolUIConfig m_TransmitterToolUI = null;
        [SerializeField] private VRToolUIConfig m_MenuUI = null;
        [SerializeField] private VRToolUIConfig m_IntroUI = null;
        [SerializeField] private VRToolUIConfig m_CopyPasteToolUI = null;
        [SerializeField] private VRToolUIConfig m_IncrementUI = null;
        [SerializeField] private VRToolUIConfig m_InputFieldUI = null;
        [SerializeField] private VRToolUIConfig m_ScrollbarUI = null;

        /// <summary>
        /// These icons are used on their own rather than through a layout. The first three have
        /// properties. The free and lock icons after them are private and are served only by
        /// GetPlayerTransformLockIcon.
        /// </summary>
        [Header("Icons")]
        [SerializeField] private VRToolIcon m_LaserIcon = null;
        [SerializeField] private VRToolIcon m_SummonIcon = null;
        [SerializeField] private VRToolIcon m_PropertiesIcon = null;
        [SerializeField] private VRToolIcon m_FreeTransformIcon = null;
        [SerializeField] private VRToolIcon m_TranslateLockIcon = null;
        [SerializeField] private VRToolIcon m_RotateLockIcon = null;
        [SerializeField] private VRToolIcon m_ScaleLockIcon = null;

        /// <summary>
        /// The accessors are read-only, so the asset's values can be changed in the inspector but
        /// not through these properties.
        /// </summary>
        public VRToolUIConfig selectToolUI { get { return m_SelectToolUI; } }
        public VRToolUIConfig eraseToolUI { get { return m_EraseToolUI; } }
        public VRToolUIConfig paintUI { get { return m_PaintUI; } }
        public VRToolUIConfig transformUI { get { return m_TransformUI; } }
        public VRToolUIConfig resizeToolUI { get { return m_ResizeToolUI; } }
        public VRToolUIConfig partUI { get { return m_PartUI; } }
        public VRToolUIConfig jointUI { get { return m_JointUI; } }
        public VRToolUIConfig playerTransformToolUI { get { return m_PlayerTransformToolUI; } }
        public VRToolUIConfig transmitterToolUI { get { return m_TransmitterToolUI; } }
        public VRToolUIConfig menuUI { get { return m_MenuUI; } }
        public VRToolUIConfig introUI { get { return m_IntroUI; } }
        public VRToolUIConfig copyPasteToolUI { get { return m_CopyPasteToolUI; } }
        public VRToolUIConfig incrementUI { get { return m_IncrementUI; } }
        public VRToolUIConfig inputFieldUI { get { return m_InputFieldUI; } }
        public VRToolUIConfig scrollbarUI { get { return m_ScrollbarUI; } }

        public VRToolIcon laserIcon { get { return m_LaserIcon; } }
        public VRToolIcon summonIcon { get { return m_SummonIcon; } }
        public VRToolIcon propertiesIcon { get { return m_PropertiesIcon; } }

        /// <summary>
        /// Returns the icon showing which way the player transform is locked.
        /// </summary>
        public VRToolIcon GetPlayerTransformLockIcon(VRTransformLock inLock)
        {
            // Translate, Rotate and Scale each map to their own icon. Every other value of
            // VRTransformLock gets the free transform icon, so only these three cases ever return
            // a lock icon.
            switch (inLock)
            {
                case VRTransformLock.Translate: return m_TranslateLockIcon;
                case VRTransformLock.Rotate: return m_RotateLockIcon;
                case VRTransformLock.Scale: return m_ScaleLockIcon;
                default: return m_FreeTransformIcon;
            }
        }
    }
}
