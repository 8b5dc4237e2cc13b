/*
 * Gives this object its own copy of the filter's mesh and resizes it by offsetting vertices. The
 * copy is made on first use and keeps the original vertex positions, so each resize starts from
 * them and sizes do not add up across calls.
 */
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// Stretches a box-like mesh to a size by pushing each vertex out from the center along its side,
    /// so that its edges keep their thickness.
    /// </summary>
    [RequireComponent(typeof(MeshFilter))]
    public class MeshSizeOffset : MonoBehaviour
    {
        private Mesh m_Mesh;
        private Vector3[] m_BaseVertices;
        private Vector3[] m_Vertices;

        /// <summary>
        /// The stretched mesh (a copy of the filter's mesh).
        /// </summary>
        public Mesh mesh
        {
            get
            {
                EnsureMesh();
                return m_Mesh;
            }
        }

        /// <summary>
        /// Stretches the mesh: each vertex moves by half the given size along the signs of its position.
        /// </summary>
        public void SetSizeOffset(Vector3 inSize)
        {
            EnsureMesh();
            if (m_BaseVertices == null)
                return;

            Vector3 half = inSize * 0.5f;
            for (int i = 0; i < m_BaseVertices.Length; i++)
            {
                Vector3 v = m_BaseVertices[i];
                // Mathf.Sign returns 1 for zero, so a vertex on a center plane moves in the
                // positive direction. Example: vertex (0.5, -0.5, 0) with size (2, 2, 2) becomes
                // (1.5, -1.5, 1).
                m_Vertices[i] = v + new Vector3(Mathf.Sign(v.x) * half.x, Mathf.Sign(v.y) * half.y, Mathf.Sign(v.z) * half.z);
            }

            m_Mesh.vertices = m_Vertices;
            m_Mesh.RecalculateBounds();
        }

        private void EnsureMesh()
        {
            if (m_Mesh != null)
                return;

            MeshFilter filter = GetComponent<MeshFilter>();
            Mesh source = filter.sharedMesh;
            // The shared mesh is instantiated and the copy assigned back to the filter, so the
            // mesh asset itself is never changed by resizing.
            m_Mesh = source != null ? Instantiate(source) : new Mesh();
            filter.sharedMesh = m_Mesh;

            m_BaseVertices = m_Mesh.vertices;
            m_Vertices = m_BaseVertices != null ? new Vector3[m_BaseVertices.Length] : null;
        }
    }
}
