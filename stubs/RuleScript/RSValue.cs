// Replacement of RuleScript's RSValue, written from how Lorbetor calls it.
using System;
using System.Globalization;
using BeauData;
using RuleScript.Data;
using UnityEngine;

namespace RuleScript
{
	/// <summary>
	/// Kind of value held by an RSValue.
	/// </summary>
	public enum RSValueType : byte
	{
		Null,
		Bool,
		Int,
		Float,
		String,
		Vector2,
		Vector3,
		Vector4,
		Color,
		Entity,
		Group
	}

	/// <summary>
	/// A typed value: a variable, a persisted field, or a constant in rule data.
	/// Enums are kept as their integer value, and can be read back from an integer or a name.
	/// </summary>
	[Serializable]
	public struct RSValue : IEquatable<RSValue>, ISerializedObject
	{
		static public readonly RSValue Null = default(RSValue);

		[SerializeField] private RSValueType m_Type;
		[SerializeField] private bool m_Bool;
		[SerializeField] private int m_Int;
		[SerializeField] private float m_Float;
		[SerializeField] private string m_String;
		[SerializeField] private Vector4 m_Vector;

		public RSValueType Type { get { return m_Type; } }

		#region Create

		static public RSValue FromBool(bool inValue)
		{
			RSValue value = default(RSValue);
			value.m_Type = RSValueType.Bool;
			value.m_Bool = inValue;
			return value;
		}

		static public RSValue FromInt(int inValue)
		{
			RSValue value = default(RSValue);
			value.m_Type = RSValueType.Int;
			value.m_Int = inValue;
			return value;
		}

		static public RSValue FromFloat(float inValue)
		{
			RSValue value = default(RSValue);
			value.m_Type = RSValueType.Float;
			value.m_Float = inValue;
			return value;
		}

		static public RSValue FromString(string inValue)
		{
			RSValue value = default(RSValue);
			value.m_Type = RSValueType.String;
			value.m_String = inValue;
			return value;
		}

		static public RSValue FromVector2(Vector2 inValue)
		{
			RSValue value = default(RSValue);
			value.m_Type = RSValueType.Vector2;
			value.m_Vector = new Vector4(inValue.x, inValue.y, 0, 0);
			return value;
		}

		static public RSValue FromVector3(Vector3 inValue)
		{
			RSValue value = default(RSValue);
			value.m_Type = RSValueType.Vector3;
			value.m_Vector = new Vector4(inValue.x, inValue.y, inValue.z, 0);
			return value;
		}

		static public RSValue FromVector4(Vector4 inValue)
		{
			RSValue value = default(RSValue);
			value.m_Type = RSValueType.Vector4;
			value.m_Vector = inValue;
			return value;
		}

		static public RSValue FromColor(Color inValue)
		{
			RSValue value = default(RSValue);
			value.m_Type = RSValueType.Color;
			value.m_Vector = new Vector4(inValue.r, inValue.g, inValue.b, inValue.a);
			return value;
		}

		static public RSValue FromEntity(RSEntityId inValue)
		{
			RSValue value = default(RSValue);
			value.m_Type = RSValueType.Entity;
			value.m_Int = (int) inValue;
			return value;
		}

		static public RSValue FromGroup(RSGroupId inValue)
		{
			RSValue value = default(RSValue);
			value.m_Type = RSValueType.Group;
			value.m_Int = (int) inValue;
			return value;
		}

