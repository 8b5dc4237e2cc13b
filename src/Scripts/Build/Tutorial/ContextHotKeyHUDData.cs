/*
 * Asset describing one build-HUD command tip: the hot keys it shows, the localization term of its
 * tip, and two context lists deciding when it appears, all exposed as read-only sequences. The
 * enum lists the selection and tool states those lists can name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// A command tip of the build HUD: the hot keys it shows, its tip, and the contexts (selection, tool)
    /// in which it shows.
    /// </summary>
    [CreateAssetMenu(menuName = "Lorbetor/UI/Context Hot Key HUD Data", fileName = "ContextHotKeyHUDData")]
    public class ContextHotKeyHUDData : ScriptableObject
    {
        /// <summary>
        /// Arrays start empty, so the getters never return null for a new asset.
        /// </summary>
        [SerializeField] private HotKeyCode[] m_HotKeyCodes = new HotKeyCode[0];
        [SerializeField, Tooltip("Shows when any of these contexts holds")] private HotKeyHUDContext[] m_ValidHotKeyContexts = new HotKeyHUDContext[0];
        [SerializeField, Tooltip("Hidden when any of these contexts holds")] private HotKeyHUDContext[] m_InvalidHotKeyContexts = new HotKeyHUDContext[0];
        [SerializeField, Tooltip("Localization term of the tip")] private StringOption m_LocalizedTip = new StringOption();

        /// <summary>
        /// Returned as IEnumerable, so callers can't index or resize the arrays without casting.
        /// </summary>
        public IEnumerable<HotKeyCode> HotKeyCodes { get { return m_HotKeyCodes; } }
        public IEnumerable<HotKeyHUDContext> ValidHotKeyContexts { get { return m_ValidHotKeyContexts; } }
        public IEnumerable<HotKeyHUDContext> InvalidHotKeyContexts { get { return m_InvalidHotKeyContexts; } }
        public StringOption LocalizedTip { get { return m_LocalizedTip; } }
    }

    /// <summary>
    /// When a command tip of the build HUD applies.
    /// </summary>
    public enum HotKeyHUDContext
    {
        /// <summary>
        /// Values are implicit by position and Unity stores enums by number, so inserting a member
        /// mid-list changes the meaning of saved assets.
        /// </summary>
        Always,
        EmptySelection,
        PartSelected,
        JointSelected,
        GroupableSelection,
        UngroupableSelection,
        HoldingAPlacedPart,
        PlacingRobot,
        PlaceToolPartAligned,
        PaintToolActive,
        EraseToolActive,
        ChangeableJointSelected
    }
}
