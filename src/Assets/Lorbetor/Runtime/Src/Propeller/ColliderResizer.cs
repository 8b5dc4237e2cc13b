/*
 * Keeps a part's collider in step with the integer size reported by the nearest ResizerBase above
 * it. The base class finds both components while the object is edited, and at Awake it subscribes
 * the subclass's OnResize to that resizer's onResize event, which passes the old and new sizes.
 * The subclasses react in different ways. Some add the size change to a box size, a local position
 * or a local scale. The mesh variant swaps in a cached resized mesh and a rotation that are keyed
 * by absolute size. Subclasses that override Awake must call base.Awake so the subscription still
 * happens.
 */
using Filament.Utils;
using UnityEngine;
using Lorbetor.LorbetorScript;
using BeauUtil;

namespace Lorbetor
{
	public class BoxColliderResizer : ColliderResizerBase
	{
		private BoxCollider m_BoxCollider;
		protected override void Awake()
		{
			base.Awake();
			// A hard cast, so a collider that is not a BoxCollider throws here instead of failing
			// later in OnResize.
			m_BoxCollider = (BoxCollider)m_Collider;
		}

		/// <summary>
		/// Adds only the change in size, so any padding authored on the collider is kept: a size of
		/// (1.2,1,1) resized from (1,1,1) to (3,1,2) becomes (3.2,1,2).
		/// </summary>
		protected override void OnResize(Vector3Int inOldSize, Vector3Int inNewSize)
		{
			Vector3Int deltaSize = inNewSize - inOldSize;
			Vector3 size = m_BoxCollider.size;
			size += deltaSize;
			m_BoxCollider.size = size;
		}
	}

	public class ColliderPositionResizer : ColliderResizerBase
	{
		protected override void OnResize(Vector3Int inOldSize, Vector3Int inNewSize)
		{
			// Moves half of the change: growing from 2 to 4 along x shifts the object 1 unit along
			// local x.
			Vector3 deltaHalfSize = (Vector3)(inNewSize - inOldSize) * 0.5f;
			transform.localPosition += deltaHalfSize;
		}
	}

	public class MeshColliderResizer : ColliderResizerBase
	{
		private MeshCollider m_MeshCollider;
		private Mesh m_OriginalMesh;
		private MeshResizer m_MeshResizer;
		private ResizeCache m_ResizeCache;

		protected override void Awake()
		{
			base.Awake();

			// A soft cast; a mismatch only logs a warning, and m_OriginalMesh then stays unset.
			m_MeshCollider = m_Collider as MeshCollider;
			if (m_MeshCollider != null)
			{
				// Captured once, before any resize replaces sharedMesh, so every later lookup is
				// keyed by the unresized source mesh.
				m_OriginalMesh = m_MeshCollider.sharedMesh;
			}
			else
			{
				Debug.LogWarning("[MeshColliderResizer] Collider is not MeshCollider.");
			}

			m_MeshResizer = m_ResizerComp as MeshResizer;
			if (m_MeshResizer == null)
			{
				Debug.LogWarning("[MeshColliderResizer] Resizer is not MeshResizer.");
			}
		}

		protected override void OnResize(Vector3Int inOldSize, Vector3Int inNewSize)
		{
			Quaternion rotation;

			// Measured from the resizer's original size rather than from inOldSize, so the result
			// depends only on the new size and not on the steps taken to reach it.
			Vector3Int deltaSize = inNewSize - m_MeshResizer.originalSize;
			// Several sizes can collapse to one symmetric size plus a rotation, which lets them
			// share one cached mesh.
			Vector3Int symmetricSize = m_MeshResizer.GetSymmetrySize(deltaSize, out rotation);

			if (m_ResizeCache == null)
			{
				// Fetched on first resize and kept for later calls.
				m_ResizeCache = Singleton<InventoryManager>.I.resizeCache;
			}

			MeshCache cacheResult = m_ResizeCache.GetMeshCache(m_OriginalMesh);

			Mesh resultingMesh;
			// On a miss, TryGetValue leaves resultingMesh null, which sends it to the creation
			// branch below.
			cacheResult.cache.TryGetValue(symmetricSize, out resultingMesh);

			if (resultingMesh == null)
			{
				resultingMesh = m_MeshResizer.CreateResizedMesh(cacheResult, symmetricSize);
				// Stored in the per-mesh cache, so other colliders with the same source mesh and
				// size reuse this mesh.
				cacheResult.cache[symmetricSize] = resultingMesh;
			}

			m_MeshCollider.sharedMesh = resultingMesh;
			transform.localRotation = rotation;
		}
	}

	public class ScaleColliderResizer : ColliderResizerBase
	{
		// NOTE: I don't trust this, can create skewed boxes, but works nice for wedges
		protected override void OnResize(Vector3Int inOldSize, Vector3Int inNewSize)
		{
			Vector3Int deltaSize = inNewSize - inOldSize;
			Vector3 scale = transform.localScale;
			// Each unit of size change adds one unit of scale: scale (1,1,1) resized from (1,1,1)
			// to (2,1,1) becomes (2,1,1).
			scale += (Vector3)deltaSize;
			transform.localScale = scale;
		}
	}

	public abstract class ColliderResizerBase : MonoBehaviour
	{
		[SerializeField] protected Collider m_Collider;
		// NOTE: Outer part, not the resizer assinged to the collider object a.k.a. not m_Resizer
		[HideInInspector, SerializeField] protected ResizerBase m_ResizerComp;
		protected abstract void OnResize(Vector3Int inOldSize, Vector3Int inNewSize);

		/// <summary>
		/// Runs while the object is edited, so both references are filled in before play; a missing
		/// parent resizer keeps the old value instead of clearing it.
		/// </summary>
		protected virtual void OnValidate()
		{
			m_Collider = GetComponent<Collider>();

			ResizerBase resizer = BeauUtil.UnityHelper.GetComponentInParent<ResizerBase>(this, true);

			if (resizer != null)
			{
				m_ResizerComp = resizer;
			}
		}

		protected virtual void Awake()
		{
			if (m_ResizerComp != null)
			{
				// Without this subscription none of the subclasses' OnResize overrides ever run.
				m_ResizerComp.onResize += OnResize;
			}
		}
	}
}
