// Replacement of BeauUtil's ColliderProxy, written from how Lorbetor calls it.
using System.Collections.Generic;
using UnityEngine;

namespace BeauUtil
{
	/// <summary>
	/// Component that counts the colliders occupying it (a collider may enter several times).
	/// ProcessOccupants, called by its owner each physics step, discards occupants
	/// that were destroyed, disabled or deactivated without leaving.
	/// </summary>
	public abstract class ColliderProxy : MonoBehaviour
	{
		private readonly Dictionary<Collider, int> m_Occupants = new Dictionary<Collider, int>();
		private readonly List<Collider> m_Discarded = new List<Collider>();

		/// <summary>Index given by the owner, to tell its proxies apart.</summary>
		public int Id { get; set; }

		/// <summary>Makes room for inCapacity occupants.</summary>
		public void EnsureOccupantCapacity(int inCapacity)
		{
			m_Occupants.EnsureCapacity(inCapacity);
		}

		/// <summary>Discards the occupants that went away without leaving.</summary>
		public void ProcessOccupants()
		{
			if (m_Occupants.Count == 0)
				return;

			foreach (var collider in m_Occupants.Keys)
			{
				if (!collider || !collider.enabled || !collider.gameObject.activeInHierarchy)
					m_Discarded.Add(collider);
			}

			for (int i = 0; i < m_Discarded.Count; ++i)
			{
				m_Occupants.Remove(m_Discarded[i]);
				OnOccupantDiscarded(m_Discarded[i]);
			}
			m_Discarded.Clear();
		}

		/// <summary>Adds one occupation by the collider. True if it was not an occupant before.</summary>
		protected bool IncrementOccupant(Collider inCollider)
		{
			if (ReferenceEquals(inCollider, null))
				return false;

			int count;
			m_Occupants.TryGetValue(inCollider, out count);
			m_Occupants[inCollider] = count + 1;
			return count == 0;
		}

		/// <summary>Removes one occupation by the collider. True if it is no longer an occupant.</summary>
		protected bool DecrementOccupant(Collider inCollider)
		{
			int count;
			if (ReferenceEquals(inCollider, null) || !m_Occupants.TryGetValue(inCollider, out count))
				return false;

			if (count <= 1)
			{
				m_Occupants.Remove(inCollider);
				return true;
			}

			m_Occupants[inCollider] = count - 1;
			return false;
		}

		/// <summary>Forgets every occupant without calling OnOccupantDiscarded.</summary>
		protected void ClearOccupants()
		{
			m_Occupants.Clear();
		}

		/// <summary>Called when an occupant is dropped because it went away without leaving.</summary>
		protected virtual void OnOccupantDiscarded(Collider inCollider) { }
	}
}
