/*
 * Wraps a single value of type T and raises OnValueChanged after a write that changes it. Whether
 * it changed is judged by the virtual ValueEquals, which subclasses such as ListProperty replace.
 * SetReadValue and CopyReadValue store a value without notifying; the Value setter is the path
 * that tells listeners. IProperty gives boxed access, and ObjectValue's setter goes through Value,
 * so it notifies too. The closing subclasses fix T to bool, float, string and Range.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lorbetor
{
	/// <summary>
	/// A value that can be read and written without knowing its type.
	/// </summary>
	public interface IProperty
	{
		/// <summary>
		/// Type of the value held.
		/// </summary>
		Type ValueType { get; }

		/// <summary>
		/// The value, boxed.
		/// </summary>
		object ObjectValue { get; set; }
	}

	/// <summary>
	/// A value that tells its listeners when it changes.
	/// </summary>
	[Serializable]
	public class Property<T> : IProperty
	{
		public delegate void ValueChangeDelegate(T inValue);

		[SerializeField] protected T m_Value;

		/// <summary>
		/// Called with the new value after it changes.
		/// </summary>
		public event ValueChangeDelegate OnValueChanged;

		public Property() { }

		public Property(T inValue)
		{
			m_Value = inValue;
		}

		/// <summary>
		/// The value. Setting a different value notifies the listeners.
		/// </summary>
		public virtual T Value
		{
			get { return m_Value; }
			set
			{
				// Equality uses EqualityComparer<T>.Default. Setting 3f over 3f, or an equal
				// string, leaves m_Value alone and raises nothing.
				if (!ValueEquals(value))
				{
					m_Value = value;
					NotifyValueChanged();
				}
			}
		}

		/// <summary>
		/// Returns if the property holds the given value.
		/// </summary>
		public virtual bool ValueEquals(T inValue)
		{
			return EqualityComparer<T>.Default.Equals(Value, inValue);
		}

		/// <summary>
		/// Sets the value as read from data (defaults, a prefab, a file), without telling the listeners.
		/// </summary>
		public virtual void SetReadValue(T inValue)
		{
			m_Value = inValue;
		}

		/// <summary>
		/// Takes the value of another property, as read from data, without telling the listeners.
		/// </summary>
		public void CopyReadValue(Property<T> inOther)
		{
			if (inOther != null)
				SetReadValue(inOther.Value);
		}

		/// <summary>
		/// Tells the listeners the current value.
		/// </summary>
		protected void NotifyValueChanged()
		{
			if (OnValueChanged != null)
				OnValueChanged(Value);
		}

		#region IProperty

		public Type ValueType
		{
			get { return typeof(T); }
		}

		public object ObjectValue
		{
			get { return Value; }
			// The cast throws InvalidCastException when the boxed object is not a T. Unboxing null
			// into a value-type T also throws.
			set { Value = (T) value; }
		}

		#endregion // IProperty

		public override string ToString()
		{
			return Value == null ? "null" : Value.ToString();
		}
	}

	[Serializable]
	public class BoolProperty : Property<bool>
	{
		public BoolProperty() { }
		public BoolProperty(bool inValue) : base(inValue) { }
	}

	[Serializable]
	public class FloatProperty : Property<float>
	{
		public FloatProperty() { }
		public FloatProperty(float inValue) : base(inValue) { }
	}

	[Serializable]
	public class StringProperty : Property<string>
	{
		public StringProperty() { }
		public StringProperty(string inValue) : base(inValue) { }
	}

	[Serializable]
	public class RangeProperty : Property<Range>
	{
		public RangeProperty() { }
		public RangeProperty(Range inValue) : base(inValue) { }
	}
}
