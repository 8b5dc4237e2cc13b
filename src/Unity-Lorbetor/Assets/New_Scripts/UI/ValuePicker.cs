/*
 * Keeps one selected value in sync with a group of toggles, where each toggle is paired with the
 * value it stands for. Setting value from code turns on the matching toggle. A user toggle change,
 * reported by the group's onToggleChanged, copies that item's value back, calls the subclass hook
 * OnItemChanged and raises onValueChanged. Init must run once before use; Awake calls it, and
 * m_IsInitialized makes later calls do nothing.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Lorbetor
{
  #region ValueItem

  public abstract class ValueItem<T> : MonoBehaviour
  {
    #region Inspector

    [SerializeField, FormerlySerializedAs("m_Flag")]
    private T m_Value;

    [SerializeField]
    private Toggle m_Toggle = null;

    #endregion // Inspector

    public T value
    {
      get { return m_Value; }
      set { m_Value = value; }
    }

    public Toggle toggle
    {
      get { return m_Toggle; }
    }
  }

  #endregion // ValueItem

  public abstract class ValuePicker<ItemT, ValueT> : MonoBehaviour
    where ItemT : ValueItem<ValueT>
  {
    #region Inspector

    [SerializeField]
    private EventToggleGroup m_ToggleGroup = null;

    [SerializeField]
    private ItemT[] m_Items = null;

    [SerializeField]
    private ValueT m_Value = default;

    #endregion // Inspector

    #region Events

    [Serializable]
    public class ValueChangedEvent : UnityEvent<ValueT> { }

    [SerializeField]
    private ValueChangedEvent m_OnValueChanged = new ValueChangedEvent();

    #endregion // Events

    private bool m_IsInitialized = false;

    protected abstract void OnItemChanged(ItemT inItem);

    public ValueT value
    {
      get { return m_Value; }
      set
      {
        // Only a changed value resyncs the toggles, and this path never raises onValueChanged;
        // only user toggle changes do.
        if (!m_Value.Equals(value))
        {
          m_Value = value;
          SyncToggles();
        }
      }
    }

    public ValueChangedEvent onValueChanged
    {
      get { return m_OnValueChanged; }
    }

    protected virtual void Awake()
    {
      Init();
    }

    public void Init()
    {
      if (!m_IsInitialized)
      {
        m_ToggleGroup.InitSerializedToggles();
        // Turns on the toggle for the serialized starting value and reports the group's current
        // item to the subclass before the listener is attached, so this start-up sync raises no
        // onValueChanged.
        SyncToggles();
        ItemT item = GetCurrentItem();
        if (item != null)
        {
          OnItemChanged(item);
        }
        m_ToggleGroup.onToggleChanged.AddListener(OnToggleChanged);
        m_IsInitialized = true;
      }
    }

    #region Toggles

    private void OnToggleChanged(Toggle inToggle)
    {
      for (int i = 0; i < m_Items.Length; ++i)
      {
        if (m_Items[i].toggle == inToggle)
        {
          m_Value = m_Items[i].value;
          OnItemChanged(m_Items[i]);
          m_OnValueChanged.Invoke(m_Value);
          break;
        }
      }
    }

    private void SyncToggles()
    {
      for (int i = 0; i < m_Items.Length; ++i)
      {
        // The first matching item wins; if no item holds the value, no toggle is changed.
        if (m_Items[i].value.Equals(m_Value))
        {
          m_Items[i].toggle.isOn = true;
          break;
        }
      }
    }

    private ItemT GetCurrentItem()
    {
      for (int i = 0; i < m_Items.Length; ++i)
      {
        if (m_Items[i].toggle == m_ToggleGroup.currentToggle)
          return m_Items[i];
      }
      return null;
    }

    #endregion // Toggles
  }
}
