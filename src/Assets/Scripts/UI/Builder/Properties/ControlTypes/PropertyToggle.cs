/*
 * Binds a bool property to a Unity Toggle, with optional inversion so the toggle shows on when the
 * property is false. A mixed value turns the toggle off and shows a dash. The off image appears
 * only when the shown state is off and not mixed, and a sprite is assigned. User clicks are
 * un-inverted and written to the property inside BeginEdit and EndEdit.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    public class PropertyToggle : PropertyControl<bool>
    {
        [SerializeField] private Toggle m_Toggle = null;
        [SerializeField] private Image m_OnImage = null;
        [SerializeField] private Image m_OffImage = null;
        [SerializeField] private GameObject m_MixedDash = null;
        
        private bool m_DisplayInvert;
        
        public Image onImage { get { return m_OnImage; } }
        public Image offImage { get { return m_OffImage; } }
        
        public bool displayInvert
        {
            get { return m_DisplayInvert; }
            set
            {
                if (m_DisplayInvert != value)
                {
                    m_DisplayInvert = value;
                    if (properties != null)
                    {
                        OnPropertiesValueChanged(properties.Value, properties.isMixedValue);
                    }
                }
            }
        }

        protected override void Awake()
        {
            base.Awake();
            m_Toggle.onValueChanged.AddListener(OnToggleValueChanged);

            // With no properties bound yet, the off image follows the toggle's initial state.
            if (properties == null)
            {
                m_OffImage.gameObject.SetActive(m_OffImage.sprite != null && !m_Toggle.isOn);
            }
        }
        
        protected override void OnPropertiesChanged()
        {
            if (properties != null)
            {
                OnPropertiesValueChanged(properties.Value, properties.isMixedValue);
            }
        }

        protected override void OnPropertiesValueChanged(bool inValue, bool inIsMixed)
        {
            if (m_DisplayInvert)
            {
                // Inversion is applied first, so the toggle and the off image follow the displayed
                // state.
                inValue = !inValue;
            }
            
            if (m_Toggle != null)
            {
                // Setting the state without notifying keeps a redraw from writing back to the
                // property.
                m_Toggle.SetIsOnWithoutNotify(!inIsMixed && inValue);
            }

            if (m_MixedDash != null)
            {
                m_MixedDash.SetActive(inIsMixed);
            }

            m_OffImage.gameObject.SetActive(!inIsMixed && !inValue && m_OffImage.sprite != null);
        }
        
        private void OnToggleValueChanged(bool inValue)
        {
            if (m_DisplayInvert)
            {
                // The toggle reports the displayed state, so inversion is undone here. For
                // example, with displayInvert true, switching the toggle on writes false.
                inValue = !inValue;
            }
            
            if (properties != null)
            {
                BeginEdit();
                properties.Value = inValue;
                EndEdit();
            }

            if (m_MixedDash != null)
            {
                m_MixedDash.SetActive(false);
            }

            // This reads the toggle's displayed state, not the un-inverted property value.
            m_OffImage.gameObject.SetActive(!m_Toggle.isOn && m_OffImage.sprite != null);
        }
    }
}
