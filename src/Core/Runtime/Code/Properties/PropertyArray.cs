/*
 * Lets one editor control drive several Property<T> instances at once. Reads return the first
 * property's value, writes go to every property, and isMixedValue reports whether any value
 * differs from the first. The array subscribes to each property only while its own event has at
 * least one listener. It reports each change once, passing the first value and the mixed flag. The
 * property list is fixed at construction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Lorbetor
{
	/// <summary>
	/// Several properties of the same kind edited as one (the selected parts' properties):
	/// reads the first value, writes every property, and knows when their values differ.
	/// </summary>
	public class PropertyArray<T>
	{
		public delegate void ValueChangeDelegate(T inValue, bool inIsMixed);

		private readonly List<Property<T>> m_Properties = new List<Property<T>>();
		private readonly ReadOnlyCollection<Property<T>> m_ReadOnly;
		private ValueChangeDelegate m_OnValueChanged;
		private bool m_Setting;
		/// <summary>
		/// These two flags fold the per-property notifications raised during a Value write into a
		/// single callback afterwards.
		/// </summary>
		private bool m_ChangedWhileSetting;

		public PropertyArray(Property<T> inProperty)
		{
			m_ReadOnly = m_Properties.AsReadOnly();
			if (inProperty != null)
				m_Properties.Add(inProperty);
		}

		public PropertyArray(IEnumerable<IProperty> inProperties)
		{
			m_ReadOnly = m_Properties.AsReadOnly();
			foreach (IProperty property in inProperties)
			{
				Property<T> typed = property as Property<T>;
				if (typed == null)
					throw new ArgumentException(string.Format("Property of type {0} is not a Property<{1}>", property == null ? "null" : property.GetType().Name, typeof(T).Name));
				m_Properties.Add(typed);
			}
		}

		/// <summary>
		/// Called with the first value, and if the values differ, after any of the properties changes.
		/// </summary>
		public event ValueChangeDelegate OnValueChanged
		{
			add
			{
				// The first listener hooks every property and removing the last one unhooks them,
				// so an array with no listeners leaves no handlers on its properties.
				if (m_OnValueChanged == null)
				{
					for (int i = 0; i < m_Properties.Count; ++i)
						m_Properties[i].OnValueChanged += OnPropertyChanged;
				}
				m_OnValueChanged += value;
			}
			remove
			{
				if (m_OnValueChanged == null)
					return;
				m_OnValueChanged -= value;
				if (m_OnValueChanged == null)
				{
					for (int i = 0; i < m_Properties.Count; ++i)
						m_Properties[i].OnValueChanged -= OnPropertyChanged;
				}
			}
		}

		/// <summary>
		/// Every property edited.
		/// </summary>
		public IReadOnlyList<Property<T>> all
		{
			get { return m_ReadOnly; }
		}

		/// <summary>
		/// The first property's value. Setting it sets every property.
		/// </summary>
		public T Value
		{
			get { return m_Properties.Count > 0 ? m_Properties[0].Value : default(T); }
			set
			{
				m_Setting = true;
				m_ChangedWhileSetting = false;
				try
				{
					for (int i = 0; i < m_Properties.Count; ++i)
						m_Properties[i].Value = value;
				}
				finally
				{
					m_Setting = false;
				}
				// With values 1, 1, 2 and a write of 2, two properties change but listeners hear
				// once, with (2, false). Writing 2 over 2, 2, 2 raises nothing.
				if (m_ChangedWhileSetting)
					OnPropertyChanged(value);
			}
		}

		/// <summary>
		/// If the properties hold different values.
		/// </summary>
		public bool isMixedValue
		{
			get
			{
				// Each property's own ValueEquals compares it with the first. With zero or one
				// property the result is never mixed.
				for (int i = 1; i < m_Properties.Count; ++i)
				{
					if (!m_Properties[i].ValueEquals(m_Properties[0].Value))
						return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Adds every property's value, in order, to the list (cleared first).
		/// </summary>
		public void GetValues(List<T> outValues)
		{
			outValues.Clear();
			for (int i = 0; i < m_Properties.Count; ++i)
				outValues.Add(m_Properties[i].Value);
		}

		private void OnPropertyChanged(T inValue)
		{
			if (m_Setting)
			{
				m_ChangedWhileSetting = true;
				return;
			}
			if (m_OnValueChanged != null)
				m_OnValueChanged(Value, isMixedValue);
		}
	}
}