		/// <summary>
		/// Converts a runtime value (a query's result, a field's value, a trigger's argument) to an RSValue.
		/// Returns false if the value's type cannot be held.
		/// </summary>
		static public bool TryFromObject(object inObject, out RSValue outValue)
		{
			outValue = Null;
			if (inObject == null)
				return true;

			if (inObject is RSValue) { outValue = (RSValue) inObject; return true; }
			if (inObject is bool) { outValue = FromBool((bool) inObject); return true; }
			if (inObject is int) { outValue = FromInt((int) inObject); return true; }
			if (inObject is float) { outValue = FromFloat((float) inObject); return true; }
			if (inObject is double) { outValue = FromFloat((float) (double) inObject); return true; }
			if (inObject is string) { outValue = FromString((string) inObject); return true; }
			if (inObject is Enum) { outValue = FromInt(Convert.ToInt32(inObject, CultureInfo.InvariantCulture)); return true; }
			if (inObject is Vector2) { outValue = FromVector2((Vector2) inObject); return true; }
			if (inObject is Vector3) { outValue = FromVector3((Vector3) inObject); return true; }
			if (inObject is Vector4) { outValue = FromVector4((Vector4) inObject); return true; }
			if (inObject is Color) { outValue = FromColor((Color) inObject); return true; }
			if (inObject is RSEntityId) { outValue = FromEntity((RSEntityId) inObject); return true; }
			if (inObject is RSGroupId) { outValue = FromGroup((RSGroupId) inObject); return true; }
			if (inObject is IRSEntity) { outValue = FromEntity(((IRSEntity) inObject).Id); return true; }
			if (inObject is byte || inObject is sbyte || inObject is short || inObject is ushort || inObject is uint || inObject is long || inObject is ulong)
			{
				outValue = FromInt(Convert.ToInt32(inObject, CultureInfo.InvariantCulture));
				return true;
			}

			return false;
		}

		#endregion // Create

		#region Read

		public bool AsBool
		{
			get
			{
				switch (m_Type)
				{
					case RSValueType.Bool: return m_Bool;
					case RSValueType.Int: case RSValueType.Entity: case RSValueType.Group: return m_Int != 0;
					case RSValueType.Float: return m_Float != 0;
					case RSValueType.String: return !string.IsNullOrEmpty(m_String) && bool.Parse(m_String);
					default: return false;
				}
			}
		}

		public int AsInt
		{
			get
			{
				switch (m_Type)
				{
					case RSValueType.Bool: return m_Bool ? 1 : 0;
					case RSValueType.Int: case RSValueType.Entity: case RSValueType.Group: return m_Int;
					case RSValueType.Float: return (int) m_Float;
					case RSValueType.String: return string.IsNullOrEmpty(m_String) ? 0 : int.Parse(m_String, CultureInfo.InvariantCulture);
					default: return 0;
				}
			}
		}

		public float AsFloat
		{
			get
			{
				switch (m_Type)
				{
					case RSValueType.Bool: return m_Bool ? 1 : 0;
					case RSValueType.Int: case RSValueType.Entity: case RSValueType.Group: return m_Int;
					case RSValueType.Float: return m_Float;
					case RSValueType.String: return string.IsNullOrEmpty(m_String) ? 0 : float.Parse(m_String, CultureInfo.InvariantCulture);
					default: return 0;
				}
			}
		}

		public string AsString
		{
			get
			{
				switch (m_Type)
				{
					case RSValueType.Null: return null;
					case RSValueType.String: return m_String;
					default: return Convert.ToString(ToObject(GetInteropType()), CultureInfo.InvariantCulture);
				}
			}
		}

		public Vector2 AsVector2 { get { return new Vector2(m_Vector.x, m_Vector.y); } }
		public Vector3 AsVector3 { get { return new Vector3(m_Vector.x, m_Vector.y, m_Vector.z); } }
		public Vector4 AsVector4 { get { return m_Vector; } }
		public Color AsColor { get { return new Color(m_Vector.x, m_Vector.y, m_Vector.z, m_Vector.w); } }
		public RSEntityId AsEntity { get { return new RSEntityId(AsInt); } }
		public RSGroupId AsGroup { get { return new RSGroupId(AsInt); } }

		/// <summary>
		/// Returns the C# type of the value held (null for a null value).
		/// </summary>
		public Type GetInteropType()
		{
			switch (m_Type)
			{
				case RSValueType.Bool: return typeof(bool);
				case RSValueType.Int: return typeof(int);
				case RSValueType.Float: return typeof(float);
				case RSValueType.String: return typeof(string);
				case RSValueType.Vector2: return typeof(Vector2);
				case RSValueType.Vector3: return typeof(Vector3);
				case RSValueType.Vector4: return typeof(Vector4);
				case RSValueType.Color: return typeof(Color);
				case RSValueType.Entity: return typeof(RSEntityId);
				case RSValueType.Group: return typeof(RSGroupId);
				default: return null;
			}
		}

