// Stand-in of Unity's Mesh for running Lorbetor off the engine: vertex data and sub-mesh indices are kept; bounds are computed from the vertices.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

	public sealed class Mesh : Object
	{
		private Vector3[] m_Vertices = new Vector3[0];
		private Vector3[] m_Normals = new Vector3[0];
		private Vector4[] m_Tangents = new Vector4[0];
		private Color[] m_Colors = new Color[0];
		private Vector2[][] m_UVs = new Vector2[8][];
		private List<int[]> m_Indices = new List<int[]> { new int[0] };
		private List<MeshTopology> m_Topologies = new List<MeshTopology> { MeshTopology.Triangles };
		private Bounds m_Bounds;

		public Mesh() { name = string.Empty; }

		public IndexFormat indexFormat { get; set; }
		/// <summary>
		/// Always true here, unlike Unity, where a mesh imported without read/write access is not
		/// readable.
		/// </summary>
		public bool isReadable { get { return true; } }
		public int vertexCount { get { return m_Vertices.Length; } }
		public int subMeshCount
		{
			get { return m_Indices.Count; }
			set
			{
				while (m_Indices.Count < value)
				{
					m_Indices.Add(new int[0]);
					m_Topologies.Add(MeshTopology.Triangles);
				}
				if (m_Indices.Count > value)
				{
					m_Indices.RemoveRange(value, m_Indices.Count - value);
					m_Topologies.RemoveRange(value, m_Topologies.Count - value);
				}
			}
		}

		public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

		public Vector3[] vertices
		{
			get { return (Vector3[])m_Vertices.Clone(); }
			set
			{
				m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0];
				RecalculateBounds();
			}
		}
		public Vector3[] normals
		{
			get { return (Vector3[])m_Normals.Clone(); }
			set { m_Normals = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
		}
		public Vector4[] tangents
		{
			get { return (Vector4[])m_Tangents.Clone(); }
			set { m_Tangents = value != null ? (Vector4[])value.Clone() : new Vector4[0]; }
		}
		public Color[] colors
		{
			get { return (Color[])m_Colors.Clone(); }
			set { m_Colors = value != null ? (Color[])value.Clone() : new Color[0]; }
		}
		public Vector2[] uv
		{
			get { return m_UVs[0] != null ? (Vector2[])m_UVs[0].Clone() : new Vector2[0]; }
			set { m_UVs[0] = value != null ? (Vector2[])value.Clone() : null; }
		}

		/// <summary>All triangle indices of the mesh, sub-meshes one after the other.</summary>
		public int[] triangles
		{
			get
			{
				List<int> all = new List<int>();
				for (int i = 0; i < m_Indices.Count; i++)
					if (m_Topologies[i] == MeshTopology.Triangles)
						all.AddRange(m_Indices[i]);
				return all.ToArray();
			}
			set
			{
				m_Indices = new List<int[]> { value != null ? (int[])value.Clone() : new int[0] };
				m_Topologies = new List<MeshTopology> { MeshTopology.Triangles };
				RecalculateBounds();
			}
		}

		public void Clear() { Clear(true); }
		public void Clear(bool keepVertexLayout)
		{
			// keepVertexLayout is ignored: both forms reset every array, every sub-mesh and the
			// bounds.
			m_Vertices = new Vector3[0];
			m_Normals = new Vector3[0];
			m_Tangents = new Vector4[0];
			m_Colors = new Color[0];
			m_UVs = new Vector2[8][];
			m_Indices = new List<int[]> { new int[0] };
			m_Topologies = new List<MeshTopology> { MeshTopology.Triangles };
			m_Bounds = default(Bounds);
		}

		public void SetVertices(List<Vector3> inVertices) { vertices = inVertices.ToArray(); }
		public void SetVertices(Vector3[] inVertices) { vertices = inVertices; }
		public void GetVertices(List<Vector3> outVertices)
		{
			outVertices.Clear();
			outVertices.AddRange(m_Vertices);
		}

		public void SetColors(List<Color> inColors) { colors = inColors.ToArray(); }

		public void SetUVs(int channel, List<Vector2> uvs) { m_UVs[channel] = uvs.ToArray(); }
		public void SetUVs(int channel, Vector2[] uvs) { m_UVs[channel] = (Vector2[])uvs.Clone(); }

		public void SetTriangles(List<int> inTriangles, int submesh) { SetIndices(inTriangles.ToArray(), MeshTopology.Triangles, submesh); }
		public void SetTriangles(int[] inTriangles, int submesh) { SetIndices(inTriangles, MeshTopology.Triangles, submesh); }

		public void SetIndices(int[] indices, MeshTopology topology, int submesh) { SetIndices(indices, topology, submesh, true); }
		public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds)
		{
			// A sub-mesh index past the end grows subMeshCount here (submesh 3 on a mesh of one
			// sub-mesh makes four, with sub-meshes 1 and 2 as empty triangle lists); Unity rejects
			// such an index with an error instead.
			if (submesh >= subMeshCount)
				subMeshCount = submesh + 1;
			m_Indices[submesh] = indices != null ? (int[])indices.Clone() : new int[0];
			m_Topologies[submesh] = topology;
			if (calculateBounds)
				RecalculateBounds();
		}
		public void SetIndices(List<int> indices, MeshTopology topology, int submesh) { SetIndices(indices.ToArray(), topology, submesh, true); }
		public int[] GetIndices(int submesh) { return (int[])m_Indices[submesh].Clone(); }
		public MeshTopology GetTopology(int submesh) { return m_Topologies[submesh]; }

		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0)
			{
				m_Bounds = default(Bounds);
				return;
			}
			Vector3 min = m_Vertices[0], max = m_Vertices[0];
			for (int i = 1; i < m_Vertices.Length; i++)
			{
				min = Vector3.Min(min, m_Vertices[i]);
				max = Vector3.Max(max, m_Vertices[i]);
			}
			Bounds b = new Bounds();
			b.SetMinMax(min, max);
			m_Bounds = b;
		}
	}
}
