/*
 * Two-way binding between an EventToggleGroup and an enum property, where each enum value is used
 * as a toggle index through Convert.ToInt32. Bind pushes the current value into the group and then
 * subscribes in both directions; Unbind removes both handlers and resets every field.
 */
using System;
using System.Security;
using BeauData;
using BeauPools;
using BeauRoutine;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Lorbetor {
  public struct EnumToggleGroupPropertyBinding<T> where T : Enum {
    private bool m_Bound;
    private EventToggleGroup m_Group;
    private Property<T> m_Property;
    private UnityAction<Toggle> m_ToggleHandler;
    private Action<T> m_PropertyHandler;

    public void Bind(EventToggleGroup inGroup, Property<T> inProperty) {
      m_Group = inGroup;
      m_Property = inProperty;

      m_ToggleHandler = OnToggleChanged;
      m_PropertyHandler = OnValueChanaged;

      m_Group.currentToggleIndex = Convert.ToInt32(inProperty.Value);
      m_Group.onToggleChanged.AddListener(m_ToggleHandler);
      m_Property.OnValueChanged += m_PropertyHandler.Invoke;

      m_Bound = true;
    }

    public void Unbind() {
      // Listeners are removed only while the group still exists, but the fields are reset in
      // either case.
      if(m_Group) {
        m_Group.onToggleChanged.RemoveListener(m_ToggleHandler);
        m_Property.OnValueChanged -= m_PropertyHandler.Invoke;
      }
      
      m_Group = null;
      m_Property = null;
      m_ToggleHandler = null;
      m_PropertyHandler = null;

      m_Bound = false;
    }

    private void OnToggleChanged(Toggle inToggle) {
      Int32 asInt = m_Group.currentToggleIndex;
      Type underlying = typeof(T);
      // An index that is not a defined enum value becomes -1. With values 0 to 2, index 1 sets
      // value 1 while index 5 sets (T)-1.
      m_Property.Value = (T) Enum.ToObject(underlying, Enum.IsDefined(underlying, asInt) ? asInt : -1);
    }

    private void OnValueChanaged(T inValue) {
      m_Group.currentToggleIndex = Convert.ToInt32(inValue);
    }
  }
}
