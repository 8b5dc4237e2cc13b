// Replacement of the maker's GuidUtil.SerializableGuid, written from how Lorbetor calls it: a Guid that Unity and BeauData can store.
using System;
using BeauData;
using UnityEngine;

namespace GuidUtil
{
	[Serializable]
	public struct SerializableGuid : IEquatable<SerializableGuid>, ISerializedObject
	{
		[SerializeField] private ulong m_High;
		[SerializeField] private ulong m_Low;

		public SerializableGuid(Guid inGuid)
		{
			byte[] bytes = inGuid.ToByteArray();
			m_High = BitConverter.ToUInt64(bytes, 0);
			m_Low = BitConverter.ToUInt64(bytes, 8);
		}

		public Guid ToGuid()
		{
			byte[] bytes = new byte[16];
			BitConverter.TryWriteBytes(new Span<byte>(bytes, 0, 8), m_High);
			BitConverter.TryWriteBytes(new Span<byte>(bytes, 8, 8), m_Low);
			return new Guid(bytes);
		}

		void ISerializedObject.Serialize(Serializer ioSerializer)
		{
			Guid guid = ToGuid();
			ioSerializer.Serialize("guid", ref guid);
			if (ioSerializer.IsReading)
				this = new SerializableGuid(guid);
		}

		public bool Equals(SerializableGuid other)
		{
			return m_High == other.m_High && m_Low == other.m_Low;
		}

		public override bool Equals(object obj)
		{
			return obj is SerializableGuid && Equals((SerializableGuid) obj);
		}

		public override int GetHashCode()
		{
			return (m_High ^ m_Low).GetHashCode();
		}

		public override string ToString()
		{
			return ToGuid().ToString();
		}

		static public bool operator ==(SerializableGuid a, SerializableGuid b) { return a.Equals(b); }
		static public bool operator !=(SerializableGuid a, SerializableGuid b) { return !a.Equals(b); }

		static public implicit operator SerializableGuid(Guid inGuid) { return new SerializableGuid(inGuid); }
		static public implicit operator Guid(SerializableGuid inGuid) { return inGuid.ToGuid(); }
	}
}
