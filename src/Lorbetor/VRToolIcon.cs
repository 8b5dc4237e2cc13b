/*
 * Holds the editor-set look of one tool button as an asset made from the Create menu. Each
 * serialized field is read through a read-only property, so other code can read the values but has
 * no setter. The toggled sprite, label and colours are kept apart from the normal set.
 */
using I2.Loc;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// Look of a VR tool button: icon, label and colours, with a second set for when the button is toggled.
    /// </summary>
    [CreateAssetMenu(menuName = "Lorbetor/VR/Tool Icon", fileName = "VRToolIcon")]
    public class VRToolIcon : ScriptableObject
    {
        [SerializeField] private Sprite m_Sprite = null;
        /// <summary>
        /// Stored as a localized term; the label property converts it to a string, which I2
        /// Localization turns into text for the current language.
        /// </summary>
        [SerializeField] private LocalizedString m_Label;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private Color m_HighlightColor = Color.yellow;

        [Header("Toggle")]
        [SerializeField] private bool m_IsToggle = false;
        [SerializeField] private Sprite m_ToggledSprite = null;
        [SerializeField] private LocalizedString m_ToggledLabel;
        [SerializeField] private Color m_ToggledColor = Color.white;
        [SerializeField] private Color m_ToggledHighlightColor = Color.yellow;

        public Sprite sprite { get { return m_Sprite; } }
        public string label { get { return m_Label; } }
        public Color color { get { return m_Color; } }
        public Color highlightColor { get { return m_HighlightColor; } }

        /// <summary>
        /// This getter only reports the flag; the toggled getters return their values whether it is
        /// set or not.
        /// </summary>
        public bool isToggle { get { return m_IsToggle; } }
        public Sprite toggledSprite { get { return m_ToggledSprite; } }
        public string toggledLabel { get { return m_ToggledLabel; } }
        public Color toggledColor { get { return m_ToggledColor; } }
        public Color toggledHighlightColor { get { return m_ToggledHighlightColor; } }
    }
}
