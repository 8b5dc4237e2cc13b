/*
 * Keeps one registered instance per part type in a static table, hides itself outside VR play, and
 * broadcasts messages when it spawns and when it is trashed. Awake registers only the first
 * instance seen for a type, and OnDestroy removes the entry only when it still points to this
 * instance. Trashing deactivates and unparents the object, re-enables its grabbable and any
 * shrinkable, and broadcasts Trash for listeners.
 */
using System.Collections.Generic;
using BeauCast;
using RuleScript;
using UnityEngine;

namespace Lorbetor {
	[RequireComponent(typeof(Part))]
	public class SingletonPart : MonoBehaviour, ITrashable {

		#region Types

		static public class Message {
			static public readonly MsgType<SingletonPart> Spawn = MsgType.Declare<SingletonPart>("SingletonPart.Spawn").Immediate().Force();
			static public readonly MsgType<SingletonPart> Trash = MsgType.Declare<SingletonPart>("SingletonPart.Trash").Immediate().Force();
		}

		#endregion // Types

		#region Inspector

		[SerializeField, HideInInspector]
		private GrabbableBase m_Grabbable = null;

		[SerializeField, HideInInspector]
		private Shrinkable m_Shrinkable = null;

		[SerializeField, HideInInspector]
		private Part m_Part = null;

		#endregion // Inspector

		private Messenger m_Messenger;

		/// <summary>
		/// Static, so every instance shares it. Keys come from partType, which reads m_Part, so
		/// that reference must be set before Awake.
		/// </summary>
		static private Dictionary<PartType, SingletonPart> m_Singletons = new Dictionary<PartType, SingletonPart>(8);

		static public SingletonPart GetActive(PartType inType) {
			SingletonPart part;
			if(m_Singletons.TryGetValue(inType, out part)) {
				return part;
			}

			return null;
		}

		static public IEnumerable<SingletonPart> GetAllActive() {
			return m_Singletons.Values;
		}

		#region Accessors

		public PartType partType {
			get { return m_Part.partType; }
		}

		public GrabbableBase grabbable {
			get { return m_Grabbable; }
		}

		public Part part {
			get { return m_Part; }
		}

		#endregion // Accessors

		/// <summary>
		/// Registers itself as the active singleton for its part type,
		/// disables itself if we're in PC mode or the VR player is inactive.
		/// </summary>
		private void Awake() {
			m_Messenger = Messenger.Require(this);

			SingletonPart existing;
			// A later instance of the same type is not registered, and GetActive keeps returning
			// the first one.
			if(!m_Singletons.TryGetValue(partType, out existing)) {
				m_Singletons.Add(partType, this);
			}

			// Registration happens first, so a hidden part still appears in the table. Because the
			// object is deactivated here, Start and its Spawn broadcast wait until something
			// activates it.
			if(Platform.mode == PlatformMode.Desktop || !PlayerManager.vrPlayer.gameObject.activeSelf) {
				gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Initially spawns in the SingletonParts.
		/// </summary>
		private void Start() {
			OnSpawn();
		}

		private void OnDestroy() {
			SingletonPart existing;
			// The identity test keeps a second instance's destruction from removing the registered
			// one.
			if(m_Singletons != null && m_Singletons.TryGetValue(partType, out existing) && existing == this) {
				m_Singletons.Remove(partType);
			}
		}

		/// <summary>
		/// Broadcast the spawning of the singleton to the machine editor.
		/// </summary>
		public void OnSpawn() {
			m_Messenger.Broadcast(Message.Spawn, this);
		}

		#region ITrashable

		bool ITrashable.isTrashable { get { return true; } }
		Vector3 ITrashable.trashAnchor { get { return Vector3.zero; } }

		/// <summary>
		/// Trash re-enables the grabbable, so it is off only between these two calls.
		/// </summary>
		void ITrashable.OnWillTrash() {
			m_Grabbable.enabled = false;		// Set the grabbable state to off.
		}

		/// <summary>
		/// Upon a trash event, the singleton part will retrieve and store itself back in the coffin.
		/// </summary>
		void ITrashable.Trash() {
			gameObject.SetActive(false);		// Set the gameObject state to off.
			transform.SetParent(null, true);	// Disassociate it with any SnapZones.

			m_Grabbable.enabled = true;			// Set the grabbable state to true.

			// Some singleton parts don't have a shrinkable component.
			if (m_Shrinkable)
			{
				m_Shrinkable.Clear(); // Clear the shrinkable transform reference.
				m_Shrinkable.enabled = true; // Set the shrinkable state to true.
			}

			// Broadcast the trash event to RSPlayerInventory.
			m_Messenger.Broadcast(Message.Trash, this);
		}

		#endregion // ITrashable

	}
}
