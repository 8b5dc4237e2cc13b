/*
 * Shows one signal as a toggle row with a name, an optional icon and a highlight. It holds a
 * three-state MultiBool instead of the toggle's plain bool. User clicks arrive through the Unity
 * Toggle, are mapped to True or False, and are raised through onValueChanged. Code that refreshes
 * the row from outside uses SetIsOnWithoutNotify so that no event fires. The toggle visual is
 * re-synced from the stored value on Start and on every real change.
 */
using System;
using BeauUtil;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Lorbetor
{
    public class SignalItem : MonoBehaviour
    {
        [Serializable] public sealed class ValueChangedEvent : UnityEvent<MultiBool> { }

        [SerializeField] private Toggle m_Toggle = null;
        [SerializeField] private TextMeshProUGUI m_NameText = null;
        [SerializeField] private Image m_SelectedBackground = null;
        [SerializeField] private Image m_Icon = null;
        [SerializeField] private ValueChangedEvent m_OnValueChanged = new ValueChangedEvent();

        /// <summary>
        /// This field holds the state, and m_Toggle only mirrors it, so read isOn rather than the
        /// toggle.
        /// </summary>
        private MultiBool m_IsOn = MultiBool.False;

        // Properties
        public TextMeshProUGUI nameText { get { return m_NameText; } }
        public Image selectedBackground { get { return m_SelectedBackground; } }
        public ValueChangedEvent onValueChanged { get { return m_OnValueChanged; } }
        public int signal { get; set; }

        public Sprite icon
        {
            get { return m_Icon.sprite; }
            set
            {
                m_Icon.sprite = value;
                // A null sprite hides the icon object instead of leaving an empty image visible.
                m_Icon.gameObject.SetActive(value != null);
            }
        }

        public MultiBool isOn
        {
            get { return m_IsOn; }
            // Assigning through the property notifies listeners, but SetValue ignores a value
            // equal to the current one, so repeated assignments raise no event.
            set { SetValue(value, true); }
        }

        // Lifecycle Events
        private void Awake()
        {
            m_Toggle.onValueChanged.AddListener(OnToggleValueChanged);
        }

        private void Start()
        {
            UpdateToggle();
        }

        // Methods

        private void SetValue(MultiBool inValue, bool inNotify)
        {
            if (m_IsOn != inValue)
            {
                m_IsOn = inValue;
                UpdateToggle();

                if (inNotify)
                {
                    m_OnValueChanged.Invoke(inValue);
                }
            }
        }

        private void UpdateToggle()
        {
            Color c = m_SelectedBackground.color;
            c.a = m_IsOn == MultiBool.Mixed ? 1f : 1f;
            m_SelectedBackground.color = c;

            // The toggle shows as checked whenever m_IsOn converts to a nonzero number. Setting it
            // without notification keeps this from re-entering OnToggleValueChanged.
            m_Toggle.SetIsOnWithoutNotify((uint) m_IsOn != 0);
        }

        private void OnToggleValueChanged(bool inValue)
        {
            // A click on a Mixed row would uncheck the toggle, so the toggle is put back on and
            // the click is treated as True. For example, Mixed plus a click gives True and a
            // notification, never False.
            if (m_IsOn == MultiBool.Mixed && !inValue)
            {
                m_Toggle.SetIsOnWithoutNotify(true);
                inValue = true;
            }

            SetValue(inValue ? MultiBool.True : MultiBool.False, true);
        }

        public void SetIsOnWithoutNotify(MultiBool inValue)
        {
            SetValue(inValue, false);
        }
    }
}
