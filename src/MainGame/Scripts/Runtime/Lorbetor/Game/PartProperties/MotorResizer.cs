/*
 * Adds pieces that follow one end of the part instead of stretching with it. Listed mesh vertices
 * are set to stored origin positions plus an anchor offset derived from the size, and listed
 * transforms are moved the same way after every resize. Anchored transforms use GetAnchorOffset
 * for the chosen m_AnchorPosition, while back-anchored ones use GetBackOffset, which mirrors x.
 * Awake queues a resize to m_StartingSize that Init makes redundant by setting isInitialized. The
 * ReadOnly origin and index lists must stay parallel to the arrays and indices they describe.
 */
using System.Collections.Generic;
using System.Linq;
using BeauPools;
using BeauRoutine;
using BeauUtil;
using UnityEngine;

namespace Lorbetor {
    public class MotorResizer : MeshResizer {

        [SerializeField] private Transform[] m_AnchoredTransforms = new Transform[0];
        /// <summary>
        /// Index i holds the rest local position of m_AnchoredTransforms[i], so it needs at least
        /// as many entries as that array.
        /// </summary>
        [SerializeField, ReadOnly] private List<Vector3> m_AnchoredTransformsLocalOrigins = new List<Vector3>();
        [SerializeField] private Transform[] m_BackAnchoredTransforms = new Transform[0];
        [SerializeField, ReadOnly] private List<Vector3> m_BackAnchoredTransformsLocalOrigins = new List<Vector3>();

        [SerializeField] private SimpleResizeAnchor m_AnchorPosition;

        [SerializeField, Tooltip("Resizes to Starting Size on Init()/Awake() - should be modified on Prefab Variants of this part")] private Vector3Int m_StartingSize = Vector3Int.one; 

        [SerializeField] private MeshFilter m_AnchoredMesh;

        /// <summary>
        /// Vertex indices into the cached mesh data, paired by list position with
        /// m_AnchoredVertexLocalOrigins.
        /// </summary>
        [SerializeField, ReadOnly] private List<int> m_AnchoredVertexIndices = new List<int>();
        [SerializeField, ReadOnly, Tooltip("In mesh space")] private List<Vector3> m_AnchoredVertexLocalOrigins = new List<Vector3>();
        [SerializeField, Tooltip("In mesh space")] private Bounds m_AnchoredSlice;

        private bool isInitialized;

        private void Awake() {
            // The callback checks isInitialized when it runs, so if Init has already happened by
            // then, m_StartingSize is not applied a second time.
            Routine.StartCall(() => {
                if (isInitialized == false) {
                    Resize(m_StartingSize);
                }
            });
        }

        public override void Init() {
            Vector3Int originalSize = m_OriginalSize;
            // ConstrainSize works on a local copy, so m_OriginalSize itself is never changed here.
            ConstrainSize(ref originalSize);

            Resize(originalSize);
            // Applied last, so the part always finishes Init at m_StartingSize.
            Resize(m_StartingSize);

            isInitialized = true;
        }

        protected override void OnResize(Vector3Int inSize) {
            base.OnResize(inSize);
            // Runs after the mesh rebuild on every resize and uses the new size.
            RepositionAnchoredGameObjects();
        }

        private void RepositionAnchoredGameObjects() {
            // GameObjects
            for (int i = 0; i < m_AnchoredTransforms.Length; i++) {
                // Each position is set from its stored origin rather than offset from the current
                // position, so repeated resizes do not accumulate.
                m_AnchoredTransforms[i].localPosition = m_AnchoredTransformsLocalOrigins[i] + GetAnchorOffset();
            }

            for (int i = 0; i < m_BackAnchoredTransforms.Length; i++) {
                m_BackAnchoredTransforms[i].localPosition = m_BackAnchoredTransformsLocalOrigins[i] + GetBackOffset();
            }
        }

        protected override Vector3 ResizeVertex(Vector3 inVertex, Vector3 inSizeOffset, Vector3 inMin, Vector3 inMax) {
            if (inVertex.x < inMin.x) {
                inVertex.x -= inSizeOffset.x;
            } else if (inVertex.x > inMax.x) {
                inVertex.x += inSizeOffset.x;
            }

            if (inVertex.y < inMin.y) {
                inVertex.y -= inSizeOffset.y;
            } else if (inVertex.y > inMax.y) {
                inVertex.y += inSizeOffset.y;
            }

            if (inVertex.z < inMin.z) {
                inVertex.z -= inSizeOffset.z;
            } else if (inVertex.z > inMax.z) {
                inVertex.z += inSizeOffset.z;
            }

            return inVertex;
        }

