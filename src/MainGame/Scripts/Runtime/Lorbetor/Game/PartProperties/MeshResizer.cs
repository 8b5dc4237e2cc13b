/*
 * Rebuilds a part's meshes for a grid size by stretching them rather than scaling: vertices
 * outside a slice box move outward by half the size change on each side, and texture coordinates
 * tile to match. OnValidate collects the MeshRenderers under m_MeshTransform into m_Renderers.
 * OnResize takes the size change from m_OriginalSize, sorts it into a canonical axis order with a
 * matching rotation, and fetches or builds one resized mesh per source mesh from a cache shared by
 * every resizer. The rotation is then applied to m_MeshTransform so the canonical mesh lines up
 * with the requested axes. Subclasses can override the symmetry, vertex and UV steps.
 */
using System;
using UnityEngine;
using BeauPools;
using BeauUtil;
using System.Linq;

namespace Lorbetor
{
    public class MeshResizer : ResizerBase
    {
        [Serializable]
        public struct ResizeRenderer : IEquatable<ResizeRenderer>
        {
            public MeshRenderer renderer;
            public MeshFilter filter;
            [NonSerialized] public Mesh original;

            /// <summary>
            /// Compares all three references, whereas OnValidate compares only the renderer field.
            /// </summary>
            public bool Equals(ResizeRenderer other) {
                return (renderer == other.renderer && filter == other.filter && original == other.original);
            }
        }

        /// <summary>
        /// When false, GetSymmetrySize returns the delta unchanged with no rotation, so every
        /// distinct delta gets its own cached mesh.
        /// </summary>
        [SerializeField] private bool m_UseCubeSymmetry = true;
        
        [SerializeField, HideInInspector] private LODGroup m_LODGroup;
        [SerializeField] private bool m_IncludeDisabledRenderers;
        /// <summary>
        /// Rebuilt in OnValidate. OnResize indexes it directly whenever m_MeshTransform is set.
        /// </summary>
        [SerializeField, ReadOnly] private ResizeRenderer[] m_Renderers;

        /// <summary>
        /// Vertices inside this box keep their position on a resize; a vertex beyond it on an axis
        /// is moved only along that axis.
        /// </summary>
        [SerializeField, Tooltip("In mesh space")] protected Bounds m_Slice; // cached on edit

        /// <summary>
        /// Static, so all MeshResizers share one ResizeCache, which is fetched from
        /// InventoryManager on the first resize.
        /// </summary>
        protected static ResizeCache s_ResizeCache;

        protected LODGroup LODGroup
        {
            get
            {
                return m_LODGroup;
            }
        }

        protected ResizeRenderer[] renderers
        {
            get
            {
                return m_Renderers;
            }
        }

        /// <summary>
        /// Rotations that GetSymmetrySize applies to m_MeshTransform, one for each axis ordering;
        /// each is built as LookRotation(forward, up).
        /// </summary>
        static protected readonly Quaternion k_RotForwardUp = Quaternion.identity;
        static protected readonly Quaternion k_RotUpBack = Quaternion.LookRotation(Vector3.up, Vector3.back);
        static protected readonly Quaternion k_RotForwardLeft = Quaternion.LookRotation(Vector3.forward, Vector3.left);
        static protected readonly Quaternion k_RotLeftBack = Quaternion.LookRotation(Vector3.left, Vector3.back);
        static protected readonly Quaternion k_RotUpLeft = Quaternion.LookRotation(Vector3.up, Vector3.left);
        static protected readonly Quaternion k_RotLeftUp = Quaternion.LookRotation(Vector3.left, Vector3.up);
        static protected readonly Quaternion k_RotUpForward = Quaternion.LookRotation(Vector3.up, Vector3.forward);

        protected override void OnValidate()
        {
            base.OnValidate();

            // Picks up an LODGroup anywhere under this object, or null if there is none.
            LODGroup lodGroup = GetComponentInChildren<LODGroup>();
            if (lodGroup != m_LODGroup)
            {
                m_LODGroup = lodGroup;
            }

            if (m_MeshTransform)
            {
                MeshRenderer[] newRenderers = m_MeshTransform.GetComponentsInChildren<MeshRenderer>(m_IncludeDisabledRenderers);
                ResizeRenderer[] resizeRenderers = new ResizeRenderer[newRenderers.Length];
                bool dirty = false;

                // When the count changes, the array is replaced by default entries whose renderer
                // is null, so every index below fails the match and is rebuilt.
                if (m_Renderers == null || newRenderers.Length != m_Renderers.Length)
                {
                    m_Renderers = new ResizeRenderer[newRenderers.Length];
                }

                for (int i = 0; i < resizeRenderers.Length; ++i)
                {
                    // A renderer still found at the same index keeps its entry, including the
                    // cached source mesh; any changed index marks the array dirty.
                    if (i >= m_Renderers?.Length || !newRenderers[i].Equals(m_Renderers[i].renderer))
                    {
                        MeshFilter filter = newRenderers[i].GetComponent<MeshFilter>();
                        resizeRenderers[i] = new ResizeRenderer()
                        {
                            renderer = newRenderers[i],
                            filter = filter,
                            original = null
                        };
                        dirty = true;
                    }
                    else
                    {
                        resizeRenderers[i] = m_Renderers[i];
                    }
                }

                // When nothing changed, the serialized array is left untouched.
                if (dirty)
                {
                    m_Renderers = resizeRenderers;
                }
            } else if (m_Renderers != null) {
                m_Renderers = null;
            }
        }

