// Replacement of BeauUtil's CollisionListener, written from how Lorbetor calls it.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace BeauUtil
{
	/// <summary>
	/// Forwards the collision messages its GameObject receives to events, while enabled.
	/// With occupant tracking on, a collider that goes away while touching raises onCollisionCancel
	/// (found by ProcessOccupants).
	/// </summary>
	public class CollisionListener : ColliderProxy
	{
		[Serializable] public class CollisionEvent : UnityEvent<Collision> { }
		[Serializable] public class ColliderEvent : UnityEvent<Collider> { }

		[SerializeField] private CollisionEvent m_OnCollisionEnter = new CollisionEvent();
		[SerializeField] private CollisionEvent m_OnCollisionExit = new CollisionEvent();
		[SerializeField] private ColliderEvent m_OnCollisionCancel = new ColliderEvent();
		[SerializeField] private bool m_TrackOccupants = false;

		public CollisionEvent onCollisionEnter { get { return m_OnCollisionEnter; } }
		public CollisionEvent onCollisionExit { get { return m_OnCollisionExit; } }
		public ColliderEvent onCollisionCancel { get { return m_OnCollisionCancel; } }

		/// <summary>Sets whether occupants are tracked (needed for onCollisionCancel).</summary>
		public void SetOccupantTracking(bool inbTrack)
		{
			if (m_TrackOccupants == inbTrack)
				return;
			m_TrackOccupants = inbTrack;
			if (!inbTrack)
				ClearOccupants();
		}

		private void OnCollisionEnter(Collision inCollision)
		{
			if (!isActiveAndEnabled)
				return;

			if (m_TrackOccupants)
				IncrementOccupant(inCollision.collider);
			m_OnCollisionEnter.Invoke(inCollision);
		}

		private void OnCollisionExit(Collision inCollision)
		{
			if (!isActiveAndEnabled)
				return;

			if (m_TrackOccupants && !DecrementOccupant(inCollision.collider))
				return;
			m_OnCollisionExit.Invoke(inCollision);
		}

		private void OnDisable()
		{
			ClearOccupants();
		}

		protected override void OnOccupantDiscarded(Collider inCollider)
		{
			m_OnCollisionCancel.Invoke(inCollider);
		}
	}
}
