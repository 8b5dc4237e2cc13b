// Stand-in of Unity's JsonUtility over the fields Unity serializes. For running Lorbetor off the engine.
// A string where an object reference is expected names a Resources path (how the game's data files point at assets here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public static class JsonUtility
	{
		public static string ToJson(object obj) { return ToJson(obj, false); }

		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null)
				return string.Empty;
			using (MemoryStream stream = new MemoryStream())
			{
				using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions() { Indented = prettyPrint }))
				{
					// Only the root object gets OnBeforeSerialize in this stub, because
					// WriteObject never calls it for nested objects; Unity calls it on nested
					// serializable objects too.
					if (obj is ISerializationCallbackReceiver receiver)
						receiver.OnBeforeSerialize();
					WriteObject(writer, obj, 0);
				}
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		public static T FromJson<T>(string json) { return (T) FromJson(json, typeof(T)); }

		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json))
				return null;
			if (typeof(Object).IsAssignableFrom(type))
				throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
			object obj = SerializedFields.New(type);
			FromJsonOverwrite(json, obj);
			return obj;
		}

		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			if (string.IsNullOrEmpty(json))
				return;
			using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions() { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
				ReadObject(doc.RootElement, objectToOverwrite, 0);
		}

		#region Write

		static private void WriteObject(Utf8JsonWriter writer, object obj, int depth)
		{
			writer.WriteStartObject();
			foreach (FieldInfo f in SerializedFields.Of(obj.GetType()))
			{
				if (f.DeclaringType.Assembly == typeof(Object).Assembly && !f.IsPublic && !f.IsDefined(typeof(SerializeField), false))
					continue;
				object value = f.GetValue(obj);
				if (value != null && !SerializedFields.IsSerializableType(f.FieldType))
					continue;
				writer.WritePropertyName(f.Name);
				WriteValue(writer, value, f.FieldType, depth + 1);
			}
			writer.WriteEndObject();
		}

		static private void WriteValue(Utf8JsonWriter writer, object value, Type type, int depth)
		{
			if (value == null)
			{
				if (type == typeof(string))
					writer.WriteStringValue(string.Empty);
				else if (type.IsArray || typeof(IList).IsAssignableFrom(type))
				{
					writer.WriteStartArray();
					writer.WriteEndArray();
				}
				else if (typeof(Object).IsAssignableFrom(type))
				{
					writer.WriteStartObject();
					writer.WriteNumber("instanceID", 0);
					writer.WriteEndObject();
				}
				else
					writer.WriteNullValue();
				return;
			}
			switch (value)
			{
				case string s: writer.WriteStringValue(s); return;
				case bool b: writer.WriteBooleanValue(b); return;
				case Enum e: writer.WriteNumberValue(Convert.ToInt64(e)); return;
				case float f: writer.WriteNumberValue(f); return;
				case double d: writer.WriteNumberValue(d); return;
				case char c: writer.WriteNumberValue(c); return;
				case Object o:
					writer.WriteStartObject();
					writer.WriteNumber("instanceID", o.GetInstanceID());
					writer.WriteEndObject();
					return;
			}
			if (value.GetType().IsPrimitive || value is decimal)
			{
				writer.WriteRawValue(Convert.ToString(value, CultureInfo.InvariantCulture));
				return;
			}
			if (value is IEnumerable list && !(value is IDictionary))
			{
				Type itemType = type.IsArray ? type.GetElementType() : (type.IsGenericType ? type.GetGenericArguments()[0] : typeof(object));
				writer.WriteStartArray();
				foreach (object item in list)
					WriteValue(writer, item, item != null ? item.GetType() : itemType, depth);
				writer.WriteEndArray();
				return;
			}
			if (depth > 10)
			{
				writer.WriteNullValue();
				return;
			}
			WriteObject(writer, value, depth);
		}

		#endregion // Write

		#region Read

		static private void ReadObject(JsonElement element, object target, int depth)
		{
			if (element.ValueKind != JsonValueKind.Object)
				return;
			FieldInfo[] fields = SerializedFields.Of(target.GetType());
			foreach (JsonProperty prop in element.EnumerateObject())
			{
				FieldInfo field = Find(fields, prop.Name);
				if (field == null)
					continue;
				object current = field.GetValue(target);
				field.SetValue(target, ReadValue(prop.Value, field.FieldType, current, depth + 1));
			}
			if (target is ISerializationCallbackReceiver receiver)
				receiver.OnAfterDeserialize();
		}

		static private FieldInfo Find(FieldInfo[] fields, string name)
		{
			foreach (FieldInfo f in fields)
				if (f.Name == name)
					return f;
			foreach (FieldInfo f in fields)
				foreach (Serialization.FormerlySerializedAsAttribute attr in f.GetCustomAttributes(typeof(Serialization.FormerlySerializedAsAttribute), false))
					if (attr.oldName == name)
						return f;
			return null;
		}

		static private object ReadValue(JsonElement e, Type type, object current, int depth)
		{
			if (type == typeof(string))
				return e.ValueKind == JsonValueKind.String ? e.GetString() : e.ToString();
			if (type == typeof(bool))
				return e.ValueKind == JsonValueKind.True || (e.ValueKind == JsonValueKind.Number && e.GetDouble() != 0);
			if (type.IsEnum)
			{
				if (e.ValueKind == JsonValueKind.String)
					return Enum.Parse(type, e.GetString().Replace('|', ','), true);
				return Enum.ToObject(type, e.GetInt64());
			}
			if (type.IsPrimitive || type == typeof(decimal))
				return Convert.ChangeType(e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText(), type, CultureInfo.InvariantCulture);
			if (typeof(Object).IsAssignableFrom(type))
			{
				if (e.ValueKind == JsonValueKind.String)
					return Resources.Load(e.GetString(), type);
				return current;
			}
			if (e.ValueKind == JsonValueKind.Null)
				return null;
			if (type.IsArray)
			{
				Type itemType = type.GetElementType();
				List<object> items = new List<object>();
				foreach (JsonElement item in e.EnumerateArray())
					items.Add(ReadValue(item, itemType, null, depth));
				Array array = Array.CreateInstance(itemType, items.Count);
				for (int i = 0; i < items.Count; i++)
					array.SetValue(items[i], i);
				return array;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type itemType = type.GetGenericArguments()[0];
				IList list = (IList) Activator.CreateInstance(type);
				foreach (JsonElement item in e.EnumerateArray())
					list.Add(ReadValue(item, itemType, null, depth));
				return list;
			}
			if (!SerializedFields.IsSerializableType(type) || depth > 10)
				return current;
			object obj = current ?? SerializedFields.New(type);
			ReadObject(e, obj, depth);
			return obj;
		}

		#endregion // Read
	}
}
