// Replacement of RuleScript's RSTriggerId, written from how Lorbetor calls it.
using System;
using UnityEngine;

namespace RuleScript.Data
{
	/// <summary>
	/// Identifier of a trigger. Fields marked [RSTrigger] get theirs from the library scan
	/// (a hash of the trigger's string id), unless they were given one with CreateFromGuid.
	/// </summary>
	[Serializable]
	public struct RSTriggerId : IEquatable<RSTriggerId>
	{
		static public readonly RSTriggerId Null = default(RSTriggerId);

		[SerializeField] private int m_Value;

		public RSTriggerId(int inValue)
		{
			m_Value = inValue;
		}

		public bool IsNull { get { return m_Value == 0; } }

		/// <summary>
		/// Creates a trigger id from a GUID string.
		/// </summary>
		static public RSTriggerId CreateFromGuid(string inGuid)
		{
			byte[] bytes = new Guid(inGuid).ToByteArray();
			int value = BitConverter.ToInt32(bytes, 0) ^ BitConverter.ToInt32(bytes, 4) ^ BitConverter.ToInt32(bytes, 8) ^ BitConverter.ToInt32(bytes, 12);
			return new RSTriggerId(value == 0 ? 1 : value);
		}

		/// <summary>
		/// Creates a trigger id from a trigger's string id (32-bit FNV-1a hash).
		/// </summary>
		static public RSTriggerId CreateFromString(string inId)
		{
			if (string.IsNullOrEmpty(inId))
				return Null;

			uint hash = 2166136261;
			for (int i = 0; i < inId.Length; i++)
			{
				hash ^= inId[i];
				hash *= 16777619;
			}
			return new RSTriggerId(hash == 0 ? 1 : (int) hash);
		}

		public bool Equals(RSTriggerId inOther)
		{
			return m_Value == inOther.m_Value;
		}

		public override bool Equals(object inObj)
		{
			return inObj is RSTriggerId && Equals((RSTriggerId) inObj);
		}

		public override int GetHashCode()
		{
			return m_Value;
		}

		public override string ToString()
		{
			return m_Value == 0 ? "[null trigger]" : "[trigger " + m_Value.ToString("X8") + "]";
		}

		static public bool operator ==(RSTriggerId inA, RSTriggerId inB) { return inA.m_Value == inB.m_Value; }
		static public bool operator !=(RSTriggerId inA, RSTriggerId inB) { return inA.m_Value != inB.m_Value; }

		static public explicit operator int(RSTriggerId inId) { return inId.m_Value; }
	}
}