		/// <summary>
		/// Converts the value to the given type (a parameter's or a field's type).
		/// </summary>
		public object ToObject(Type inType)
		{
			if (inType == null || inType == typeof(object))
				inType = GetInteropType();
			if (inType == null)
				return null;

			if (m_Type == RSValueType.Null)
				return inType.IsValueType ? Activator.CreateInstance(inType) : null;

			if (inType == typeof(bool)) return AsBool;
			if (inType == typeof(int)) return AsInt;
			if (inType == typeof(float)) return AsFloat;
			if (inType == typeof(string)) return AsString;
			if (inType.IsEnum)
			{
				if (m_Type == RSValueType.String)
					return Enum.Parse(inType, m_String, true);
				return Enum.ToObject(inType, AsInt);
			}
			if (inType == typeof(Vector2)) return AsVector2;
			if (inType == typeof(Vector3)) return AsVector3;
			if (inType == typeof(Vector4)) return AsVector4;
			if (inType == typeof(Color)) return AsColor;
			if (inType == typeof(RSEntityId)) return AsEntity;
			if (inType == typeof(RSGroupId)) return AsGroup;
			if (inType == typeof(RSTriggerId))
				return m_Type == RSValueType.String ? RSTriggerId.CreateFromString(m_String) : new RSTriggerId(AsInt);
			if (inType == typeof(RSValue)) return this;
			if (typeof(IConvertible).IsAssignableFrom(inType))
				return Convert.ChangeType(m_Type == RSValueType.Float ? (object) m_Float : (object) AsInt, inType, CultureInfo.InvariantCulture);

			throw new InvalidCastException("Cannot convert " + m_Type.ToString() + " value to " + inType.FullName);
		}

		#endregion // Read

		#region Overrides

		public bool Equals(RSValue inOther)
		{
			if (m_Type != inOther.m_Type)
				return false;

			switch (m_Type)
			{
				case RSValueType.Bool: return m_Bool == inOther.m_Bool;
				case RSValueType.Int: case RSValueType.Entity: case RSValueType.Group: return m_Int == inOther.m_Int;
				case RSValueType.Float: return m_Float == inOther.m_Float;
				case RSValueType.String: return m_String == inOther.m_String;
				case RSValueType.Null: return true;
				default: return m_Vector == inOther.m_Vector;
			}
		}

		public override bool Equals(object inObj)
		{
			return inObj is RSValue && Equals((RSValue) inObj);
		}

		public override int GetHashCode()
		{
			switch (m_Type)
			{
				case RSValueType.Bool: return m_Bool ? 1 : 0;
				case RSValueType.Int: case RSValueType.Entity: case RSValueType.Group: return m_Int;
				case RSValueType.Float: return m_Float.GetHashCode();
				case RSValueType.String: return m_String == null ? 0 : m_String.GetHashCode();
				case RSValueType.Null: return 0;
				default: return m_Vector.GetHashCode();
			}
		}

		public override string ToString()
		{
			return m_Type == RSValueType.Null ? "null" : AsString;
		}

		static public bool operator ==(RSValue inA, RSValue inB) { return inA.Equals(inB); }
		static public bool operator !=(RSValue inA, RSValue inB) { return !inA.Equals(inB); }

		#endregion // Overrides

		#region ISerializedObject

		void ISerializedObject.Serialize(Serializer ioSerializer)
		{
			ioSerializer.Enum("type", ref m_Type);
			switch (m_Type)
			{
				case RSValueType.Bool:
					ioSerializer.Serialize("bool", ref m_Bool);
					break;
				case RSValueType.Int:
				case RSValueType.Entity:
				case RSValueType.Group:
					ioSerializer.Serialize("int", ref m_Int);
					break;
				case RSValueType.Float:
					ioSerializer.Serialize("float", ref m_Float);
					break;
				case RSValueType.String:
					ioSerializer.Serialize("string", ref m_String);
					break;
				case RSValueType.Vector2:
				case RSValueType.Vector3:
				case RSValueType.Vector4:
				case RSValueType.Color:
					ioSerializer.Serialize("vector", ref m_Vector);
					break;
			}
		}

		#endregion // ISerializedObject
	}
}
