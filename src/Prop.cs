/*
 * Describes a placed prop by holding serialized references to its metadata, renderers, colliders,
 * rigidbody managers and LOD group, and exposes them as read-only properties and through
 * IRenderedEntity. Init assigns the runtime id, and optionally the metadata, and Awake records the
 * starting transform. Option-typed fields are read through TryGetValue, so an absent value gives
 * an empty sequence or false instead of a list. After each deserialization, the single-valued
 * fields of m_OldRBManagerOption are converted once into the list-based m_RigidbodyManagerRefs.
 */
using Algebraic;
using Lorbetor.ColorSampling.Types;
using Lorbetor.Materials;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Serialization;

namespace Lorbetor {
	public class Prop : MonoBehaviour, IRenderedEntity, IRuntimeData, ISerializationCallbackReceiver {
		/// <summary>
		/// Set only through Init, so it is zero until one of the overloads runs.
		/// </summary>
		[SerializeField, ReadOnly]
		uint m_RuntimeID = 0;
		[SerializeField, HideInInspector]
		Highlightable m_Highlightable = null;

		[SerializeField, HideInInspector]
		protected ResizerBase m_ResizerComp;
		/// <summary>
		/// When this is null, metadata returns m_DefaultMetadata instead, but hashId reads this
		/// field alone and returns 0.
		/// </summary>
		[SerializeField, Tooltip("If Metadata is null a default metadata (assinged on metadata validation will be used)")]
		PropMetadata m_Metadata = null;
		[SerializeField, ReadOnly]
		PropMetadata m_DefaultMetadata = null;
		[SerializeField]
		PropType m_PropType = PropType.None;
		[SerializeField]
		RSEntityOption m_RsEntityManager = null;
		[SerializeField, HideInInspector, FormerlySerializedAs("m_RigidbodyManager")]
		RigidBodyManagerOption m_OldRBManagerOption = default(RigidBodyManagerOption);
		[SerializeField]
		RigidBodyManagerRefsOption m_RigidbodyManagerRefs = null;
		[SerializeField]
		OtherRenderersOption m_OtherRenderers = null;
		[SerializeField]
		LorbetorMaterialOption m_LorbetorRenderers = null;
		[SerializeField]
		List<Collider> m_ColliderList = null;
		[SerializeField]
		ImpactInfo m_ImpactInfo = default(ImpactInfo);
		[SerializeField]
		LODGroupOption m_LODGroupManager = null;
		[SerializeField, ReadOnly]
		Bounds m_VisualBounds = default(Bounds);
		/// <summary>
		/// These fields are private and not marked for serialization, so Unity does not save them;
		/// both stay zero until Awake runs.
		/// </summary>
		Vector3 m_OriginalScale = Vector3.zero;
		Vector3 m_OriginalPosition = Vector3.zero;

		/// <summary>
		/// Enumeration of prop types.
		/// </summary>
		public PropType propType { get { return m_PropType; } }

		/// <summary>
		/// Prop ID.
		/// </summary>
		public int hashId { get { return (object)m_Metadata == null ? 0 : m_Metadata.hashId; } }

		/// <summary>
		/// Runtime ID.
		/// </summary>
		public uint runtimeId { get { return m_RuntimeID; } }

		/// <summary>
		/// Highlightable component.
		/// </summary>
		public Highlightable highlightable { get { return m_Highlightable; } }

		/// <summary>
		/// Resizer component.
		/// </summary>
		public ResizerBase resizer { get { return m_ResizerComp; } }

		/// <summary>
		/// Prop metadata.
		/// </summary>
		public PropMetadata metadata { get { return m_Metadata == null ? m_DefaultMetadata : m_Metadata; } }

		/// <summary>
		/// RSEntity managed list.
		/// </summary>
		public RSEntityOption RSEntity { get { return m_RsEntityManager; } }

		/// <summary>
		/// Managed Rigidbodies and properties.
		/// </summary>
		public RigidBodyManagerRefsOption RigidBodyManager { get { return m_RigidbodyManagerRefs; } }

		public OtherRenderersOption OtherRenderers { get { return m_OtherRenderers; } }

		public LorbetorMaterialOption LorbetorRenderers { get { return m_LorbetorRenderers; } }

		public List<Collider> ColliderList { get { return m_ColliderList; } }

		public ImpactInfo ImpactInfo { get { return m_ImpactInfo; } }

		public LODGroupOption LODGroupManger { get { return m_LODGroupManager; } }

		public Vector3 originalScale { get { return m_OriginalScale; } }
		public Vector3 originalPosition { get { return m_OriginalPosition; } }

		RenderedEntityType IRenderedEntity.typ { get { return RenderedEntityType.Prop; } }
		/// <summary>
		/// An Option without a value gives an empty sequence, so callers can enumerate without
		/// checking first.
		/// </summary>
		IEnumerable<LorbetorMaterialRenderer> IRenderedEntity.lorbetorRenderers => m_LorbetorRenderers.TryGetValue(out var list) ? list : Enumerable.Empty<LorbetorMaterialRenderer>();
		IEnumerable<Renderer> IRenderedEntity.otherRenderers => m_OtherRenderers.TryGetValue(out var list) ? list : Enumerable.Empty<Renderer>();

