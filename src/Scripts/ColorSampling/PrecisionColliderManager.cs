/*
 * Builds temporary mesh colliders that match an entity's visible renderers, so a ray can tell
 * which renderer it hit. AllocateColliderForEntity creates these colliders once per entity per
 * round. It bakes skinned meshes and emulates sprites into pooled meshes, and records each
 * collider with its entity, renderer and optional material. RayCastForEntity casts against the
 * scene, sorts hits nearest first and returns the first one on the requested entity.
 * FreeCollidersForEndOfFrame returns every collider and borrowed mesh to its pool and forgets the
 * tracked entities, so it must run before the next round of allocations. WarmPool can fill both
 * pools over several frames while reporting progress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Algebraic;
using BeauPools;
using BeauRoutine;
using Filament.Utils;
using Lorbetor.ColorSampling.Types;
using Lorbetor.Materials;
using UnityEngine;

namespace Lorbetor.ColorSampling
{
	public class PrecisionColliderManager
	{
		[Serializable]
		public struct Config
		{
			/// <summary>
			/// This sets the size of the reused hit buffer; hits beyond it are not seen.
			/// </summary>
			public int maxHitCount;
			public float castDistance;
			[Layer]
			public int queryLayer;
			public int colliderPoolCapacity;
			public int meshPoolCapacity;

			public static Config Default()
			{
				return new Config
				{
					maxHitCount = 12,
					castDistance = 200,
					queryLayer = -1,
					colliderPoolCapacity = 16,
					meshPoolCapacity = 16,
				};
			}
		}

		public class RaycastHitDistanceComparer : IComparer<RaycastHit>
		{
			public int Compare(RaycastHit x, RaycastHit y)
			{
				return Comparer<float>.Default.Compare(x.distance, y.distance);
			}
		}

		public struct HitData
		{
			public RaycastHit outHitInfo;
			public MeshCollider hitCollider;
			public QuickOption<LorbetorMaterial> materialOption;
			public Renderer renderer;
		}

		private struct LiveCollider
		{
			public RenderedEntityId entityId;
			public MeshCollider collider;
			public QuickOption<LorbetorMaterial> materialOption;
			public Renderer targetRenderer;
			/// <summary>
			/// This is set only when the mesh came from m_MeshPool (skinned or sprite renderers),
			/// so only those meshes are cleared and freed. Meshes from MeshRenderers stay with
			/// their filters.
			/// </summary>
			public QuickOption<Mesh> borrowedMesh;
		}

		private DynamicPool<Mesh> m_MeshPool;
		private PrefabPool<MeshCollider> m_ColliderPool;
		private HashSet<RenderedEntityId> m_TrackedEntities = new HashSet<RenderedEntityId>();
		/// <summary>
		/// Keyed by collider, so a raycast hit maps straight back to its entity, renderer and
		/// material.
		/// </summary>
		private Dictionary<MeshCollider, LiveCollider> m_LiveColliders = new Dictionary<MeshCollider, LiveCollider>();
		private RaycastHitDistanceComparer m_DistanceComparer = new RaycastHitDistanceComparer();
		private Config m_Config;
		private RaycastHit[] m_RayCastHitArray;
		private Transform m_LivePoolRoot;

		public PrecisionColliderManager(Config inConfig, MeshCollider inColliderPrefab, Transform inFreePoolRoot,
			Transform inLivePoolRoot)
		{
			m_Config = inConfig;
			m_RayCastHitArray = new RaycastHit[m_Config.maxHitCount];
			m_LivePoolRoot = inLivePoolRoot;
			m_MeshPool = new DynamicPool<Mesh>(m_Config.meshPoolCapacity, Pool.DefaultConstructor<Mesh>());
			m_ColliderPool = new PrefabPool<MeshCollider>(inConfig.colliderPoolCapacity, inColliderPrefab,
				inFreePoolRoot, inLivePoolRoot);
		}


		public IEnumerator WarmPool(Future<bool> future, float start, float end)
		{
			int colliderCapacity = m_Config.colliderPoolCapacity;
			int meshCapacity = m_Config.meshPoolCapacity;
			// Both pools share one progress range. For example, with 16 colliders and 16 meshes
			// the total is 32: the first collider reports lerp(start, end, 1/32) and the last mesh
			// reports end.
			int totalCapacity = colliderCapacity + meshCapacity;

			yield return Async.For(0, colliderCapacity, i =>
			{
				m_ColliderPool.Prewarm(i + 1);
				future.SetProgress(Mathf.Lerp(start, end, ((float)(i + 1) / totalCapacity)));
			});

			yield return Async.For(0, meshCapacity, i =>
			{
				m_MeshPool.Prewarm(i + 1);
				// The mesh phase is offset by the collider count, so progress keeps rising from
				// where the collider phase stopped.
				future.SetProgress(Mathf.Lerp(start, end, ((float)(i + 1 + colliderCapacity) / totalCapacity)));
			});

			future.SetProgress(end);
		}

		private bool GetColliderFromRenderer(Renderer inRenderer, out MeshCollider outCollider,
			out QuickOption<Mesh> outBorrowedMesh)
		{
			if (inRenderer is MeshRenderer)
			{
				if (inRenderer.TryGetComponent(out MeshFilter mesh))
				{
					// A MeshRenderer gets a collider only when its mesh is readable; otherwise
					// nothing is allocated and the result is false.
					if (mesh.mesh.isReadable)
					{
						outCollider = m_ColliderPool.Alloc(inRenderer.transform.position, inRenderer.transform.rotation, true);
						outCollider.sharedMesh = mesh.mesh;
						Vector3 scale = inRenderer.transform.lossyScale;

						// Scale is divided by the live root's scale so the world size matches the
						// renderer under that root; for example, a renderer scale of 2 under a
						// root of 0.5 gives a local scale of 4.
						outCollider.transform.localScale = new Vector3(
							scale.x / m_LivePoolRoot.lossyScale.x, scale.y / m_LivePoolRoot.lossyScale.y,
							scale.z / m_LivePoolRoot.lossyScale.z);
						outCollider.enabled = true;
						outBorrowedMesh = QuickOption.Empty<Mesh>();
						return true;
					}
					else
					{
						outCollider = null;
						outBorrowedMesh = QuickOption.Empty<Mesh>();
						return false;
					}
				}

				outCollider = null;
				outBorrowedMesh = QuickOption.Empty<Mesh>();
				return false;
			}
			else if (inRenderer is SkinnedMeshRenderer)
			{
				// BakeMesh takes a snapshot of the current pose into a pooled mesh, so the
				// collider matches this frame's deformation.
				Mesh mesh = m_MeshPool.Alloc();
				((SkinnedMeshRenderer)inRenderer).BakeMesh(mesh);

				outCollider = m_ColliderPool.Alloc(inRenderer.transform.position, inRenderer.transform.rotation, true);
				outCollider.sharedMesh = mesh;
				Vector3 scale = inRenderer.transform.lossyScale;

				outCollider.transform.localScale = new Vector3(scale.x / m_LivePoolRoot.lossyScale.x,
					scale.y / m_LivePoolRoot.lossyScale.y, scale.z / m_LivePoolRoot.lossyScale.z);

				outCollider.enabled = true;
				outBorrowedMesh = new QuickOption<Mesh>(mesh);
				return true;
			}
			else if (inRenderer is SpriteRenderer)
			{
				Mesh mesh = m_MeshPool.Alloc();
				// The sprite's shape is written into a pooled mesh so it can back a mesh collider.
				UnityHelper.EmulateSpriteWithMesh(((SpriteRenderer)inRenderer).sprite, mesh);
				outCollider = m_ColliderPool.Alloc(inRenderer.transform.position, inRenderer.transform.rotation, true);
				Vector3 scale = inRenderer.transform.lossyScale;

				outCollider.transform.localScale = new Vector3(scale.x / m_LivePoolRoot.lossyScale.x,
					scale.y / m_LivePoolRoot.lossyScale.y, scale.z / m_LivePoolRoot.lossyScale.z);
				outCollider.sharedMesh = mesh;
				outCollider.enabled = true;
				outBorrowedMesh = new QuickOption<Mesh>(mesh);

				return true;
			}

			// Any other renderer type gets no collider.
			outCollider = null;
			outBorrowedMesh = QuickOption.Empty<Mesh>();
			return false;
		}

		public void AllocateColliderForEntity(IRenderedEntity inEntity)
		{
			RenderedEntityId id = new RenderedEntityId()
			{
				runtimeId = inEntity.runtimeId,
				typ = inEntity.typ
			};

			// The id combines runtimeId and typ. A second call for the same entity before the next
			// free does nothing.
			if (!m_TrackedEntities.Contains(id))
			{
				m_TrackedEntities.Add(id);
				foreach (LorbetorMaterialRenderer matRenderer in inEntity.lorbetorRenderers)
				{
					foreach (Renderer renderer in matRenderer.renderers)
					{
						// A material renderer needs to be active, enabled and backed by a material
						// with a current definition.
						if (renderer.gameObject.activeInHierarchy && renderer.enabled)
						{
							if (matRenderer.lorbetorMaterial?.currentDefinition != null &&
							    GetColliderFromRenderer(renderer, out MeshCollider collider, out var borrow))
							{
								LiveCollider live = new LiveCollider()
								{
									entityId = id,
									materialOption = new QuickOption<LorbetorMaterial>(matRenderer.lorbetorMaterial),
									collider = collider,
									borrowedMesh = borrow,
									targetRenderer = renderer,
								};

								m_LiveColliders.Add(collider, live);
							}
						}
					}
				}

				// These renderers carry no material, so any hit on their colliders is accepted by
				// RayCastForEntity.
				foreach (Renderer outRenderer in inEntity.otherRenderers)
				{
					if (outRenderer.enabled && GetColliderFromRenderer(outRenderer, out MeshCollider collider,
						    out var borrow))
					{
						LiveCollider live = new LiveCollider()
						{
							entityId = id,
							materialOption = QuickOption.Empty<LorbetorMaterial>(),
							collider = collider,
							borrowedMesh = borrow,
							targetRenderer = outRenderer,
						};
						m_LiveColliders.Add(collider, live);
					}
				}
			}
		}


		public bool RayCastForEntity(Ray inRay, RenderedEntityId inTargetId, out HitData outHitData)
		{
			// A negative queryLayer selects all layers; for example, layer 8 gives the mask 1 << 8
			// = 256.
			int hitCount = Physics.RaycastNonAlloc(inRay, m_RayCastHitArray, m_Config.castDistance,
				m_Config.queryLayer < 0 ? Physics.AllLayers : 1 << m_Config.queryLayer,
				QueryTriggerInteraction.Ignore);
			// RaycastNonAlloc returns hits in no set order, so only the first hitCount entries are
			// sorted by distance.
			Array.Sort(m_RayCastHitArray, 0, hitCount, m_DistanceComparer);
			for (int i = 0; i < hitCount; i++)
			{
				RaycastHit hit = m_RayCastHitArray[i];
				// Hits on colliders not made here are passed over, not treated as blockers, so
				// only the target's own geometry decides the result.
				if (hit.collider is MeshCollider &&
				    m_LiveColliders.TryGetValue((MeshCollider)hit.collider, out LiveCollider liveCollider))
				{
					if (liveCollider.entityId.Equals(inTargetId) && liveCollider.targetRenderer != null)
					{
						// if this collider actually has a lorbetor material
						if (!liveCollider.materialOption.TryGetValue(out LorbetorMaterial mat) ||
						    hit.triangleIndex >= 0)
						{
							outHitData = new HitData()
							{
								outHitInfo = hit,
								hitCollider = liveCollider.collider,
								materialOption = liveCollider.materialOption,
								renderer = liveCollider.targetRenderer,
							};
							return true;
						}
					}
				}
			}

			// With no match, outHitData is default and its fields must not be used.
			outHitData = default;
			return false;
		}

		public void FreeCollidersForEndOfFrame()
		{
			foreach (LiveCollider live in m_LiveColliders.Values)
			{
				if (live.borrowedMesh.TryGetValue(out var mesh))
				{
					// Meshes are cleared before they return to the pool, so the next bake or
					// sprite emulation starts from empty.
					mesh.Clear();
					m_MeshPool.Free(mesh);
				}

				MeshCollider collider = live.collider;
				// The collider is disabled before it is freed, so a pooled collider no longer
				// takes part in raycasts.
				collider.enabled = false;
				m_ColliderPool.Free(collider);
			}

			m_LiveColliders.Clear();
			// Clearing the tracked set lets the next round allocate colliders for the same
			// entities again.
			m_TrackedEntities.Clear();
		}
	}
}
