/*
 * Holds one step's text for the tutorial or tips panel: a localized title, and a description whose
 * numbered placeholders are filled with the names of the keys the player has bound. It also holds
 * the image setup, either a sprite or key caps built from the image hot keys, and the set of
 * special panel buttons to show.
 */
using System;
using I2.Loc;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// One step's text of a tutorial or tips panel: a title, a description naming the player's keys,
    /// an image (a sprite or key caps) and the special buttons it shows.
    /// </summary>
    [CreateAssetMenu(menuName = "Lorbetor/Tutorial/Tutorial Instruction", fileName = "TutorialInstruction")]
    public class TutorialInstruction : ScriptableObject
    {
        /// <summary>
        /// Buttons of the tutorial panel that an instruction shows.
        /// </summary>
        [Flags]
        public enum SpecialButtonType
        {
            None = 0,
            /// <summary>
            /// These are bit flags, so an instruction can show several buttons at once; for
            /// example, Play | Stop is 0x03.
            /// </summary>
            Play = 0x01,
            Stop = 0x02,
            Parts = 0x04,
            Reset = 0x08
        }

        [SerializeField] private LocalizedString m_Title;
        [SerializeField, Tooltip("{0}, {1}... stand for the keys of the description hot keys")] private LocalizedString m_Description;
        [SerializeField] private HotKeyCode[] m_DescriptionHotKeys = new HotKeyCode[0];
        [SerializeField] private TutorialImage.Layout m_ImageLayout = TutorialImage.Layout.Sprite;
        [SerializeField] private Sprite m_Sprite = null;
        [SerializeField] private HotKeyCode[] m_ImageHotKeys = new HotKeyCode[0];
        [SerializeField] private SpecialButtonType m_ButtonType = SpecialButtonType.None;

        /// <summary>
        /// The LocalizedString is turned into a string when read, so it follows the current
        /// language.
        /// </summary>
        public string title { get { return m_Title; } }
        public HotKeyCode[] descriptionHotKeys { get { return m_DescriptionHotKeys; } }
        public TutorialImage.Layout imageLayout { get { return m_ImageLayout; } }
        public Sprite sprite { get { return m_Sprite; } }
        public HotKeyCode[] imageHotKeys { get { return m_ImageHotKeys; } }
        public SpecialButtonType buttonType { get { return m_ButtonType; } }

        /// <summary>
        /// The description with the names of the keys the player has bound to its hot keys.
        /// </summary>
        public string FormattedDescription()
        {
            // The placeholders are matched by position: {0} gets the name of the key bound to
            // m_DescriptionHotKeys[0], and so on. The text is built again on each call, so the
            // names follow the current bindings.
            return HotKeyManager.keyCodeNames.FormatTextWithNames(m_Description, m_DescriptionHotKeys, GameSettings.hotKeyBindings);
        }
    }
}