		/// <summary>
		/// Initializes the prop.
		/// </summary>
		public void Init(uint inRuntimeID, PropMetadata inMetadata) {
			// This overload replaces any metadata set in the inspector, while the single-argument
			// overload keeps it.
			m_Metadata = inMetadata;
			m_RuntimeID = inRuntimeID;
		}

		public void Init(uint inRuntimeID) {
			m_RuntimeID = inRuntimeID;
		}

		void Awake() {
			// Scale is read in local space and position in world space, so any code that restores
			// them must use the matching space.
			m_OriginalScale = transform.localScale;    //pull when awake
			m_OriginalPosition = transform.position;
		}

		/// <summary>
		/// Bounds of the prop.
		/// </summary>
		public Bounds bounds {
			// With a resizer, the bounds are rebuilt from its size and centred on the origin;
			// without one, the serialized m_VisualBounds is returned unchanged. Example: a size of
			// (2,1,4) gives min (-1,-0.5,-2) and max (1,0.5,2).
			get
			{
				if (m_ResizerComp != null)
				{
					return new Bounds(Vector3.zero, (Vector3)m_ResizerComp.size);
				}
				return m_VisualBounds;
			}
		}

		/// <summary>
		/// Returns true if the prop has a reference to the given renderer.
		/// </summary>
		public bool HasReferenceTo(Renderer inRenderer) {
			// Returns false both when the Option holds no list and when the list lacks the
			// renderer.
			return m_OtherRenderers.TryGetValue(out var renderers) && renderers.Contains(inRenderer);
		}

		/// <summary>
		/// Returns true if the prop has a reference to the given LorbetorMaterialRenderer.
		/// </summary>
		public bool HasReferenceTo(LorbetorMaterialRenderer inRenderer) {
			return m_LorbetorRenderers.TryGetValue(out var renderers) && renderers.Contains(inRenderer);
		}


		/// <summary>
		/// Tries to retrieve the sprite renderer for the prop.
		/// </summary>
		/// <param name="outSprite">Is there a sprite renderer?</param>
		/// <returns>True if there is a sprite renderer associated with the prop, false otherwise.</returns>
		public bool TryGetSpriteRenderer(out SpriteRenderer outSprite) {
			outSprite = null;
			// The first SpriteRenderer in list order wins, and outSprite stays null whenever false
			// is returned.
			if (m_OtherRenderers.TryGetValue(out var otherRenderers))
			{
				foreach (var otherRenderer in otherRenderers)
				{
					if (otherRenderer is SpriteRenderer)
					{
						outSprite = (SpriteRenderer)otherRenderer;
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Enables/disables colliders for the prop.
		/// </summary>
		public void EnableColliders(bool inValue) {
			foreach (Collider collider in m_ColliderList) {
				collider.enabled = inValue;
			}
		}

		//This has no functionality, it simply converts the original single RigidBodyManager into the new list of rigidbody RigidBodyManager
		private void UpgradeRigidBodyManagers() {
			// This runs on every deserialization, and isMigrated is stored in the serialized
			// option itself, so once converted data has been saved, later loads return here and
			// leave m_RigidbodyManagerRefs as it is.
			if (m_OldRBManagerOption.isMigrated) {
				return;
			}

			m_OldRBManagerOption.isMigrated = true;

			//Make a RigidBodyManager and migrate all props to it
			var rbData = new RigidBodyManagerRefsOption.Refs() {
				joints = m_OldRBManagerOption.joints,
				liveRbs = m_OldRBManagerOption.liveRBs,
				destructibleObjs = AsList(m_OldRBManagerOption.destructibleObj),
				humanHands = AsList(m_OldRBManagerOption.humanHand),
				pieces = AsList(m_OldRBManagerOption.pieces)
			};

			// Joints and live bodies carry over as they are, while each single destructible
			// object, hand and piece becomes a one-element list; the new option holds a value
			// exactly when the old one did.
			m_RigidbodyManagerRefs = new RigidBodyManagerRefsOption(rbData, isSome: m_OldRBManagerOption.m_IsSome);
		}

		void ISerializationCallbackReceiver.OnBeforeSerialize() { }

		void ISerializationCallbackReceiver.OnAfterDeserialize() {
			//Do data migrations
			UpgradeRigidBodyManagers();
		}

		internal static List<T> AsList<T>(T inValue) {
			// Casting to object forces a plain reference check that skips any overloaded equality.
			// Null gives null rather than an empty list, so an unset reference stays unset.
			// Example: a single piece p becomes [p].
			if ((object)inValue == null) {
				return null;
			}
			List<T> list = new List<T>();
			list.Add(inValue);
			return list;
		}
	}
}
