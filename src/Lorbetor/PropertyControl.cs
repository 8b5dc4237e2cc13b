/*
 * Base for inspector controls that edit one or more properties of type T at once. A subclass calls
 * BeginEdit when editing starts, which snapshots every property's value. It calls EndEdit when
 * editing ends, which compares the live values with that snapshot and raises onEdited with the old
 * values if any changed, or onCancelEdit if none did. Assigning properties moves the value-changed
 * subscription to the new array and lets the subclass rebuild.
 */
using System;
using UnityEngine;
using BeauUtil;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;
using UnityEngine.Events;

namespace Lorbetor {
    public abstract class PropertyControl<T> : MonoBehaviour, IPropertyControl {
        static public readonly string MixedValueText = "---";

        #region Inspector

        [Space]
        [SerializeField] private TextMeshProUGUI m_Label = null;
        [SerializeField] private Tooltip m_Tooltip = null;
        [SerializeField] private LayoutElement m_LayoutElement = null;

        [Space]
        [SerializeField] private EditEvent m_OnBeginEdit = new EditEvent();
        [SerializeField] private EditEvent m_OnCancelEdit = new EditEvent();
        [SerializeField] private ChangeEditEvent m_OnEdited = new ChangeEditEvent();

        #endregion // Inspector

        public TextMeshProUGUI label {
            get { return m_Label; }
        }

        public Tooltip tooltip {
            get { return m_Tooltip; }
        }

        public LayoutElement layoutElement {
            get { return m_LayoutElement; }
        }

        public EditEvent onBeginEdit {
            get { return m_OnBeginEdit; }
        }

        public EditEvent onCancelEdit {
            get { return m_OnCancelEdit; }
        }

        public ChangeEditEvent onEdited {
            get { return m_OnEdited; }
        }

        public bool isEditing { get { return m_Editing; } }

        #region Properties

        /// <summary>
        /// The setter unsubscribes from the old array's value-changed event, stores the new array,
        /// subscribes to it, and then calls OnPropertiesChanged. Assigning the same array does
        /// nothing.
        /// </summary>
        public PropertyArray<T> properties { 
            get { return m_Properties; }
            set {
                if (m_Properties != value) {
                    if (m_Properties != null) {
                        m_Properties.Value.OnValueChanged -= OnPropertiesValueChanged;
                    }

                    m_Properties.Value = value;

                    if (m_Properties != null) {
                        m_Properties.Value.OnValueChanged += OnPropertiesValueChanged;
                    }

                    OnPropertiesChanged();
                }
            } 
        }

        public void SetProperty(Property<T> inProperty) {
            // A single property is wrapped in a one-element array, and null clears the properties.
            properties = inProperty == null ? null : new PropertyArray<T>(inProperty);
        }

        #endregion // Properties

        public RectTransform rectTransform {
            get { return (RectTransform) transform; }
        }


        #region Unity Events

        protected virtual void Awake() {
        }

        protected virtual void OnDestroy() {
            // Clearing the properties on destroy also removes the value-changed subscription.
            properties = null;
        }

        #endregion // Unity Events

        protected void BeginEdit() {
            // The call is ignored while already editing or when there are no properties, so a
            // second begin keeps the first snapshot.
            if (!m_Editing && properties != null) {
                m_Editing = true;
                properties.GetValues(m_BeginValues);
                m_OnBeginEdit.Invoke(this);
            }
        }

        protected void EndEdit() {
            if (m_Editing) {
                m_Editing = false;

                // Properties cleared during the edit count as unchanged and raise the cancel
                // event. The begin values are copied to an array, so listeners keep the old values
                // even after the next edit refills the list.
                if (WasEdited(m_BeginValues, properties?.all)) {
                    m_OnEdited.Invoke(this, m_BeginValues.ToArray());
                }
                else {
                    m_OnCancelEdit.Invoke(this);
                }
            }
        }

        #region Logic

        protected abstract void OnPropertiesValueChanged(T inValue, bool inIsMixed);
        protected abstract void OnPropertiesChanged();
        #endregion // Logic

        private bool WasEdited(List<T> oldValues, IReadOnlyList<Property<T>> props) {
            if (props != null) {
                // Walks the snapshot by index against the live properties and stops at the first
                // difference. Example: snapshot [1, 2] against live [1, 3] differs at index 1 and
                // returns true.
                for (int i = 0, c = oldValues.Count; i < c; i++) {
                    if (!props[i].ValueEquals(oldValues[i])) {
                        return true;
                    }
                }
            }
            return false;
        }

        [Serializable] public class EditEvent : UnityEvent<PropertyControl<T>> { }
        [Serializable] public class ChangeEditEvent : UnityEvent<PropertyControl<T>, IReadOnlyList<T>> { }

        private bool m_Editing = false;
        private SharedRef<PropertyArray<T>> m_Properties;

        private List<T> m_BeginValues = new List<T>();
    }
}
