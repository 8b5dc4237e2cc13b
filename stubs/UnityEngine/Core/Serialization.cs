// The stand-in engine's serialization rules (which fields Unity serializes) and Instantiate's cloning of objects and hierarchies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class SerializedFields
	{
		static private readonly Dictionary<Type, FieldInfo[]> s_Cache = new Dictionary<Type, FieldInfo[]>();
		static private readonly Assembly s_Stubs = typeof(Object).Assembly;

		/// <summary>The fields that Unity would serialize on this type, base types first; on the stand-in's own types, every field.</summary>
		static public FieldInfo[] Of(Type type)
		{
			FieldInfo[] fields;
			if (s_Cache.TryGetValue(type, out fields))
				return fields;
			List<Type> chain = new List<Type>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour)
				&& t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Transform) && t != typeof(ValueType); t = t.BaseType)
				chain.Insert(0, t);
			List<FieldInfo> list = new List<FieldInfo>();
			foreach (Type t in chain)
			{
				bool stub = t.Assembly == s_Stubs && typeof(Object).IsAssignableFrom(t);
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsNotSerialized && !stub)
						continue;
					if (stub || ((f.IsPublic || f.IsDefined(typeof(SerializeField), false) || f.IsDefined(typeof(SerializeReference), false)) && !f.IsInitOnly))
						list.Add(f);
				}
			}
			fields = list.ToArray();
			s_Cache[type] = fields;
			return fields;
		}

		static public bool IsSerializableType(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
				return true;
			if (t.IsArray)
				return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return IsSerializableType(t.GetGenericArguments()[0]);
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || t.IsGenericTypeDefinition)
				return false;
			return t.IsSerializable || (t.IsValueType && t.Namespace != null && t.Namespace.StartsWith("UnityEngine"));
		}

		/// <summary>Gives null serialized fields the values Unity's serializer would: empty strings, arrays and lists, new [Serializable] objects.</summary>
		static public void FillDefaults(object obj, int depth = 0)
		{
			if (depth > 7)
				return;
			foreach (FieldInfo f in Of(obj.GetType()))
			{
				Type t = f.FieldType;
				if (f.GetValue(obj) != null || typeof(Object).IsAssignableFrom(t) || f.DeclaringType.Assembly == s_Stubs || !IsSerializableType(t))
					continue;
				object value;
				if (t == typeof(string))
					value = string.Empty;
				else if (t.IsArray)
					value = Array.CreateInstance(t.GetElementType(), 0);
				else if (t.IsValueType || t.IsPrimitive || t.IsEnum)
					continue;
				else
				{
					value = New(t);
					if (!(value is IList))
						FillDefaults(value, depth + 1);
				}
				f.SetValue(obj, value);
			}
		}

		static public object New(Type t)
		{
			if (t.IsValueType)
				return Activator.CreateInstance(t);
			ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
		}
	}

	/// <summary>Instantiate: clones an object, or a GameObject hierarchy with its components' serialized fields, re-pointing references inside the clone to the clone.</summary>
	internal static class Cloner
	{
		static public Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
		{
			if (original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject go = original as GameObject ?? (original as Component)?.gameObject;
			if (go == null)
				return CloneAsset(original);

			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject clone = CloneTree(go, map);
			clone.name = go.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> kv in new List<KeyValuePair<Object, Object>>(map))
			{
				if (kv.Key is Component && !(kv.Key is Transform))
				{
					if (kv.Key is ISerializationCallbackReceiver before)
						before.OnBeforeSerialize();
					CopyFields(kv.Key, kv.Value, map);
					if (kv.Value is ISerializationCallbackReceiver after)
						after.OnAfterDeserialize();
				}
			}

			Transform t = clone.transform;
			if (parent != null)
			{
				t.m_Parent = parent;
				parent.m_Children.Add(t);
				if (worldSpace && !position.HasValue)
				{
					t.position = go.transform.position;
					t.rotation = go.transform.rotation;
				}
			}
			else
			{
				StandIn.AddRoot(clone, null);
			}
			if (position.HasValue)
				t.position = position.Value;
			if (rotation.HasValue)
				t.rotation = rotation.Value;
			clone.RefreshTree();
			return map[original];
		}

		static private GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
		{
			Transform srcT = source.transform;
			Transform t = (Transform) Activator.CreateInstance(srcT.GetType(), true);
			GameObject go = new GameObject(source.name, t, false);
			go.m_ActiveSelf = source.m_ActiveSelf;
			go.layer = source.layer;
			go.tag = source.tag;
			go.isStatic = source.isStatic;
			go.hideFlags = source.hideFlags;
			map[source] = go;
			map[srcT] = t;
			t.m_LocalPosition = srcT.m_LocalPosition;
			t.m_LocalRotation = srcT.m_LocalRotation;
			t.m_LocalScale = srcT.m_LocalScale;
			if (srcT is RectTransform)
				CopyFields(srcT, t, map);
			foreach (Component c in source.m_Components)
			{
				if (c is Transform || c.m_Destroyed)
					continue;
				Component copy = (Component) Activator.CreateInstance(c.GetType(), true);
				if (c is Behaviour b)
					((Behaviour) copy).SetEnabledSilently(b.enabled);
				go.AttachComponent(copy);
				map[c] = copy;
			}
			foreach (Transform child in srcT.m_Children)
			{
				GameObject childClone = CloneTree(child.gameObject, map);
				childClone.m_Transform.m_Parent = t;
				t.m_Children.Add(childClone.m_Transform);
			}
			return go;
		}

		static private Object CloneAsset(Object original)
		{
			Object copy = (Object) SerializedFields.New(original.GetType());
			copy.name = original.name + "(Clone)";
			CopyFields(original, copy, null);
			if (copy is ScriptableObject so)
				so.Load();
			return copy;
		}

		static public void CopyFields(object source, object target, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in SerializedFields.Of(source.GetType()))
			{
				bool stub = f.DeclaringType.Assembly == typeof(Object).Assembly;
				object value;
				if (CloneValue(f.GetValue(source), f.FieldType, map, 0, stub, out value))
					f.SetValue(target, value);
			}
		}

		static private bool CloneValue(object value, Type declared, Dictionary<Object, Object> map, int depth, bool keepUnserializable, out object result)
		{
			result = value;
			if (value == null)
				return true;
			if (value is Object obj)
			{
				Object mapped;
				if (map != null && map.TryGetValue(obj, out mapped))
					result = mapped;
				return true;
			}
			Type t = value.GetType();
			if (t.IsPrimitive || t.IsEnum || value is string || value is decimal)
				return true;
			if (!SerializedFields.IsSerializableType(t) || depth > 10)
				return keepUnserializable;
			if (t.IsArray)
			{
				Array src = (Array) value;
				Array dst = Array.CreateInstance(t.GetElementType(), src.Length);
				for (int i = 0; i < src.Length; i++)
				{
					object item;
					if (CloneValue(src.GetValue(i), t.GetElementType(), map, depth + 1, keepUnserializable, out item))
						dst.SetValue(item, i);
				}
				result = dst;
				return true;
			}
			if (value is IList list && t.IsGenericType)
			{
				IList dst = (IList) Activator.CreateInstance(t);
				Type itemType = t.GetGenericArguments()[0];
				foreach (object srcItem in list)
				{
					object item;
					CloneValue(srcItem, itemType, map, depth + 1, keepUnserializable, out item);
					dst.Add(item);
				}
				result = dst;
				return true;
			}
			object copy = t.IsValueType ? value : SerializedFields.New(t);
			foreach (FieldInfo f in SerializedFields.Of(t))
			{
				object fieldValue;
				if (CloneValue(f.GetValue(value), f.FieldType, map, depth + 1, keepUnserializable, out fieldValue))
					f.SetValue(copy, fieldValue);
			}
			result = copy;
			return true;
		}
	}
}
