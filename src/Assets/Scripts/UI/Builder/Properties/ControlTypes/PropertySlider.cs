/*
 * Edits a float property through a Unity Slider and a text field. The slider works in display
 * units, meaning the property value times displayMultiplier. Both drags and typed text can be
 * snapped to displayIncrement before being divided back into property units and written. Pointer
 * down and pointer up on the slider wrap a whole drag in BeginEdit and EndEdit, while a typed edit
 * wraps its single write in its own pair. A mixed value hides the slider's fill and handle until a
 * concrete value is shown again.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Lorbetor
{
    public class PropertySlider : PropertyControl<float>
    {
        public static readonly string defaultTextFormat = "{0:0.#}";
        
        private string m_TextFormat = defaultTextFormat;
        public string textFormat
        {
            get { return m_TextFormat; }
            set
            {
                m_TextFormat = value;
                // Redraws the text only when the property holds a single value, so mixed text is
                // left in place.
                if (m_InputField != null && properties != null && !properties.isMixedValue)
                {
                    m_InputField.text = string.Format(textFormat, properties.Value);
                }
            }
        }

        [Tooltip("The EventTrigger component must be ordered before slider on the same game object as the Slider component! Unity FTW!!!! FML")]
        [SerializeField] private EventTrigger m_PointerEvents = null;
        
        [Tooltip("The EventTrigger component must be ordered before slider on the same game object as the Slider component! Unity FTW!!!! FML")]
        [SerializeField] private Slider m_Slider = null;
        public Slider slider
        {
            get { return m_Slider; }
        }

        [SerializeField] private KeyboardField m_InputField = null;
        
        private float m_DisplayMultiplier = 1;
        public float displayMultiplier
        {
            get { return m_DisplayMultiplier; }
            set
            {
                if (m_DisplayMultiplier != value)
                {
                    m_DisplayMultiplier = value;
                    if (properties != null)
                    {
                        OnPropertiesValueChanged(properties.Value, properties.isMixedValue);
                    }
                }
            }
        }
        
        /// <summary>
        /// The increment is in display units, and 0 means no snapping.
        /// </summary>
        private float m_Increment;
        public float displayIncrement
        {
            get { return m_Increment; }
            set
            {
                if (m_Increment != value)
                {
                    m_Increment = value;
                    // A zero increment is skipped, since snapping to zero has no meaning.
                    if (properties != null && value != 0)
                    {
                        // Converts the increment to property units: for example, an increment of 5
                        // with a multiplier of 100 snaps to 0.05. Only the display is refreshed;
                        // the property itself is not written.
                        var newValue = MathUtil.RoundToNearest(properties.Value, m_Increment / m_DisplayMultiplier);
                        OnPropertiesValueChanged(newValue, properties.isMixedValue);
                    }
                }
            }
        }

        protected override void Awake()
        {
            base.Awake();

            if (m_InputField != null)
            {
                m_InputField.onEdited.AddListener(OnInputFieldEdit);
            }

            if (m_PointerEvents != null)
            {
                // These entries are added at runtime so that pressing the slider begins an edit
                // and releasing it ends the edit. Every value change in between is written inside
                // that one edit.
                var triggerDown = new EventTrigger.Entry();
                triggerDown.eventID = EventTriggerType.PointerDown;
                triggerDown.callback.AddListener(_ => BeginEdit());
                m_PointerEvents.triggers.Add(triggerDown);
                var triggerUp = new EventTrigger.Entry();
                triggerUp.eventID = EventTriggerType.PointerUp;
                triggerUp.callback.AddListener(_ => EndEdit());
                m_PointerEvents.triggers.Add(triggerUp);
            }

            if (m_Slider != null)
            {
                m_Slider.onValueChanged.AddListener(OnSliderValueChanged);
            }
        }

        protected override void OnPropertiesChanged()
        {
            if (properties != null)
            {
                OnPropertiesValueChanged(properties.Value, properties.isMixedValue);
            }
        }

        protected override void OnPropertiesValueChanged(float inValue, bool inIsMixed)
        {
            if (inIsMixed)
            {
                if (m_InputField != null)
                {
                    m_InputField.text = MixedValueText;
                }
                
                if (m_Slider != null)
                {
                    // Hiding the fill and handle shows that there is no single value.
                    m_Slider.fillRect.gameObject.SetActive(false);
                    m_Slider.handleRect.gameObject.SetActive(false);
                }
            }
            else
            {
                if (m_Slider != null)
                {
                    // The fill and handle are shown again only if a mixed value hid them earlier.
                    if (!m_Slider.fillRect.gameObject.activeSelf)
                    {
                        m_Slider.fillRect.gameObject.SetActive(true);
                        m_Slider.handleRect.gameObject.SetActive(true);
                    }
                    
                    // Setting the value without notifying keeps OnSliderValueChanged from firing
                    // and writing the value back.
                    m_Slider.SetValueWithoutNotify(inValue * displayMultiplier);
                }

                if (m_InputField != null)
                {
                    // The text is read back from the slider, so it shows the value after the
                    // slider clamps it to its range.
                    m_InputField.text = string.Format(textFormat, m_Slider.value);
                }
            }
        }
        
        private void OnInputFieldEdit(KeyboardField inField)
        {
            if (properties != null)
            {
                float newVal;
                // Unparseable text is replaced by the last shown value or the mixed text, and
                // nothing is written.
                if (!(float.TryParse(inField.text, out newVal)) && m_InputField != null)
                {
                    m_InputField.text = properties.isMixedValue ? MixedValueText : string.Format(textFormat, properties.Value);
                    return;
                }

                if (m_Increment != 0)
                {
                    // Typed text is already in display units, so it is snapped against the
                    // increment directly.
                    newVal = MathUtil.RoundToNearest(newVal, m_Increment);
                }
                
                if (m_Slider != null)
                {
                    // The slider clamps the value to its range, and everything after this reads
                    // m_Slider.value, so typed values outside the range end up clamped.
                    m_Slider.SetValueWithoutNotify(newVal);
                }

                if (m_InputField != null)
                {
                    m_InputField.text = string.Format(textFormat, m_Slider.value);
                }

                if (!m_Slider.fillRect.gameObject.activeSelf)
                {
                    m_Slider.fillRect.gameObject.SetActive(true);
                    m_Slider.handleRect.gameObject.SetActive(true);
                }
                
                BeginEdit();
                // Converts back to property units: for example, a slider value of 50 with a
                // multiplier of 100 writes 0.5.
                properties.Value = m_Slider.value / displayMultiplier;
                EndEdit();
            }
        }

        private void OnSliderValueChanged(float inValue)
        {
            if (properties != null)
            {
                if (!m_Slider.fillRect.gameObject.activeSelf)
                {
                    m_Slider.fillRect.gameObject.SetActive(true);
                    m_Slider.handleRect.gameObject.SetActive(true);
                }
                
                if (m_Increment != 0)
                {
                    // The snapped value is pushed back without notifying, so this handler does not
                    // run again.
                    inValue = MathUtil.RoundToNearest(inValue, m_Increment);
                    m_Slider.SetValueWithoutNotify(inValue);
                }
                
                // There is no BeginEdit here, because the pointer triggers wrap the drag.
                properties.Value = inValue / displayMultiplier;
                
                if (m_InputField != null)
                {
                    m_InputField.text = string.Format(textFormat, inValue);
                }
            }
        }
    }
}
