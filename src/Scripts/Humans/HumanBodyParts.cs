/*
 * Holds the keys of the items a human carries, as a serializable list that starts empty and may
 * repeat keys.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lorbetor.Humans
{
	// HumanBodyRigidbodies and HumanHands are in src/Python/Humans/.

	/// <summary>
	/// The items a human carries.
	/// </summary>
	[Serializable]
	public class HumanInventory
	{
		public List<Lorbetor.Humans.HumanTypes.InventoryKey> items = new List<Lorbetor.Humans.HumanTypes.InventoryKey>();
	}
}
