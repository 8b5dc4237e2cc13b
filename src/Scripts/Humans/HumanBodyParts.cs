using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lorbetor.Humans
{
	/// <summary>
	/// The rigidbodies of a human's ragdoll.
	/// </summary>
	[Serializable]
	public class HumanBodyRigidbodies
	{
		public Rigidbody headRb;
		public Rigidbody backRb;
		public Rigidbody pelvisRb;
		public Rigidbody footLeftRb;
		public Rigidbody footRightRb;

		/// <summary>
		/// Adds the limbs' bodies (the feet) to the given list.
		/// </summary>
		public void GetAppendages(List<Rigidbody> outBodies)
		{
			AddIfSet(outBodies, footLeftRb);
			AddIfSet(outBodies, footRightRb);
		}

		/// <summary>
		/// Adds every body to the given list.
		/// </summary>
		public void GetAllBodies(List<Rigidbody> outBodies)
		{
			AddIfSet(outBodies, headRb);
			AddIfSet(outBodies, backRb);
			AddIfSet(outBodies, pelvisRb);
			GetAppendages(outBodies);
		}

		static private void AddIfSet(List<Rigidbody> outBodies, Rigidbody inBody)
		{
			if (inBody != null)
				outBodies.Add(inBody);
		}
	}

	/// <summary>
	/// A human's two hands.
	/// </summary>
	[Serializable]
	public class HumanHands
	{
		public HumanHand left;
		public HumanHand right;

		/// <summary>
		/// Adds both hands to the given list.
		/// </summary>
		public void GetHands(List<HumanHand> outHands)
		{
			if (left != null)
				outHands.Add(left);
			if (right != null)
				outHands.Add(right);
		}
	}

	/// <summary>
	/// The items a human carries.
	/// </summary>
	[Serializable]
	public class HumanInventory
	{
		public List<Lorbetor.Humans.HumanTypes.InventoryKey> items = new List<Lorbetor.Humans.HumanTypes.InventoryKey>();
	}
}
