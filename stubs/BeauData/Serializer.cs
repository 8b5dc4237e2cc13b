// Replacement of BeauData's Serializer, written from how Lorbetor calls it: keyed, versioned reading and writing of ISerializedObjects to files.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace BeauData
{
	/// <summary>
	/// Reads or writes one tree of objects. An ISerializedObject calls the same members either way;
	/// IsReading tells which, and ObjectVersion is the version its data was written with.
	/// </summary>
	public sealed class Serializer
	{
		public enum Format
		{
			AutoDetect,
			Binary,
			GZIP,
			XML,
		}

		private const string TypeKey = "$type";
		private const string VersionKey = "$version";

		private struct Scope
		{
			public DataNode Node;
			public ushort Version;
		}

		private readonly bool m_Reading;
		private readonly Stack<Scope> m_Scopes = new Stack<Scope>();

		private Serializer(bool inbReading)
		{
			m_Reading = inbReading;
		}

		public bool IsReading { get { return m_Reading; } }
		public bool IsWriting { get { return !m_Reading; } }

		/// <summary>
		/// Version of the object being serialized: its ISerializedVersion.Version when writing, the version it was written with when reading.
		/// </summary>
		public ushort ObjectVersion { get { return m_Scopes.Count > 0 ? m_Scopes.Peek().Version : (ushort) 0; } }

		private DataNode Current { get { return m_Scopes.Peek().Node; } }

		#region Values

		public void Serialize(string inKey, ref bool ioData, bool inDefault = default(bool)) { Value(inKey, ref ioData, inDefault); }
		public void Serialize(string inKey, ref byte ioData, byte inDefault = default(byte)) { Value(inKey, ref ioData, inDefault); }
		public void Serialize(string inKey, ref sbyte ioData, sbyte inDefault = default(sbyte)) { Value(inKey, ref ioData, inDefault); }
		public void Serialize(string inKey, ref short ioData, short inDefault = default(short)) { Value(inKey, ref ioData, inDefault); }
		public void Serialize(string inKey, ref ushort ioData, ushort inDefault = default(ushort)) { Value(inKey, ref ioData, inDefault); }
		public void Serialize(string inKey, ref int ioData, int inDefault = default(int)) { Value(inKey, ref ioData, inDefault); }
		public void Serialize(string inKey, ref uint ioData, uint inDefault = default(uint)) { Value(inKey, ref ioData, inDefault); }
		public void Serialize(string inKey, ref long ioData, long inDefault = default(long)) { Value(inKey, ref ioData, inDefault); }
		public void Serialize(string inKey, ref ulong ioData, ulong inDefault = default(ulong)) { Value(inKey, ref ioData, inDefault); }
		public void Serialize(string inKey, ref float ioData, float inDefault = default(float)) { Value(inKey, ref ioData, inDefault); }
		public void Serialize(string inKey, ref double ioData, double inDefault = default(double)) { Value(inKey, ref ioData, inDefault); }
		public void Serialize(string inKey, ref char ioData, char inDefault = default(char)) { Value(inKey, ref ioData, inDefault); }
		public void Serialize(string inKey, ref string ioData, string inDefault = null) { Value(inKey, ref ioData, inDefault); }
		public void Serialize(string inKey, ref Guid ioData, Guid inDefault = default(Guid)) { Value(inKey, ref ioData, inDefault); }
		public void Serialize(string inKey, ref Vector2 ioData, Vector2 inDefault = default(Vector2)) { Value(inKey, ref ioData, inDefault); }
		public void Serialize(string inKey, ref Vector3 ioData, Vector3 inDefault = default(Vector3)) { Value(inKey, ref ioData, inDefault); }
		public void Serialize(string inKey, ref Vector4 ioData, Vector4 inDefault = default(Vector4)) { Value(inKey, ref ioData, inDefault); }
		public void Serialize(string inKey, ref Quaternion ioData, Quaternion inDefault = default(Quaternion)) { Value(inKey, ref ioData, inDefault); }
		public void Serialize(string inKey, ref Color ioData, Color inDefault = default(Color)) { Value(inKey, ref ioData, inDefault); }
		public void Serialize(string inKey, ref Color32 ioData, Color32 inDefault = default(Color32)) { Value(inKey, ref ioData, inDefault); }
		public void Serialize(string inKey, ref Rect ioData, Rect inDefault = default(Rect)) { Value(inKey, ref ioData, inDefault); }
		public void Serialize(string inKey, ref Vector2Int ioData, Vector2Int inDefault = default(Vector2Int)) { Value(inKey, ref ioData, inDefault); }
		public void Serialize(string inKey, ref Vector3Int ioData, Vector3Int inDefault = default(Vector3Int)) { Value(inKey, ref ioData, inDefault); }

		public void Enum<T>(string inKey, ref T ioData, T inDefault = default(T)) where T : struct, System.Enum
		{
			if (m_Reading)
			{
				DataNode node = Current.Take(inKey);
				ioData = node == null ? inDefault : DataCodec.DecodeEnum<T>(node);
			}
			else
			{
				Current.Add(inKey, DataCodec.EncodeEnum(ioData));
			}
		}

		public void Binary(string inKey, ref byte[] ioData)
		{
			if (m_Reading)
			{
				DataNode node = Current.Take(inKey);
				if (node != null)
					ioData = node.AsBytes();
			}
			else
			{
				Current.Add(inKey, ioData == null ? DataNode.Null : new DataNode() { Kind = DataKind.Bytes, Bytes = ioData });
			}
		}

		private void Value<T>(string inKey, ref T ioData, T inDefault)
		{
			if (m_Reading)
			{
				DataNode node = Current.Take(inKey);
				ioData = node == null ? inDefault : DataCodec.Decode<T>(node);
			}
			else
			{
				Current.Add(inKey, DataCodec.Encode(ioData));
			}
		}

		#endregion // Values

		/// <summary>
		/// Reading: takes the node stored under the key. False when there is none (the value stays as it is)
		/// or when null was stored (the value becomes null).
		/// </summary>
		private bool TakeStored<T>(string inKey, ref T ioData, out DataNode outNode) where T : class
		{
			outNode = Current.Take(inKey);
			if (outNode == null)
				return false;
			if (outNode.Kind == DataKind.Null)
			{
				ioData = null;
				return false;
			}
			return true;
		}

		#region Collections of values

		public void Array<T>(string inKey, ref List<T> ioData)
		{
			if (m_Reading)
			{
				DataNode node;
				if (!TakeStored(inKey, ref ioData, out node))
					return;
				List<T> list = ioData ?? new List<T>();
				list.Clear();
				foreach (DataNode item in ItemsOf(node))
					list.Add(DataCodec.Decode<T>(item));
				ioData = list;
			}
			else
			{
				Current.Add(inKey, ioData == null ? DataNode.Null : EncodeItems(ioData));
			}
		}

		public void Array<T>(string inKey, ref T[] ioData)
		{
			if (m_Reading)
			{
				DataNode node;
				if (!TakeStored(inKey, ref ioData, out node))
					return;
				if (typeof(T) == typeof(byte) && node.Kind == DataKind.Bytes)
				{
					ioData = (T[]) (object) node.Bytes;
					return;
				}
				List<DataNode> items = ItemsOf(node);
				T[] array = new T[items.Count];
				for (int i = 0; i < array.Length; i++)
					array[i] = DataCodec.Decode<T>(items[i]);
				ioData = array;
			}
			else
			{
				Current.Add(inKey, ioData == null ? DataNode.Null : EncodeItems(ioData));
			}
		}

		public void Set<T>(string inKey, ref HashSet<T> ioData)
		{
			if (m_Reading)
			{
				DataNode node;
				if (!TakeStored(inKey, ref ioData, out node))
					return;
				HashSet<T> set = ioData ?? new HashSet<T>();
				set.Clear();
				foreach (DataNode item in ItemsOf(node))
					set.Add(DataCodec.Decode<T>(item));
				ioData = set;
			}
			else
			{
				Current.Add(inKey, ioData == null ? DataNode.Null : EncodeItems(ioData));
			}
		}

		public void EnumSet<T>(string inKey, ref HashSet<T> ioData) where T : struct, System.Enum
		{
			Set(inKey, ref ioData);
		}

		/// <summary>
		/// A list of int-sized values (ids wrapping an int), written as their ints.
		/// </summary>
		public void Int32ProxyArray<T>(string inKey, ref List<T> ioData) where T : struct
		{
			if (Unsafe.SizeOf<T>() != sizeof(int))
				throw new ArgumentException(typeof(T).Name + " is not the size of an int");
			if (m_Reading)
			{
				DataNode node;
				if (!TakeStored(inKey, ref ioData, out node))
					return;
				List<T> list = ioData ?? new List<T>();
				list.Clear();
				foreach (DataNode item in ItemsOf(node))
				{
					int value = (int) item.AsLong();
					list.Add(Unsafe.As<int, T>(ref value));
				}
				ioData = list;
			}
			else
			{
				if (ioData == null)
				{
					Current.Add(inKey, DataNode.Null);
					return;
				}
				DataNode array = DataNode.NewArray();
				for (int i = 0; i < ioData.Count; i++)
				{
					T item = ioData[i];
					array.Items.Add(new DataNode() { Kind = DataKind.Int, Int = Unsafe.As<T, int>(ref item) });
				}
				Current.Add(inKey, array);
			}
		}

		static private DataNode EncodeItems<T>(IEnumerable<T> inItems)
		{
			DataNode array = DataNode.NewArray();
			foreach (T item in inItems)
				array.Items.Add(DataCodec.Encode(item));
			return array;
		}

		static private List<DataNode> ItemsOf(DataNode inNode)
		{
			if (inNode.Kind == DataKind.Array)
				return inNode.Items;
			if (inNode.Kind == DataKind.Bytes)
			{
				List<DataNode> items = new List<DataNode>(inNode.Bytes.Length);
				foreach (byte b in inNode.Bytes)
					items.Add(new DataNode() { Kind = DataKind.Int, Int = b });
				return items;
			}
			throw new InvalidDataException("Expected an array, found " + inNode.Kind);
		}

		#endregion // Collections of values

		#region Objects

		public void Object<T>(string inKey, ref T ioData) where T : ISerializedObject
		{
			if (m_Reading)
			{
				DataNode node = Current.Take(inKey);
				if (node != null)
					ReadObject(node, ref ioData);
			}
			else
			{
				Current.Add(inKey, WriteObject(ref ioData));
			}
		}

		public void ObjectArray<T>(string inKey, ref List<T> ioData) where T : ISerializedObject
		{
			if (m_Reading)
			{
				DataNode node;
				if (!TakeStored(inKey, ref ioData, out node))
					return;
				List<T> list = ioData ?? new List<T>();
				list.Clear();
				foreach (DataNode item in ItemsOf(node))
				{
					T value = default(T);
					ReadObject(item, ref value);
					list.Add(value);
				}
				ioData = list;
			}
			else
			{
				if (ioData == null)
				{
					Current.Add(inKey, DataNode.Null);
					return;
				}
				DataNode array = DataNode.NewArray();
				for (int i = 0; i < ioData.Count; i++)
				{
					T item = ioData[i];
					array.Items.Add(WriteObject(ref item));
				}
				Current.Add(inKey, array);
			}
		}

		public void ObjectArray<T>(string inKey, ref T[] ioData) where T : ISerializedObject
		{
			if (m_Reading)
			{
				DataNode node;
				if (!TakeStored(inKey, ref ioData, out node))
					return;
				List<DataNode> items = ItemsOf(node);
				T[] array = new T[items.Count];
				for (int i = 0; i < array.Length; i++)
					ReadObject(items[i], ref array[i]);
				ioData = array;
			}
			else
			{
				if (ioData == null)
				{
					Current.Add(inKey, DataNode.Null);
					return;
				}
				DataNode array = DataNode.NewArray();
				for (int i = 0; i < ioData.Length; i++)
					array.Items.Add(WriteObject(ref ioData[i]));
				Current.Add(inKey, array);
			}
		}

		/// <summary>
		/// A dictionary from values (ints, strings ...) to objects.
		/// </summary>
		public void ObjectMap<K, V>(string inKey, ref Dictionary<K, V> ioData) where V : ISerializedObject
		{
			if (m_Reading)
			{
				DataNode node;
				if (!TakeStored(inKey, ref ioData, out node))
					return;
				Dictionary<K, V> map = ioData ?? new Dictionary<K, V>();
				map.Clear();
				foreach (DataNode entry in ItemsOf(node))
				{
					K key = DataCodec.Decode<K>(entry.Peek("key"));
					V value = default(V);
					DataNode valueNode = entry.Peek("value");
					if (valueNode != null)
						ReadObject(valueNode, ref value);
					map[key] = value;
				}
				ioData = map;
			}
			else
			{
				if (ioData == null)
				{
					Current.Add(inKey, DataNode.Null);
					return;
				}
				DataNode array = DataNode.NewArray();
				foreach (KeyValuePair<K, V> pair in ioData)
				{
					V value = pair.Value;
					DataNode entry = DataNode.NewObject();
					entry.Add("key", DataCodec.Encode(pair.Key));
					entry.Add("value", WriteObject(ref value));
					array.Items.Add(entry);
				}
				Current.Add(inKey, array);
			}
		}

		private DataNode WriteObject<T>(ref T ioData) where T : ISerializedObject
		{
			if (ioData == null)
				return DataNode.Null;

			DataNode node = DataNode.NewObject();
			Type type = ioData.GetType();
			if (type != typeof(T))
				node.Add(TypeKey, new DataNode() { Kind = DataKind.String, String = DataCodec.TypeName(type) });
			ushort version = 1;
			ISerializedVersion versioned = ioData as ISerializedVersion;
			if (versioned != null)
			{
				version = versioned.Version;
				node.Add(VersionKey, new DataNode() { Kind = DataKind.Int, Int = version });
			}

			m_Scopes.Push(new Scope() { Node = node, Version = version });
			try
			{
				ioData.Serialize(this);
			}
			finally
			{
				m_Scopes.Pop();
			}
			return node;
		}

		private void ReadObject<T>(DataNode inNode, ref T ioData) where T : ISerializedObject
		{
			if (inNode.Kind == DataKind.Null)
			{
				ioData = default(T);
				return;
			}
			if (inNode.Kind != DataKind.Object)
				throw new InvalidDataException("Expected an object for " + typeof(T).Name + ", found " + inNode.Kind);

			Type type = typeof(T);
			DataNode typeNode = inNode.Peek(TypeKey);
			if (typeNode != null)
				type = DataCodec.ResolveType(typeNode.AsString());
			DataNode versionNode = inNode.Peek(VersionKey);
			ushort version = versionNode != null ? (ushort) versionNode.AsLong() : (ushort) 1;

			m_Scopes.Push(new Scope() { Node = inNode, Version = version });
			try
			{
				if (type == typeof(T) && type.IsValueType)
				{
					T value = default(T);
					value.Serialize(this);
					ioData = value;
				}
				else
				{
					ISerializedObject obj = (ISerializedObject) DataCodec.Create(type);
					obj.Serialize(this);
					ioData = (T) obj;
				}
			}
			finally
			{
				m_Scopes.Pop();
			}
		}

		#endregion // Objects

		#region Files

		/// <summary>
		/// Reads an object from a file; the file's own bytes tell its format. Returns false if the file is missing or cannot be read.
		/// </summary>
		static public bool ReadFile<T>(ref T ioObject, string inPath, Format inFormat = Format.AutoDetect, object inContext = null) where T : ISerializedObject
		{
			if (!File.Exists(inPath))
				return false;
			try
			{
				DataNode root = Decode(File.ReadAllBytes(inPath));
				Serializer reader = new Serializer(true);
				reader.ReadObject(root, ref ioObject);
				return true;
			}
			catch (Exception e)
			{
				Debug.LogError("[Serializer] Unable to read " + typeof(T).Name + " from " + inPath + ": " + e.Message);
				return false;
			}
		}

		/// <summary>
		/// Writes an object to a file in the given format; AutoDetect picks it from the file's extension (.xml, .gz, else binary).
		/// </summary>
		static public bool WriteFile<T>(T inObject, string inPath, OutputOptions inOptions = OutputOptions.None, Format inFormat = Format.AutoDetect, object inContext = null) where T : ISerializedObject
		{
			try
			{
				Serializer writer = new Serializer(false);
				DataNode root = writer.WriteObject(ref inObject);
				if (inFormat == Format.AutoDetect)
					inFormat = FormatForPath(inPath);

				string directory = Path.GetDirectoryName(inPath);
				if (!string.IsNullOrEmpty(directory))
					Directory.CreateDirectory(directory);
				using (FileStream stream = File.Create(inPath))
					Encode(root, stream, inFormat, inOptions);
				return true;
			}
			catch (Exception e)
			{
				Debug.LogError("[Serializer] Unable to write " + typeof(T).Name + " to " + inPath + ": " + e.Message);
				return false;
			}
		}

		static private Format FormatForPath(string inPath)
		{
			string ext = Path.GetExtension(inPath).ToLowerInvariant();
			if (ext == ".xml")
				return Format.XML;
			if (ext == ".gz" || ext == ".gzip")
				return Format.GZIP;
			return Format.Binary;
		}

		static private void Encode(DataNode inRoot, Stream inStream, Format inFormat, OutputOptions inOptions)
		{
			switch (inFormat)
			{
				case Format.XML:
					inRoot.WriteXml(inStream, inOptions == OutputOptions.PrettyPrint);
					break;
				case Format.GZIP:
					using (GZipStream zip = new GZipStream(inStream, CompressionLevel.Optimal, true))
						inRoot.WriteBinary(zip);
					break;
				default:
					inRoot.WriteBinary(inStream);
					break;
			}
		}

		static private DataNode Decode(byte[] inBytes)
		{
			if (inBytes.Length >= 2 && inBytes[0] == 0x1F && inBytes[1] == 0x8B)
			{
				using (MemoryStream unzipped = new MemoryStream())
				{
					using (GZipStream zip = new GZipStream(new MemoryStream(inBytes), CompressionMode.Decompress))
						zip.CopyTo(unzipped);
					inBytes = unzipped.ToArray();
				}
			}
			if (DataNode.IsBinary(inBytes))
				return DataNode.ReadBinary(inBytes);
			return DataNode.ReadXml(inBytes);
		}

		#endregion // Files
	}
}
