// Replacement of RuleScript's RSEntityId, written from how Lorbetor calls it.
using System;
using BeauData;
using UnityEngine;

namespace RuleScript.Data
{
	/// <summary>
	/// Identifier of an entity within its scene.
	/// </summary>
	[Serializable]
	public struct RSEntityId : IEquatable<RSEntityId>, ISerializedObject
	{
		static public readonly RSEntityId Null = default(RSEntityId);

		[SerializeField] private int m_Value;

		public RSEntityId(int inValue)
		{
			m_Value = inValue;
		}

		public bool IsNull { get { return m_Value == 0; } }

		#region Overrides

		public bool Equals(RSEntityId inOther)
		{
			return m_Value == inOther.m_Value;
		}

		public override bool Equals(object inObj)
		{
			return inObj is RSEntityId && Equals((RSEntityId) inObj);
		}

		public override int GetHashCode()
		{
			return m_Value;
		}

		public override string ToString()
		{
			return m_Value == 0 ? "[null entity]" : "[entity " + m_Value.ToString() + "]";
		}

		static public bool operator ==(RSEntityId inA, RSEntityId inB) { return inA.m_Value == inB.m_Value; }
		static public bool operator !=(RSEntityId inA, RSEntityId inB) { return inA.m_Value != inB.m_Value; }

		static public explicit operator int(RSEntityId inId) { return inId.m_Value; }

		#endregion // Overrides

		void ISerializedObject.Serialize(Serializer ioSerializer)
		{
			ioSerializer.Serialize("value", ref m_Value);
		}
	}
}
