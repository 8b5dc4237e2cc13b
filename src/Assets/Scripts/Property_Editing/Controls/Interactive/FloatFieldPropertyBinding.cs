/*
 * Two-way binding between a KeyboardField and a float property, with optional clamping and an
 * optional display format. Bind first writes the property's value into the field, then subscribes
 * to field edits and to property changes; Unbind detaches both.
 */
using System.Security;
using BeauPools;
using BeauRoutine;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Lorbetor {

  public struct FloatFieldPropertyBinding {
    private bool m_Bound;
    private KeyboardField m_Field;
    private Property<float> m_Property;
    private Options m_Options;
    private UnityAction<KeyboardField> m_FieldHandler;
    private System.Action<float> m_PropertyHandler;

    public struct Options {
      public string format;
      public bool clamp;
      public float min;
      public float max;
    }

    public void Bind(KeyboardField inField, Property<float> inProperty, Options inOptions) {
      m_Field = inField;
      m_Property = inProperty;
      m_Options = inOptions;
      m_FieldHandler = OnFieldChanged;
      m_PropertyHandler = OnValueChanged;

      OnValueChanged(m_Property.Value);
      m_Field.onEdited.AddListener(m_FieldHandler);
      m_Property.OnValueChanged += m_PropertyHandler.Invoke;

      m_Bound = true;
    }

    public void Unbind() {
      if(m_Field) {
        m_Field.onEdited.RemoveListener(m_FieldHandler);
        m_Property.OnValueChanged -= m_PropertyHandler.Invoke;
      }
      m_Field = null;
      m_Property = null;
      m_FieldHandler = null;
      m_PropertyHandler = null;

      m_Bound = false;
    }

    private void OnFieldChanged(KeyboardField inField) {
      // Text is parsed with the current culture. Text that does not parse is replaced by the
      // property's current value, so "abc" restores "2.5". With clamp on, min 0 and max 10, an
      // entry of "15" stores 10.
      if (float.TryParse(inField.text, out float val)) {
        if(m_Options.clamp) {
          val = Mathf.Clamp(val, m_Options.min, m_Options.max);
        }
        m_Property.Value = val;
      } else {
        OnValueChanged(m_Property.Value);
      }
    }

    private void OnValueChanged(float inValue) {
      // An empty format falls back to ToString(). Otherwise the format is a composite string; for
      // example, "{0:0.0}" shows 3.14159 as "3.1".
      m_Field.SetTextWithoutNotify(string.IsNullOrEmpty(m_Options.format) ? inValue.ToString() : string.Format(m_Options.format, inValue));
    }
  }
}