        protected override void OnResize(Vector3Int inSize)
        {
            if (m_MeshTransform)
            {
                if (s_ResizeCache == null) s_ResizeCache = Singleton<InventoryManager>.I.resizeCache;

                // The cache is keyed by the change from m_OriginalSize, not by the absolute size.
                Vector3Int sizeDelta = inSize - m_OriginalSize;
                // For example, a delta of (0,2,1) comes back as (2,1,0) with k_RotLeftBack, so
                // deltas that are permutations of each other share one cached mesh.
                Vector3Int finalSize = GetSymmetrySize(sizeDelta, out Quaternion rotation);

                for (int i = 0; i < m_Renderers.Length; ++i)
                {
                    Mesh original = m_Renderers[i].original;
                    // The first resize records the filter's current mesh as the source. This has
                    // to happen before sharedMesh is replaced below, because every later resize
                    // builds from that recorded mesh.
                    if (original == null)
                    {
                        original = m_Renderers[i].filter.sharedMesh;
                        m_Renderers[i].original = original;
                    }

                    MeshCache cacheEntry = s_ResizeCache.GetMeshCache(original);

                    Mesh mesh;
                    cacheEntry.cache.TryGetValue(finalSize, out mesh);
                    // A mesh is built only on a cache miss and is stored under finalSize, so a
                    // repeated size reuses the same Mesh instance, even across parts.
                    if (mesh == null)
                    {
                        mesh = CreateResizedMesh(cacheEntry, finalSize);
                        cacheEntry.cache[finalSize] = mesh;
                    }

                    if (m_Renderers[i].filter) m_Renderers[i].filter.sharedMesh = mesh;
                }

                m_MeshTransform.localRotation = rotation;
                if (m_LODGroup)
                {
                    // The LOD size follows the largest axis of size, e.g. 3 for size (1,3,2).
                    m_LODGroup.size = Mathf.Max(size.x, size.y, size.z);
                }
            }
        }

        /// <summary>
        /// Returns the components sorted largest first, along with the rotation that turns the
        /// sorted mesh back onto the requested axes. Ties fall to the earlier branch, so (1,1,1)
        /// gets k_RotForwardUp.
        /// </summary>
        public virtual Vector3Int GetSymmetrySize(Vector3Int inSize, out Quaternion outRot)
        {
            if (!m_UseCubeSymmetry)
            {
                outRot = Quaternion.identity;
                return inSize;
            }

            if (inSize.x >= inSize.y && inSize.y >= inSize.z)
            {
                outRot = k_RotForwardUp;
                return inSize;
            }
            else if (inSize.x >= inSize.z && inSize.z > inSize.y)
            {
                outRot = k_RotUpBack;
                return new Vector3Int(inSize.x, inSize.z, inSize.y);
            }
            else if (inSize.y > inSize.x && inSize.x >= inSize.z)
            {
                outRot = k_RotForwardLeft;
                return new Vector3Int(inSize.y, inSize.x, inSize.z);
            }
            else if (inSize.y >= inSize.z && inSize.z > inSize.x)
            {
                outRot = k_RotLeftBack;
                return new Vector3Int(inSize.y, inSize.z, inSize.x);
            }
            else if (inSize.z > inSize.x && inSize.x >= inSize.y)
            {
                outRot = k_RotUpLeft;
                return new Vector3Int(inSize.z, inSize.x, inSize.y);
            }
            else
            {
                // Only z > y > x reaches this branch, e.g. (0,1,2) becomes (2,1,0).
                outRot = k_RotLeftUp;
                return new Vector3Int(inSize.z, inSize.y, inSize.x);
            }
        }

