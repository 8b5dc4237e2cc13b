// Replacement of the maker's Serializable.SerializableDictionary, written from how Lorbetor calls it: a dictionary that Unity and BeauData can store.
using System;
using System.Collections.Generic;
using BeauData;
using UnityEngine;

namespace Serializable
{
	[Serializable]
	public class SerializableDictionary<K, V> : ISerializedObject, ISerializationCallbackReceiver
		where K : ISerializedObject
		where V : ISerializedObject
	{
		[NonSerialized] public Dictionary<K, V> dict = new Dictionary<K, V>();

		[SerializeField] private List<K> m_Keys = new List<K>();
		[SerializeField] private List<V> m_Values = new List<V>();

		public SerializableDictionary() { }

		public SerializableDictionary(SerializableDictionary<K, V> inOther)
		{
			if (inOther != null)
				dict = new Dictionary<K, V>(inOther.dict);
		}

		public V this[K inKey]
		{
			get { return dict[inKey]; }
			set { dict[inKey] = value; }
		}

		void ISerializedObject.Serialize(Serializer ioSerializer)
		{
			if (ioSerializer.IsWriting)
				OnBeforeSerialize();
			ioSerializer.ObjectArray("keys", ref m_Keys);
			ioSerializer.ObjectArray("values", ref m_Values);
			if (ioSerializer.IsReading)
				OnAfterDeserialize();
		}

		public void OnBeforeSerialize()
		{
			m_Keys.Clear();
			m_Values.Clear();
			foreach (KeyValuePair<K, V> pair in dict)
			{
				m_Keys.Add(pair.Key);
				m_Values.Add(pair.Value);
			}
		}

		public void OnAfterDeserialize()
		{
			dict = new Dictionary<K, V>();
			int count = Math.Min(m_Keys != null ? m_Keys.Count : 0, m_Values != null ? m_Values.Count : 0);
			for (int i = 0; i < count; i++)
				dict[m_Keys[i]] = m_Values[i];
		}
	}
}
