/*
 * Binds a KeyboardField to string properties. Incoming values fill the field, or the mixed text
 * when the bound properties differ, and a finished edit writes the whole field text back.
 */
using UnityEngine;
using BeauPools;

namespace Lorbetor {
    public class PropertyInputField : PropertyControl<string> {

        #region Inspector

        [SerializeField] private KeyboardField m_InputField = null;

        #endregion // Inspector

        public KeyboardField inputField {
            get { return m_InputField; }
        }

        #region Unity Events

        protected override void Awake() {
            base.Awake();

            if (m_InputField != null) {
                m_InputField.onEdited.AddListener(OnInputFieldEdit);
            }
        }

        #endregion // Unity Events

        protected override void OnPropertiesChanged() {
            if (properties != null) {
                OnPropertiesValueChanged(properties.Value, properties.isMixedValue);
            }
        }

        protected override void OnPropertiesValueChanged(string inValue, bool inIsMixed) {
            if (m_InputField != null) {
                m_InputField.text = inIsMixed ? MixedValueText : m_InputField.text = inValue;
            }
        }

        private void OnInputFieldEdit(KeyboardField inField) {
            if (properties != null) {
                // The write is wrapped in BeginEdit/EndEdit so it counts as one edit; any text,
                // including an empty one, is stored as typed.
                BeginEdit();
                properties.Value = inField.text;
                EndEdit();
            }
        }
    }
}