        /// <summary>
        /// Resizes a mesh's vertex without changing scale. 
        /// Vertices are moved outward/inward by the resize amount if they are beyond a given bounds (min/max)
        /// </summary>
        protected virtual Vector3 ResizeVertex(Vector3 inVertex, Vector3 inSizeOffset, Vector3 inMin, Vector3 inMax)
        {
            // Example with offset.x 1 and a slice x range of -0.4..0.4: a vertex at 0.5 moves to
            // 1.5 and one at -0.5 moves to -1.5, widening the mesh by 2. A vertex at 0.2, or
            // exactly on the boundary, stays put.
            if (inVertex.x < inMin.x)
            {
                inVertex.x -= inSizeOffset.x;
            }
            else if (inVertex.x > inMax.x)
            {
                inVertex.x += inSizeOffset.x;
            }

            if (inVertex.y < inMin.y)
            {
                inVertex.y -= inSizeOffset.y;
            }
            else if (inVertex.y > inMax.y)
            {
                inVertex.y += inSizeOffset.y;
            }

            if (inVertex.z < inMin.z)
            {
                inVertex.z -= inSizeOffset.z;
            }
            else if (inVertex.z > inMax.z)
            {
                inVertex.z += inSizeOffset.z;
            }

            return inVertex;
        }

        /// <summary>
        /// Resizes a mesh's UV texture coordinates, which remaps the texture onto the mesh
        /// UV texturing is applied per tiled-section of the wall
        /// </summary>
        protected virtual Vector2 ResizeUV(Vector2 inTexCoord, Vector3 inNormal, Vector3 inOffset)
        {
            // Only coordinates that round to a nonzero integer change. With offset.z 2, u = 1
            // becomes 3 while u = 0.4 stays, so the texture repeats across the added cells. A
            // normal component above 0.707 in magnitude selects which size components are used.
            if (Mathf.Abs(inNormal.x) > 0.707f)
            {
                inTexCoord.x += Mathf.Round(inTexCoord.x) * inOffset.z; // Tile
                inTexCoord.y += Mathf.Round(inTexCoord.y) * inOffset.y; // Tile
            }

            if (Mathf.Abs(inNormal.y) > 0.707f)
            {
                inTexCoord.x += Mathf.Round(inTexCoord.x) * inOffset.x; // Tile
                inTexCoord.y += Mathf.Round(inTexCoord.y) * inOffset.z; // Tile
            }

            if (Mathf.Abs(inNormal.z) > 0.707f)
            {
                inTexCoord.x += Mathf.Round(inTexCoord.x) * inOffset.x; // Tile
                inTexCoord.y += Mathf.Round(inTexCoord.y) * inOffset.y; // Tile
            }

            return inTexCoord;
        }

        /// <summary>
        /// inSizeDelta is the canonical delta from GetSymmetrySize. Vertices move by half of it on
        /// each side, while UVs use the full delta.
        /// </summary>
        public virtual Mesh CreateResizedMesh(MeshCache inCache, Vector3 inSizeDelta)
        {
            Mesh result = new Mesh();
            // Cached vertex and UV data are copied into pooled lists, edited in place, and
            // returned to the pool when the using blocks end, so the cache itself is not modified.
            using (PooledList<Vector3> vertices = PooledList<Vector3>.Create(inCache.vertices))
            using (PooledList<Vector2> uvs = PooledList<Vector2>.Create(inCache.uvs))
            {
                Vector3 offset = inSizeDelta * 0.5f;
                int uvs_count = uvs.Count;
                Vector3 sliceMin = m_Slice.min; // by default mins are negative, but sometimes used as mesh planes and have 0 mins or small values (small like 0.05)
                Vector3 sliceMax = m_Slice.max;

                for (int i = 0, l = vertices.Count; i < l; ++i)
                {
                    vertices[i] = ResizeVertex(vertices[i], offset, sliceMin, sliceMax);
                    // When a mesh has fewer UVs than vertices, only the first uvs_count
                    // coordinates are adjusted.
                    if (i < uvs_count)
                    {
                        uvs[i] = ResizeUV(uvs[i], inCache.normals[i], inSizeDelta);
                    }
                }

                result.SetVertices(vertices);
                result.SetUVs(0, uvs);
                // Normals, colours, indices and topology come straight from the cache, and only
                // submesh 0 receives indices.
                result.normals = inCache.normals;
                result.colors = inCache.colors;
                result.indexFormat = inCache.original.indexFormat; // When copying a mesh with 16-bit index buffer, make sure to also match the indexFormat of your copied mesh.
                result.SetIndices(inCache.indices, inCache.topology, 0);
            }
            return result;
        }

        protected virtual void OnDrawGizmosSelected()
        {
            if (m_MeshTransform)
            {
                Gizmos.matrix = m_MeshTransform.localToWorldMatrix;
                Gizmos.color = Color.blue;
                Gizmos.DrawWireCube(m_Slice.center, m_Slice.size);

                // Marks the vertices of the first MeshFilter found that lie inside m_Slice, which
                // are the vertices a resize leaves in place.
                Vector3[] verts = m_MeshTransform.GetComponentInChildren<MeshFilter>().sharedMesh.vertices;

                foreach (var vert in verts)
                {
                    if (m_Slice.Contains(vert))
                    {
                        Gizmos.DrawSphere(transform.position + vert, 0.01f); // Approximate scale
                    }
                }
            }
        }
    }
}