        /// <summary>
        /// The cached vertex position is ignored and the stored origin plus the anchor offset is
        /// returned. When flipped, an offset of (1,0.5,0.5) becomes (-1,0.5,-0.5).
        /// </summary>
        private Vector3 AnchorVertex(int inVertIdx, bool flipxz) {
            Vector3 posOffset = GetAnchorOffset();
            if (flipxz) {
                posOffset.z *= -1;
                posOffset.x *= -1;
            }
            return m_AnchoredVertexLocalOrigins[m_AnchoredVertexIndices.IndexOf(inVertIdx)] + posOffset;
        }

        public override Mesh CreateResizedMesh(MeshCache inCache, Vector3 inSizeDelta) {
            Mesh result = new Mesh();
            using (PooledList<Vector3> vertices = PooledList<Vector3>.Create(inCache.vertices))
            using (PooledList<Vector2> uvs = PooledList<Vector2>.Create(inCache.uvs)) {
                Vector3 posOffset = inSizeDelta * 0.5f;
                int uvs_count = uvs.Count;
                _ = m_AnchoredSlice.min; // by default mins are negative, but sometimes used as mesh planes and have 0 mins or small values (small like 0.05)
                _ = m_AnchoredSlice.max;
                Vector3 sliceMin = m_Slice.min;
                Vector3 sliceMax = m_Slice.max;

                // The Euler angle is truncated to an int, so a y rotation of 180.4 flips but 179.9
                // does not.
                bool flipxz = (int)m_AnchoredMesh.transform.localEulerAngles.y % 360 == 180;
                for (int i = 0, l = vertices.Count; i < l; ++i) {
                    // Anchored vertices take AnchorVertex's position instead of being stretched;
                    // Contains is a linear search done for each vertex.
                    if (m_AnchoredVertexIndices.Contains(i)) {
                        vertices[i] = AnchorVertex(i, flipxz);
                    } else {
                        vertices[i] = ResizeVertex(vertices[i], posOffset, sliceMin, sliceMax);
                    }
                    if (i < uvs_count) {
                        uvs[i] = ResizeUV(uvs[i], inCache.normals[i], inSizeDelta);
                    }
                }

                result.SetVertices(vertices);
                result.SetUVs(0, uvs);
                result.normals = inCache.normals;
                result.colors = inCache.colors;
                result.indexFormat = inCache.original.indexFormat; // When copying a mesh with 16-bit index buffer, make sure to also match the indexFormat of your copied mesh.
                result.SetIndices(inCache.indices, inCache.topology, 0);
            }
            return result;
        }

        /// <summary>
        /// With size and m_Size both (3,3,2): Side gives (1,1,0.5), Middle gives (1,0,0.5) and
        /// Corner gives (1,1,0.5). Corner also handles any other enum value.
        /// </summary>
        private Vector3 GetAnchorOffset() {
            Vector3 anchorOffset = Vector3.zero;
            switch (m_AnchorPosition) {
                case SimpleResizeAnchor.Side:
                    anchorOffset += Vector3.right * (size.x - 1) * 0.5f;
                    anchorOffset += Vector3.up * (size.y - 1) * 0.5f;
                    if (m_Size.z % 2 == 0) {
                        anchorOffset += Vector3.forward * 0.5f;
                    }
                    break;
                case SimpleResizeAnchor.Middle:
                    anchorOffset += Vector3.right * (size.x - 1) * 0.5f;
                    if (m_Size.y % 2 == 0) {
                        anchorOffset += Vector3.up * 0.5f;
                    }

                    if (m_Size.z % 2 == 0) {
                        anchorOffset += Vector3.forward * 0.5f;
                    }
                    break;
                case SimpleResizeAnchor.Corner:
                default:
                    anchorOffset = ((Vector3)m_Size - Vector3.one) * 0.5f; // Essentially left anchored
                    break;
            }

            return anchorOffset;
        }

        /// <summary>
        /// Side's offset mirrored along x: size (3,2,1) gives (-1,0.5,0).
        /// </summary>
        private Vector3 GetBackOffset() {
            Vector3 backOffset = Vector3.zero;
            backOffset += Vector3.left * (size.x - 1) * 0.5f;
            backOffset += Vector3.up * (size.y - 1) * 0.5f;
            
            if (m_Size.z % 2 == 0) {
                backOffset += Vector3.forward * 0.5f;
            }

            return backOffset;
        }

        protected override void OnDrawGizmosSelected() {
            base.OnDrawGizmosSelected();
            if (m_MeshTransform) {
                Gizmos.matrix = m_MeshTransform.localToWorldMatrix;

                Gizmos.color = Color.red;
                Gizmos.DrawWireCube(m_AnchoredSlice.center, m_AnchoredSlice.size);
                // The spheres mark the anchored vertices as read from m_AnchoredMesh's current
                // shared mesh.
                foreach (var vertIdx in m_AnchoredVertexIndices) {
                    Gizmos.DrawSphere(transform.position + m_AnchoredMesh.sharedMesh.vertices[vertIdx], 0.01f);
                }
            }
        }
    }
}
