/*
 * Two-state button that restyles a Unity UI Button whenever its isOn value changes. The setter
 * swaps which graphic the Button tints, its color block, the label color and the label's depth,
 * and it shows or hides the off graphic. Awake forces this styling once from the serialized value.
 */
using UnityEngine;
using UnityEngine.UI;
using Coffee.UIExtensions;

namespace Lorbetor
{
    [RequireComponent(typeof(Button))]
    public class ToggleButton : MonoBehaviour
    {
        /// <summary>
        /// Cached by OnValidate in the editor; RequireComponent guarantees that a Button exists.
        /// </summary>
        [SerializeField, HideInInspector]
        private Button m_Button = null;
        [SerializeField]
        private Text m_Text = null;
        [SerializeField]
        private Graphic m_OnGraphic = null;
        [SerializeField]
        private Graphic m_OffGraphic = null;

        [Header("On Colors")]
        [SerializeField]
        private ColorBlock m_OnColors = default;
        [SerializeField]
        private Color m_OnTextColor = Color.white;

        [Header("Off Colors")]
        [SerializeField]
        private ColorBlock m_OffColors = default;

        [SerializeField]
        private Color m_OffShadowColor = Color.black;
        [SerializeField]
        private Color m_OffTextColor = default;

        [SerializeField]
        private bool m_IsOn = false;

        public Button button
        {
            get
            {
                return m_Button;
            }
        }

        public bool isOn
        {
            get
            {
                return m_IsOn;
            }
            set
            {
                // Setting the current value again does nothing, so the visuals only refresh on a
                // real change.
                if (value != m_IsOn)
                {
                    m_IsOn = value;
                    Vector3 textPosition = m_Text.transform.localPosition;
                    if (m_IsOn)
                    {
                        m_OnGraphic.color = Color.white;
                        m_Button.targetGraphic = m_OnGraphic;
                        m_Button.colors = m_OnColors;
                        m_Text.color = m_OnTextColor;

                        m_OffGraphic.enabled = false;
                        textPosition.z = 0;
                    }
                    else
                    {
                        // Off: the on graphic stays visible but is tinted with the shadow color,
                        // and the label moves to the off graphic's depth so it stays with that
                        // graphic.
                        m_OnGraphic.color = m_OffShadowColor;

                        m_OffGraphic.color = Color.white;
                        m_Button.targetGraphic = m_OffGraphic;
                        m_Button.colors = m_OffColors;
                        m_Text.color = m_OffTextColor;

                        m_OffGraphic.enabled = true;
                        textPosition.z = m_OffGraphic.transform.localPosition.z;
                    }
                    m_Text.transform.localPosition = textPosition;
                }
            }
        }

        private void OnValidate()
        {
            m_Button = GetComponent<Button>();
        }

        private void Awake()
        {
            // Flips the stored value first so the setter sees a change: a serialized true becomes
            // false, then isOn = true applies the on styling.
            m_IsOn = !m_IsOn;
            isOn = !m_IsOn;
        }
    }
}
