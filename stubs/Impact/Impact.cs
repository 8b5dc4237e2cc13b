// Replacement of the Impact asset's components and structs that Lorbetor's copied Impact files use, written from how Lorbetor calls them.
using System.Collections.Generic;
using UnityEngine;

namespace Impact
{
	/// <summary>A bit mask of material tags.</summary>
	public struct ImpactTagMask
	{
		public int Value;
		public ImpactTagMask(int value) { Value = value; }
	}

	/// <summary>A velocity at a contact point.</summary>
	public struct VelocityData
	{
		public Vector3 LinearVelocity;
		public Vector3 AngularVelocity;
	}
}

namespace Impact.Materials
{
	/// <summary>How much of a material makes up an object at a point.</summary>
	public struct ImpactMaterialComposition
	{
		public float CompositionValue;
	}
}

namespace Impact.Objects
{
	public class ImpactObjectRigidbody : MonoBehaviour { }
	public class ImpactObjectRigidbodyChild : MonoBehaviour { }
}

namespace Impact.Triggers
{
	/// <summary>Plays collision interactions, except with the rigidbodies it is told to ignore.</summary>
	public abstract class ImpactTriggerBase : MonoBehaviour
	{
		private readonly HashSet<Rigidbody> m_Ignored = new HashSet<Rigidbody>();

		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}

		public void AddIgnoredRB(Rigidbody inRigidbody) { m_Ignored.Add(inRigidbody); }
		public void RemoveIgnoredRB(Rigidbody inRigidbody) { m_Ignored.Remove(inRigidbody); }
		public void ClearIgnoredRB() { m_Ignored.Clear(); }
		public bool IsIgnored(Rigidbody inRigidbody) { return m_Ignored.Contains(inRigidbody); }
	}

	/// <summary>
	/// Both triggers are empty in this stub. Unlike Impact's, they play nothing on a collision,
	/// slide or roll.
	/// </summary>
	public class ImpactCollisionTrigger3D : ImpactTriggerBase { }
	public class ImpactSlideAndRollTrigger3D : ImpactTriggerBase { }
}
