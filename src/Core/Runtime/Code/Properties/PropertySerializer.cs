/*
 * Each helper hands the property's current value to the serializer under the key and, when
 * reading, assigns the result back through Value. So a read fires OnValueChanged whenever the
 * loaded value differs from the current one, unlike SetReadValue. When writing, the property is
 * left untouched.
 */
using BeauData;

namespace Lorbetor
{
	/// <summary>
	/// Reads and writes the value of a property under a key.
	/// </summary>
	static public class PropertySerializer
	{
		static public void BoolProperty(this Serializer ioSerializer, string inKey, Property<bool> ioProperty)
		{
			bool value = ioProperty.Value;
			ioSerializer.Serialize(inKey, ref value);
			if (ioSerializer.IsReading)
				ioProperty.Value = value;
		}

		static public void FloatProperty(this Serializer ioSerializer, string inKey, Property<float> ioProperty)
		{
			float value = ioProperty.Value;
			ioSerializer.Serialize(inKey, ref value);
			if (ioSerializer.IsReading)
				ioProperty.Value = value;
		}

		static public void StringProperty(this Serializer ioSerializer, string inKey, Property<string> ioProperty)
		{
			string value = ioProperty.Value;
			ioSerializer.Serialize(inKey, ref value);
			if (ioSerializer.IsReading)
				ioProperty.Value = value;
		}

		static public void ObjectProperty<T>(this Serializer ioSerializer, string inKey, Property<T> ioProperty) where T : ISerializedObject
		{
			T value = ioProperty.Value;
			ioSerializer.Object(inKey, ref value);
			if (ioSerializer.IsReading)
				ioProperty.Value = value;
		}
	}
}
