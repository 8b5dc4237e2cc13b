// Replacement of RuleScript's RSGroupId, written from how Lorbetor calls it.
using System;
using UnityEngine;

namespace RuleScript.Data
{
	/// <summary>
	/// Identifier of a group of entities.
	/// </summary>
	[Serializable]
	public struct RSGroupId : IEquatable<RSGroupId>
	{
		static public readonly RSGroupId Null = default(RSGroupId);

		[SerializeField] private int m_Value;

		public RSGroupId(int inValue)
		{
			m_Value = inValue;
		}

		public bool Equals(RSGroupId inOther)
		{
			return m_Value == inOther.m_Value;
		}

		public override bool Equals(object inObj)
		{
			return inObj is RSGroupId && Equals((RSGroupId) inObj);
		}

		public override int GetHashCode()
		{
			return m_Value;
		}

		public override string ToString()
		{
			return m_Value == 0 ? "[null group]" : "[group " + m_Value.ToString() + "]";
		}

		static public bool operator ==(RSGroupId inA, RSGroupId inB) { return inA.m_Value == inB.m_Value; }
		static public bool operator !=(RSGroupId inA, RSGroupId inB) { return inA.m_Value != inB.m_Value; }

		static public explicit operator int(RSGroupId inId) { return inId.m_Value; }
	}
}
