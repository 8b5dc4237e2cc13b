/*
 * Edits a Range of angles through a two-handled AnglesSlider, two text fields and a flip button.
 * Typed values keep the min end non-positive and the max end non-negative; the min field shows and
 * accepts a magnitude, which the code negates. Slider, field and button changes all write a Range
 * built from the slider's current min and max back into the bound properties. Incoming property
 * values update the slider and fields without notifying. When bound properties disagree, each end
 * is tracked separately, and a mismatched end shows the mixed text and hides its handle and fill.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using System;

namespace Lorbetor
{
    public class PropertyAnglesSlider : PropertyControl<Range>
    {
        #region Inspector

        [SerializeField] private AnglesSlider m_Slider = null;
        /// <summary>
        /// Standard .NET format with zero decimals plus a degree sign, so 44.6 gives "45°"; the
        /// field parsers strip the sign again.
        /// </summary>
        private string m_TextFormat = "{0:f0}°";

        [Space]
        [SerializeField] private TextMeshProUGUI m_MinLabel = null;
        [SerializeField] private KeyboardField m_MinInputField = null;
        [SerializeField] private TextMeshProUGUI m_MaxLabel = null;
        [SerializeField] private KeyboardField m_MaxInputField = null;
        [SerializeField] private Button m_FlipButton = null;

        #endregion // Inspector

        public AnglesSlider slider {
            get { return m_Slider; }
        }

        public TextMeshProUGUI minLabel {
            get { return m_MinLabel; }
        }

        public TextMeshProUGUI maxLabel {
            get { return m_MaxLabel; }
        }

        public string textFormat {
            get { return m_TextFormat; }
            // A new format redraws both fields at once but leaves alone any end that is showing
            // the mixed text.
            set {
                m_TextFormat = value;
                if (properties != null) {
                    if (m_MinInputField != null && !m_IsMinMixed) {
                        m_MinInputField.text = string.Format(textFormat, properties.Value.min);
                    }
                    if (m_MaxInputField != null && !m_IsMaxMixed) {
                        m_MaxInputField.text = string.Format(textFormat, properties.Value.max);
                    }
                }
            }
        }

        /// <summary>
        /// Set only by UpdateMixedStates. They let a field keep or restore the mixed text instead
        /// of a value that belongs to just one property.
        /// </summary>
        private bool m_IsMinMixed = false;
        private bool m_IsMaxMixed = false;

        #region Unity Events

        protected override void Awake() {
            base.Awake();

            if (m_MinInputField != null) {
                m_MinInputField.onEdited.AddListener(OnMinInputFieldEdit);
            }

            if (m_MaxInputField != null) {
                m_MaxInputField.onEdited.AddListener(OnMaxInputFieldEdit);
            }

            if (m_Slider != null) {
                m_Slider.onMinValueChanged.AddListener(OnSliderMinValueChanged);
                m_Slider.onMaxValueChanged.AddListener(OnSliderMaxValueChanged);
                // The slider's own begin and end events wrap drags in BeginEdit/EndEdit, so the
                // value handlers below write without them.
                m_Slider.onBeginEdit.AddListener(BeginEdit);
                m_Slider.onEndEdit.AddListener(EndEdit);
            }

            if (m_FlipButton != null) {
                m_FlipButton.onClick.AddListener(OnFlipButton);
            }
        }

        #endregion // Unity Events

        protected override void OnPropertiesChanged() {
            if (properties != null) {
                OnPropertiesValueChanged(properties.Value, properties.isMixedValue);
            }
        }

        protected override void OnPropertiesValueChanged(Range inValue, bool inIsMixed) {
            if (inIsMixed) {
                UpdateMixedStates();
                return;
            }
            if (m_Slider != null) {
                // Re-shows handles and fills that UpdateMixedStates hid, once the bound values
                // agree again.
                if (!m_Slider.minFill.gameObject.activeSelf) {
                    m_Slider.minFill.gameObject.SetActive(true);
                    m_Slider.minHandle.gameObject.SetActive(true);
                }
                if (!m_Slider.maxFill.gameObject.activeSelf) {
                    m_Slider.maxFill.gameObject.SetActive(true);
                    m_Slider.maxHandle.gameObject.SetActive(true);
                }
                // Values are pushed without notifying so the slider's change events do not write
                // the same values back into the properties.
                m_Slider.SetValuesWithoutNotify(inValue.min, inValue.max, 1, true);
            }
            if (m_MinInputField != null) {
                // Min is shown as a magnitude, so a stored min of -30 appears as "30°". The text
                // is read from the slider rather than inValue, so it shows whatever the slider
                // accepted.
                m_MinInputField.text = string.Format(textFormat, Mathf.Abs(m_Slider.minValue));
            }
            if (m_MaxInputField != null) {
                m_MaxInputField.text = string.Format(textFormat, m_Slider.maxValue);
            }
        }

        private void OnMinInputFieldEdit(KeyboardField inField) {
            if (properties != null) {
                // The degree sign is removed so displayed text parses again. Unparseable text
                // reverts the field to the mixed text or the current magnitude and leaves the
                // property untouched.
                if (!Single.TryParse(inField.text.Replace("°", ""), out float minVal)) {
                    if (m_MinInputField != null) {
                        m_MinInputField.text = m_IsMinMixed ? MixedValueText : string.Format(textFormat, Mathf.Abs(properties.Value.min));
                    }
                    return;
                }
                // The typed sign is ignored and forced negative, so "-45°" and "45" both yield
                // -45.
                minVal = -MathUtil.RoundToNearest(Mathf.Abs(minVal), 1);
                if (m_Slider != null) {
                    m_Slider.SetMinValueWithoutNotify(minVal, true);
                }
                if (m_MinInputField != null) {
                    m_MinInputField.text = string.Format(textFormat, Mathf.Abs(m_Slider.minValue));
                }
                if (!m_Slider.minFill.gameObject.activeSelf) {
                    m_Slider.minFill.gameObject.SetActive(true);
                    m_Slider.minHandle.gameObject.SetActive(true);
                }

                // This path is not covered by the slider's begin and end events, so the single
                // write gets its own BeginEdit/EndEdit pair.
                BeginEdit();
                properties.Value = new Range(m_Slider.minValue, m_Slider.maxValue);
                EndEdit();
            }
        }

        private void OnMaxInputFieldEdit(KeyboardField inField) {
            if (properties != null) {
                if (!Single.TryParse(inField.text.Replace("°", ""), out float maxVal)) {
                    if (m_MaxInputField != null) {
                        m_MaxInputField.text = m_IsMaxMixed ? MixedValueText : string.Format(textFormat, properties.Value.max);
                    }
                    return;
                }
                // The max is forced non-negative, so typing "-90" gives 90.
                maxVal = MathUtil.RoundToNearest(Mathf.Abs(maxVal), 1);
                if (m_Slider != null) {
                    m_Slider.SetMaxValueWithoutNotify(maxVal, true);
                }
                if (m_MaxInputField != null) {
                    m_MaxInputField.text = string.Format(textFormat, m_Slider.maxValue);
                }
                if (!m_Slider.maxFill.gameObject.activeSelf) {
                    m_Slider.maxFill.gameObject.SetActive(true);
                    m_Slider.maxHandle.gameObject.SetActive(true);
                }

                BeginEdit();
                properties.Value = new Range(m_Slider.minValue, m_Slider.maxValue);
                EndEdit();
            }
        }

        private void OnSliderMinValueChanged(float inValue) {
            if (properties != null) {
                if (!m_Slider.minFill.gameObject.activeSelf) {
                    m_Slider.minFill.gameObject.SetActive(true);
                    m_Slider.minHandle.gameObject.SetActive(true);
                }

                // Rebuilds the whole Range, so moving the min handle also writes the slider's
                // current max.
                properties.Value = new Range(m_Slider.minValue, m_Slider.maxValue);
                if (m_MinInputField != null) {
                    m_MinInputField.text = string.Format(textFormat, Mathf.Abs(m_Slider.minValue));
                }
            }
        }

        private void OnSliderMaxValueChanged(float inValue) {
            if (properties != null) {
                if (!m_Slider.maxFill.gameObject.activeSelf) {
                    m_Slider.maxFill.gameObject.SetActive(true);
                    m_Slider.maxHandle.gameObject.SetActive(true);
                }

                properties.Value = new Range(m_Slider.minValue, m_Slider.maxValue);
                if (m_MaxInputField != null) {
                    m_MaxInputField.text = string.Format(textFormat, m_Slider.maxValue);
                }
            }
        }

        private void UpdateMixedStates() {
            if (properties != null) {
                IReadOnlyList<Property<Range>> subProps = properties.all;
                // The first sub-property is the reference, so at least one must be bound. Each end
                // is flagged separately: (-30, 90) and (-30, 60) mark only the max as mixed.
                Range firstVal = subProps[0].Value;
                m_IsMinMixed = false;
                m_IsMaxMixed = false;
                for (int i = 1; i < subProps.Count; i++) {
                    if (!m_IsMinMixed && subProps[i].Value.min != firstVal.min) {
                        m_IsMinMixed = true;
                    }
                    if (!m_IsMaxMixed && subProps[i].Value.max != firstVal.max) {
                        m_IsMaxMixed = true;
                    }
                }
                if (m_MinInputField != null && m_IsMinMixed) {
                    m_MinInputField.text = MixedValueText;
                }
                if (m_MaxInputField != null && m_IsMaxMixed) {
                    m_MaxInputField.text = MixedValueText;
                }
                if (m_Slider != null) {
                    if (m_IsMinMixed) {
                        m_Slider.minFill.gameObject.SetActive(false);
                        m_Slider.minHandle.gameObject.SetActive(false);
                    }
                    if (m_IsMaxMixed) {
                        m_Slider.maxFill.gameObject.SetActive(false);
                        m_Slider.maxHandle.gameObject.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors each bound range around zero inside one BeginEdit/EndEdit pair, so (-30, 90)
        /// becomes (-90, 30). Sub-properties are flipped one by one, so differing ranges stay
        /// distinct.
        /// </summary>
        private void OnFlipButton() {
            BeginEdit();
            if (properties != null) {
                IReadOnlyList<Property<Range>> subProperties = properties.all;

                for (int i = 0; i < subProperties.Count; i++) {
                    Range lastRange = subProperties[i].Value;
                    float minVal = lastRange.min;
                    lastRange.min = -lastRange.max;
                    lastRange.max = -minVal;
                    subProperties[i].Value = lastRange;
                }
            }
            EndEdit();
        }
    }
}
