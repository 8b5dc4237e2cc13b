// Stand-in of Unity's renderers and mesh holders for running Lorbetor off the engine: they keep their materials and settings; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Renderer : Component
	{
		private Material[] m_Materials = new Material[0];
		private bool[] m_Instanced = new bool[0];
		private MaterialPropertyBlock m_Block;
		private bool m_Enabled = true;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
		public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
		public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
		public bool receiveShadows { get; set; } = true;
		public uint renderingLayerMask { get; set; } = 1;
		public int sortingOrder { get; set; }

		/// <summary>No camera draws: a renderer counts as visible while it is enabled and its object active.</summary>
		public bool isVisible { get { return m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy; } }

		public virtual Bounds bounds
		{
			get
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				Mesh mesh = filter != null ? filter.sharedMesh : null;
				if (mesh == null)
					return new Bounds(transform.position, Vector3.zero);
				return Collider.TransformBounds(transform.localToWorldMatrix, mesh.bounds);
			}
		}

		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set
			{
				if (m_Materials.Length == 0)
					SetMaterials(new Material[] { value });
				else
				{
					m_Materials[0] = value;
					m_Instanced[0] = false;
				}
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_Materials.Clone(); }
			set { SetMaterials(value); }
		}

		public void GetSharedMaterials(List<Material> m)
		{
			m.Clear();
			m.AddRange(m_Materials);
		}

		/// <summary>Like Unity, the first read gives the renderer its own copy of the shared material.</summary>
		public Material material
		{
			get
			{
				if (m_Materials.Length == 0)
					return null;
				Instance(0);
				return m_Materials[0];
			}
			set { sharedMaterial = value; }
		}

		public Material[] materials
		{
			get
			{
				for (int i = 0; i < m_Materials.Length; i++)
					Instance(i);
				return (Material[])m_Materials.Clone();
			}
			set { SetMaterials(value); }
		}

		private void SetMaterials(Material[] inMaterials)
		{
			m_Materials = inMaterials != null ? (Material[])inMaterials.Clone() : new Material[0];
			m_Instanced = new bool[m_Materials.Length];
		}

		private void Instance(int inIndex)
		{
			if (m_Instanced[inIndex] || m_Materials[inIndex] == null)
				return;
			Material copy = new Material(m_Materials[inIndex]);
			copy.name = m_Materials[inIndex].name + " (Instance)";
			m_Materials[inIndex] = copy;
			m_Instanced[inIndex] = true;
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			if (properties == null || properties.isEmpty)
			{
				m_Block = null;
				return;
			}
			m_Block = new MaterialPropertyBlock();
			properties.m_Sheet.CopyTo(m_Block.m_Sheet);
		}

		public void GetPropertyBlock(MaterialPropertyBlock dest)
		{
			dest.Clear();
			if (m_Block != null)
				m_Block.m_Sheet.CopyTo(dest.m_Sheet);
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }

		/// <summary>No skinning runs off the engine: the baked mesh is the shared mesh as it is.</summary>
		public void BakeMesh(Mesh mesh)
		{
			mesh.Clear();
			if (sharedMesh == null)
				return;
			mesh.vertices = sharedMesh.vertices;
			mesh.normals = sharedMesh.normals;
			mesh.colors = sharedMesh.colors;
			mesh.uv = sharedMesh.uv;
			mesh.subMeshCount = sharedMesh.subMeshCount;
			for (int i = 0; i < sharedMesh.subMeshCount; i++)
				mesh.SetIndices(sharedMesh.GetIndices(i), sharedMesh.GetTopology(i), i);
		}

		public override Bounds bounds
		{
			get
			{
				if (sharedMesh == null)
					return new Bounds(transform.position, Vector3.zero);
				return Collider.TransformBounds(transform.localToWorldMatrix, sharedMesh.bounds);
			}
		}
	}

	public sealed class MeshFilter : Component
	{
		private Mesh m_Mesh;
		private bool m_Instanced;

		public Mesh sharedMesh
		{
			get { return m_Mesh; }
			set
			{
				m_Mesh = value;
				m_Instanced = false;
			}
		}

		/// <summary>Like Unity, the first read gives the filter its own copy of the shared mesh.</summary>
		public Mesh mesh
		{
			get
			{
				if (m_Mesh == null)
				{
					m_Mesh = new Mesh();
					m_Instanced = true;
				}
				else if (!m_Instanced)
				{
					Mesh copy = Instantiate(m_Mesh);
					copy.name = m_Mesh.name + " Instance";
					m_Mesh = copy;
					m_Instanced = true;
				}
				return m_Mesh;
			}
			set { sharedMesh = value; }
		}
	}

	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
		public bool flipX { get; set; }
		public Vector2 size { get; set; }
	}

	public sealed class SpriteMask : Renderer
	{
		public Sprite sprite { get; set; }
		public float alphaCutoff { get; set; } = 0.2f;
	}

	public sealed class LineRenderer : Renderer
	{
		// like Unity, a new line runs from the origin one unit forward
		private Vector3[] m_Positions = new Vector3[] { Vector3.zero, Vector3.forward };

		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public Color startColor { get; set; } = Color.white;
		public bool useWorldSpace { get; set; } = true;
		public bool loop { get; set; }

		public int positionCount
		{
			get { return m_Positions.Length; }
			set { Array.Resize(ref m_Positions, Math.Max(0, value)); }
		}

		public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }
		public Vector3 GetPosition(int index) { return m_Positions[index]; }

		public void SetPositions(Vector3[] positions)
		{
			Array.Copy(positions, m_Positions, Math.Min(positions.Length, m_Positions.Length));
		}
	}

	public sealed class TextMesh : Component
	{
		public string text { get; set; }
		public Color color { get; set; } = Color.white;
		public int fontSize { get; set; }
	}
}

namespace UnityEngine
{
	public class LODGroup : Component
	{
		/// <summary>
		/// Only size is kept here; no LOD levels are held or switched, as Unity's LODGroup does.
		/// </summary>
		public float size { get; set; } = 1f;
	}
}
