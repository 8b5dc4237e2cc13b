/*
 * Draws a flat ring as a UI graphic. Radius, width and segment count define the shape, and the
 * setters mark the vertices dirty only when a value really changes. OnPopulateMesh then rebuilds a
 * closed strip of quads into reused vertex and index lists.
 */
using System.Collections.Generic;

namespace UnityEngine.UI
{
    [ExecuteAlways]
    public class RingGraphic : Graphic
    {
        [SerializeField]
        private float m_Radius = 50f;
        [SerializeField]
        private float m_Width = 5f;
        [SerializeField]
        private int m_Segments = 16;

        private List<UIVertex> m_Vertices = new List<UIVertex>();
        private List<int> m_Indices = new List<int>();

        public float radius
        {
            get { return m_Radius; }
            set
            {
                if (m_Radius != value)
                {
                    m_Radius = value;
                    SetVerticesDirty();
                }
            }
        }

        public float width
        {
            get { return m_Width; }
            set
            {
                if (m_Width != value)
                {
                    m_Width = value;
                    SetVerticesDirty();
                }
            }
        }

        public int segments
        {
            get { return m_Segments; }
            set
            {
                if (m_Segments != value)
                {
                    m_Segments = value;
                    SetVerticesDirty();
                }
            }
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            int vertexCount = m_Segments * 2;
            m_Vertices.Clear();
            m_Vertices.Capacity = vertexCount;

            int indexCount = m_Segments * 6;
            m_Indices.Clear();
            m_Indices.Capacity = indexCount;

            // The width is split evenly around the radius, so radius 50 and width 5 put inner
            // vertices at 47.5 and outer vertices at 52.5 from the local origin.
            float halfWidth = m_Width * 0.5f;
            float angleStep = Mathf.PI * 2f / m_Segments;

            for (int segment = 0; segment < m_Segments; segment++)
            {
                float angle = segment * angleStep;
                Vector2 direction = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));

                UIVertex inner = default(UIVertex);
                inner.color = color;
                inner.position = direction * (m_Radius - halfWidth);

                UIVertex outer = default(UIVertex);
                outer.color = color;
                outer.position = direction * (m_Radius + halfWidth);

                m_Vertices.Add(inner);
                m_Vertices.Add(outer);

                // Even vertices are inner and odd ones outer. Each segment forms two triangles
                // with the next pair, and the modulo wraps the last segment back to the first:
                // with 16 segments the last base is 30, which gives triangles 30,31,1 and 30,1,0.
                int baseIndex = segment * 2;
                m_Indices.Add(baseIndex);
                m_Indices.Add(baseIndex + 1);
                m_Indices.Add((baseIndex + 3) % vertexCount);
                m_Indices.Add(baseIndex);
                m_Indices.Add((baseIndex + 3) % vertexCount);
                m_Indices.Add((baseIndex + 2) % vertexCount);
            }

            vh.Clear();
            vh.AddUIVertexStream(m_Vertices, m_Indices);
        }
    }
}
