/*
 * Keeps a list of registered rigidbodies and marks each one captured when its collider enters this
 * zone's trigger, or lost when it leaves. It raises onCapture or onLost for each change. Bodies
 * never added through AddTarget are ignored by the trigger callbacks. Contains and IsCaptured look
 * up the list by reference.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lorbetor {
	[Obsolete()]
	[RequireComponent(typeof(BoxCollider))]
	public class CaptureZone : MonoBehaviour {
		struct Target {
			public Rigidbody rigidbody;
			public bool captured;
		}


		List<Target> m_Targets = new List<Target>();
		[SerializeField, HideInInspector]
		BoxCollider m_BoxCollider;

		public delegate void EventDelegate(CaptureZone inZone,Rigidbody inTarget);
		public event EventDelegate onCapture;
		public event EventDelegate onLost;

		public int captureCount {
			get; private set;
		}

		private void OnValidate() {
			m_BoxCollider = GetComponent<BoxCollider>();
		}

		/// <summary>
		/// Duplicate adds are ignored, and new entries start uncaptured.
		/// </summary>
		public void AddTarget(Rigidbody inTarget ) {
			int index = IndexOf(inTarget);
			if(index == -1) {
				m_Targets.Add(new Target() {
					rigidbody = inTarget
				});
			}
		}
		/// <summary>
		/// Removing a target raises no onLost, even if the target was captured.
		/// </summary>
		public void RemoveTarget(Rigidbody inTarget) {
			int index = IndexOf(inTarget);
			if (index != -1) {
				m_Targets.RemoveAt(index);
			}
		}

		public void ClearTargets() {
			m_Targets.Clear();
		}

		private void OnTriggerEnter(Collider inCollider) {
			Rigidbody attachedRigidbody = inCollider.attachedRigidbody;
			int index = IndexOf(inCollider.attachedRigidbody);
			// Only a registered target with a live attached rigidbody is marked captured.
			if(index != -1 && attachedRigidbody) {
				var target = m_Targets[index];

				target.captured = true;
				// Target is a struct, so the changed copy must be written back into the list or
				// the flag would be lost.
				m_Targets[index] = target;

				if (onCapture != null) {
					onCapture(this, attachedRigidbody);
				}
			}
		}

		private void OnTriggerExit(Collider inCollider) {
			Rigidbody attachedRigidbody = inCollider.attachedRigidbody;
			int index = IndexOf(attachedRigidbody);
			if (index != -1) {
				var target = m_Targets[index];

				target.captured = false;
				m_Targets[index] = target;

				if (onLost != null) {
					onLost(this, attachedRigidbody);
				}
			}
		}

		/// <summary>
		/// Linear search by reference that returns the first match, or -1 when there is none.
		/// </summary>
		private int IndexOf(Rigidbody inTarget) {
			for (int i = 0; i < m_Targets.Count ; i++) {
				if(m_Targets[i].rigidbody == inTarget) {
					return i;
				}
			}

			return -1;
		}

		public bool Contains(Rigidbody inTarget) {
			int index = IndexOf(inTarget);
			return index != -1;
		}

		/// <summary>
		/// Returns false both for unregistered bodies and for registered ones outside the zone.
		/// </summary>
		public bool IsCaptured(Rigidbody inTarget) {
			int index = IndexOf(inTarget);
			return index > -1 && m_Targets[index].captured;
		}
	}
}
