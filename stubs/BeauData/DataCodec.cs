// Replacement of BeauData's value encoding, written for running Lorbetor off the engine: how single values and types map to the data tree.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace BeauData
{
	static internal class DataCodec
	{
		private struct Codec
		{
			public Func<object, DataNode> Encode;
			public Func<DataNode, object> Decode;
		}

		static private readonly Dictionary<Type, Codec> s_Codecs = new Dictionary<Type, Codec>();
		static private readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

		static DataCodec()
		{
			Add<bool>(v => new DataNode() { Kind = DataKind.Bool, Bool = v }, n => n.AsBool());
			Add<byte>(v => IntNode(v), n => (byte) n.AsLong());
			Add<sbyte>(v => IntNode(v), n => (sbyte) n.AsLong());
			Add<short>(v => IntNode(v), n => (short) n.AsLong());
			Add<ushort>(v => IntNode(v), n => (ushort) n.AsLong());
			Add<int>(v => IntNode(v), n => (int) n.AsLong());
			Add<uint>(v => IntNode(v), n => (uint) n.AsLong());
			Add<long>(v => IntNode(v), n => n.AsLong());
			Add<ulong>(v => new DataNode() { Kind = DataKind.UInt, UInt = v }, n => n.AsULong());
			Add<char>(v => IntNode(v), n => (char) n.AsLong());
			Add<float>(v => SingleNode(v), n => (float) n.AsDouble());
			Add<double>(v => new DataNode() { Kind = DataKind.Double, Number = v }, n => n.AsDouble());
			Add<string>(v => v == null ? DataNode.Null : StringNode(v), n => n.AsString());
			Add<Guid>(v => StringNode(v.ToString("D")), n => Guid.Parse(n.AsString()));
			Add<Vector2>(v => Singles(v.x, v.y), n => { float[] f = ReadSingles(n, 2); return new Vector2(f[0], f[1]); });
			Add<Vector3>(v => Singles(v.x, v.y, v.z), n => { float[] f = ReadSingles(n, 3); return new Vector3(f[0], f[1], f[2]); });
			Add<Vector4>(v => Singles(v.x, v.y, v.z, v.w), n => { float[] f = ReadSingles(n, 4); return new Vector4(f[0], f[1], f[2], f[3]); });
			Add<Quaternion>(v => Singles(v.x, v.y, v.z, v.w), n => { float[] f = ReadSingles(n, 4); return new Quaternion(f[0], f[1], f[2], f[3]); });
			Add<Color>(v => Singles(v.r, v.g, v.b, v.a), n => { float[] f = ReadSingles(n, 4); return new Color(f[0], f[1], f[2], f[3]); });
			Add<Color32>(v => Ints(v.r, v.g, v.b, v.a), n => { long[] i = ReadInts(n, 4); return new Color32((byte) i[0], (byte) i[1], (byte) i[2], (byte) i[3]); });
			Add<Rect>(v => Singles(v.x, v.y, v.width, v.height), n => { float[] f = ReadSingles(n, 4); return new Rect(f[0], f[1], f[2], f[3]); });
			Add<Vector2Int>(v => Ints(v.x, v.y), n => { long[] i = ReadInts(n, 2); return new Vector2Int((int) i[0], (int) i[1]); });
			Add<Vector3Int>(v => Ints(v.x, v.y, v.z), n => { long[] i = ReadInts(n, 3); return new Vector3Int((int) i[0], (int) i[1], (int) i[2]); });
		}

		static private void Add<T>(Func<T, DataNode> inEncode, Func<DataNode, T> inDecode)
		{
			s_Codecs.Add(typeof(T), new Codec() { Encode = o => inEncode((T) o), Decode = n => inDecode(n) });
		}

		static public DataNode Encode<T>(T inValue)
		{
			Type type = typeof(T);
			if (type.IsEnum)
				return IntNode(Convert.ToInt64(inValue));
			Codec codec;
			if (!s_Codecs.TryGetValue(type, out codec))
				throw new NotSupportedException("Cannot serialize values of type " + type.FullName);
			return codec.Encode(inValue);
		}

		static public T Decode<T>(DataNode inNode)
		{
			Type type = typeof(T);
			if (inNode == null)
				return default(T);
			if (type.IsEnum)
				return (T) System.Enum.ToObject(type, inNode.AsLong());
			Codec codec;
			if (!s_Codecs.TryGetValue(type, out codec))
				throw new NotSupportedException("Cannot serialize values of type " + type.FullName);
			if (inNode.Kind == DataKind.Null && type.IsValueType)
				return default(T);
			return (T) codec.Decode(inNode);
		}

		static public DataNode EncodeEnum<T>(T inValue) where T : struct, System.Enum
		{
			return IntNode(Convert.ToInt64(inValue));
		}

		static public T DecodeEnum<T>(DataNode inNode) where T : struct, System.Enum
		{
			return (T) System.Enum.ToObject(typeof(T), inNode.AsLong());
		}

		#region Nodes

		static private DataNode IntNode(long inValue)
		{
			return new DataNode() { Kind = DataKind.Int, Int = inValue };
		}

		static private DataNode SingleNode(float inValue)
		{
			return new DataNode() { Kind = DataKind.Single, Number = inValue };
		}

		static private DataNode StringNode(string inValue)
		{
			return new DataNode() { Kind = DataKind.String, String = inValue };
		}

		static private DataNode Singles(params float[] inValues)
		{
			DataNode node = DataNode.NewArray();
			foreach (float value in inValues)
				node.Items.Add(SingleNode(value));
			return node;
		}

		static private DataNode Ints(params long[] inValues)
		{
			DataNode node = DataNode.NewArray();
			foreach (long value in inValues)
				node.Items.Add(IntNode(value));
			return node;
		}

		static private float[] ReadSingles(DataNode inNode, int inCount)
		{
			float[] values = new float[inCount];
			if (inNode.Kind == DataKind.Array)
			{
				for (int i = 0; i < inCount && i < inNode.Items.Count; i++)
					values[i] = (float) inNode.Items[i].AsDouble();
			}
			return values;
		}

		static private long[] ReadInts(DataNode inNode, int inCount)
		{
			long[] values = new long[inCount];
			if (inNode.Kind == DataKind.Array)
			{
				for (int i = 0; i < inCount && i < inNode.Items.Count; i++)
					values[i] = inNode.Items[i].AsLong();
			}
			return values;
		}

		#endregion // Nodes

		#region Types

		static public string TypeName(Type inType)
		{
			return inType.FullName + ", " + inType.Assembly.GetName().Name;
		}

		static public Type ResolveType(string inName)
		{
			Type type;
			lock (s_Types)
			{
				if (s_Types.TryGetValue(inName, out type))
					return type;
			}

			type = Type.GetType(inName, false);
			if (type == null)
			{
				int comma = inName.IndexOf(',');
				string fullName = comma >= 0 ? inName.Substring(0, comma) : inName;
				foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
				{
					type = assembly.GetType(fullName, false);
					if (type != null)
						break;
				}
			}
			if (type == null)
				throw new InvalidDataException("Unknown serialized type " + inName);

			lock (s_Types)
				s_Types[inName] = type;
			return type;
		}

		/// <summary>
		/// Makes an empty object of the given type to read into: through its parameterless constructor, or blank if it has none.
		/// </summary>
		static public object Create(Type inType)
		{
			if (inType.IsValueType)
				return Activator.CreateInstance(inType);
			if (inType.IsAbstract || inType.IsInterface)
				throw new InvalidDataException("Cannot create an object of abstract type " + inType.FullName);
			ConstructorInfo ctor = inType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (ctor != null)
				return ctor.Invoke(null);
			return RuntimeHelpers.GetUninitializedObject(inType);
		}

		#endregion // Types
	}
}
