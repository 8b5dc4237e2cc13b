// Replacement of BeauData's storage, written for running Lorbetor off the engine: a tree of values, written as a compact binary, gzipped binary or XML.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace BeauData
{
	internal enum DataKind : byte
	{
		Null,
		Bool,
		Int,
		UInt,
		Single,
		Double,
		String,
		Bytes,
		Array,
		Object,
	}

	/// <summary>
	/// One value in the tree. Objects keep their fields in order and may repeat a key; reading takes each field once.
	/// </summary>
	internal sealed class DataNode
	{
		public DataKind Kind;
		public bool Bool;
		public long Int;
		public ulong UInt;
		public double Number;
		public string String;
		public byte[] Bytes;
		public List<DataNode> Items;
		public List<KeyValuePair<string, DataNode>> Fields;
		private List<bool> m_Taken;

		static public readonly DataNode Null = new DataNode() { Kind = DataKind.Null };

		static public DataNode NewArray() { return new DataNode() { Kind = DataKind.Array, Items = new List<DataNode>() }; }
		static public DataNode NewObject() { return new DataNode() { Kind = DataKind.Object, Fields = new List<KeyValuePair<string, DataNode>>() }; }

		public void Add(string inKey, DataNode inValue)
		{
			Fields.Add(new KeyValuePair<string, DataNode>(inKey, inValue));
		}

		/// <summary>
		/// Returns the first field with the given key not yet taken, and takes it.
		/// </summary>
		public DataNode Take(string inKey)
		{
			if (Fields == null)
				return null;
			if (m_Taken == null)
				m_Taken = new List<bool>(new bool[Fields.Count]);
			for (int i = 0; i < Fields.Count; i++)
			{
				if (!m_Taken[i] && Fields[i].Key == inKey)
				{
					m_Taken[i] = true;
					return Fields[i].Value;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the first field with the given key, without taking it.
		/// </summary>
		public DataNode Peek(string inKey)
		{
			if (Fields == null)
				return null;
			for (int i = 0; i < Fields.Count; i++)
			{
				if (Fields[i].Key == inKey)
					return Fields[i].Value;
			}
			return null;
		}

		#region Values

		public long AsLong()
		{
			switch (Kind)
			{
				case DataKind.Bool: return Bool ? 1 : 0;
				case DataKind.Int: return Int;
				case DataKind.UInt: return unchecked((long) UInt);
				case DataKind.Single:
				case DataKind.Double: return (long) Number;
				case DataKind.String: return long.Parse(String, CultureInfo.InvariantCulture);
				default: return 0;
			}
		}

		public ulong AsULong()
		{
			switch (Kind)
			{
				case DataKind.UInt: return UInt;
				case DataKind.String: return ulong.Parse(String, CultureInfo.InvariantCulture);
				case DataKind.Single:
				case DataKind.Double: return (ulong) Number;
				default: return unchecked((ulong) AsLong());
			}
		}

		public double AsDouble()
		{
			switch (Kind)
			{
				case DataKind.Single:
				case DataKind.Double: return Number;
				case DataKind.UInt: return UInt;
				case DataKind.String: return double.Parse(String, CultureInfo.InvariantCulture);
				default: return AsLong();
			}
		}

		public bool AsBool()
		{
			switch (Kind)
			{
				case DataKind.Bool: return Bool;
				case DataKind.String: return bool.Parse(String);
				default: return AsLong() != 0;
			}
		}

		public string AsString()
		{
			switch (Kind)
			{
				case DataKind.Null: return null;
				case DataKind.String: return String;
				case DataKind.Bool: return Bool ? "true" : "false";
				case DataKind.Int: return Int.ToString(CultureInfo.InvariantCulture);
				case DataKind.UInt: return UInt.ToString(CultureInfo.InvariantCulture);
				case DataKind.Single: return ((float) Number).ToString("R", CultureInfo.InvariantCulture);
				case DataKind.Double: return Number.ToString("R", CultureInfo.InvariantCulture);
				case DataKind.Bytes: return Convert.ToBase64String(Bytes);
				default: return string.Empty;
			}
		}

		public byte[] AsBytes()
		{
			switch (Kind)
			{
				case DataKind.Null: return null;
				case DataKind.Bytes: return Bytes;
				case DataKind.String: return Convert.FromBase64String(String);
				case DataKind.Array:
					byte[] bytes = new byte[Items.Count];
					for (int i = 0; i < bytes.Length; i++)
						bytes[i] = (byte) Items[i].AsLong();
					return bytes;
				default: return null;
			}
		}

		#endregion // Values

		#region Binary

		static private readonly byte[] BinaryMagic = { (byte) 'B', (byte) 'D', (byte) 'T', 1 };

		static public bool IsBinary(byte[] inBytes)
		{
			if (inBytes.Length < BinaryMagic.Length)
				return false;
			for (int i = 0; i < BinaryMagic.Length; i++)
			{
				if (inBytes[i] != BinaryMagic[i])
					return false;
			}
			return true;
		}

		public void WriteBinary(Stream inStream)
		{
			using (BinaryWriter writer = new BinaryWriter(inStream, Encoding.UTF8, true))
			{
				writer.Write(BinaryMagic);
				WriteBinary(writer, this);
			}
		}

		static private void WriteBinary(BinaryWriter inWriter, DataNode inNode)
		{
			inWriter.Write((byte) inNode.Kind);
			switch (inNode.Kind)
			{
				case DataKind.Bool: inWriter.Write(inNode.Bool); break;
				case DataKind.Int: inWriter.Write7BitEncodedInt64(inNode.Int); break;
				case DataKind.UInt: inWriter.Write7BitEncodedInt64(unchecked((long) inNode.UInt)); break;
				case DataKind.Single: inWriter.Write((float) inNode.Number); break;
				case DataKind.Double: inWriter.Write(inNode.Number); break;
				case DataKind.String: inWriter.Write(inNode.String); break;
				case DataKind.Bytes:
					inWriter.Write7BitEncodedInt(inNode.Bytes.Length);
					inWriter.Write(inNode.Bytes);
					break;
				case DataKind.Array:
					inWriter.Write7BitEncodedInt(inNode.Items.Count);
					foreach (DataNode item in inNode.Items)
						WriteBinary(inWriter, item);
					break;
				case DataKind.Object:
					inWriter.Write7BitEncodedInt(inNode.Fields.Count);
					foreach (KeyValuePair<string, DataNode> field in inNode.Fields)
					{
						inWriter.Write(field.Key);
						WriteBinary(inWriter, field.Value);
					}
					break;
			}
		}

		static public DataNode ReadBinary(byte[] inBytes)
		{
			using (MemoryStream stream = new MemoryStream(inBytes, BinaryMagic.Length, inBytes.Length - BinaryMagic.Length))
			using (BinaryReader reader = new BinaryReader(stream, Encoding.UTF8))
			{
				return ReadBinary(reader);
			}
		}

		static private DataNode ReadBinary(BinaryReader inReader)
		{
			DataKind kind = (DataKind) inReader.ReadByte();
			DataNode node = new DataNode() { Kind = kind };
			switch (kind)
			{
				case DataKind.Null: return Null;
				case DataKind.Bool: node.Bool = inReader.ReadBoolean(); break;
				case DataKind.Int: node.Int = inReader.Read7BitEncodedInt64(); break;
				case DataKind.UInt: node.UInt = unchecked((ulong) inReader.Read7BitEncodedInt64()); break;
				case DataKind.Single: node.Number = inReader.ReadSingle(); break;
				case DataKind.Double: node.Number = inReader.ReadDouble(); break;
				case DataKind.String: node.String = inReader.ReadString(); break;
				case DataKind.Bytes: node.Bytes = inReader.ReadBytes(inReader.Read7BitEncodedInt()); break;
				case DataKind.Array:
				{
					int count = inReader.Read7BitEncodedInt();
					node.Items = new List<DataNode>(count);
					for (int i = 0; i < count; i++)
						node.Items.Add(ReadBinary(inReader));
					break;
				}
				case DataKind.Object:
				{
					int count = inReader.Read7BitEncodedInt();
					node.Fields = new List<KeyValuePair<string, DataNode>>(count);
					for (int i = 0; i < count; i++)
					{
						string key = inReader.ReadString();
						node.Fields.Add(new KeyValuePair<string, DataNode>(key, ReadBinary(inReader)));
					}
					break;
				}
				default:
					throw new InvalidDataException("Unknown data kind " + kind);
			}
			return node;
		}

		#endregion // Binary

		#region Xml

		// Each value is an element named after its kind; a field's key is its "key" attribute.

		public void WriteXml(Stream inStream, bool inbPretty)
		{
			XmlWriterSettings settings = new XmlWriterSettings() { Indent = inbPretty, Encoding = new UTF8Encoding(false), CloseOutput = false };
			using (XmlWriter writer = XmlWriter.Create(inStream, settings))
			{
				writer.WriteStartDocument();
				WriteXml(writer, null, this);
				writer.WriteEndDocument();
			}
		}

		static private void WriteXml(XmlWriter inWriter, string inKey, DataNode inNode)
		{
			inWriter.WriteStartElement(inNode.Kind.ToString().ToLowerInvariant());
			if (inKey != null)
				inWriter.WriteAttributeString("key", inKey);
			switch (inNode.Kind)
			{
				case DataKind.Null:
					break;
				case DataKind.Array:
					foreach (DataNode item in inNode.Items)
						WriteXml(inWriter, null, item);
					break;
				case DataKind.Object:
					foreach (KeyValuePair<string, DataNode> field in inNode.Fields)
						WriteXml(inWriter, field.Key, field.Value);
					break;
				default:
					inWriter.WriteString(inNode.AsString());
					break;
			}
			inWriter.WriteEndElement();
		}

		static public DataNode ReadXml(byte[] inBytes)
		{
			XmlDocument doc = new XmlDocument() { PreserveWhitespace = true };
			using (MemoryStream stream = new MemoryStream(inBytes))
				doc.Load(stream);
			return ReadXml(doc.DocumentElement);
		}

		static private DataNode ReadXml(XmlElement inElement)
		{
			DataKind kind;
			if (!Enum.TryParse(inElement.Name, true, out kind))
				throw new InvalidDataException("Unknown data element " + inElement.Name);
			DataNode node = new DataNode() { Kind = kind };
			string text = inElement.InnerText;
			switch (kind)
			{
				case DataKind.Null: return Null;
				case DataKind.Bool: node.Bool = bool.Parse(text); break;
				case DataKind.Int: node.Int = long.Parse(text, CultureInfo.InvariantCulture); break;
				case DataKind.UInt: node.UInt = ulong.Parse(text, CultureInfo.InvariantCulture); break;
				case DataKind.Single: node.Number = float.Parse(text, CultureInfo.InvariantCulture); break;
				case DataKind.Double: node.Number = double.Parse(text, CultureInfo.InvariantCulture); break;
				case DataKind.String: node.String = text; break;
				case DataKind.Bytes: node.Bytes = Convert.FromBase64String(text); break;
				case DataKind.Array:
					node.Items = new List<DataNode>();
					foreach (XmlNode child in inElement.ChildNodes)
					{
						if (child is XmlElement)
							node.Items.Add(ReadXml((XmlElement) child));
					}
					break;
				case DataKind.Object:
					node.Fields = new List<KeyValuePair<string, DataNode>>();
					foreach (XmlNode child in inElement.ChildNodes)
					{
						XmlElement element = child as XmlElement;
						if (element != null)
							node.Add(element.GetAttribute("key"), ReadXml(element));
					}
					break;
			}
			return node;
		}

		#endregion // Xml
	}
}
