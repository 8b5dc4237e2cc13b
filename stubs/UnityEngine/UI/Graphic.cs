// Stand-in of Unity's UI graphics (Graphic, Image, RawImage, Text, VertexHelper, UIVertex) for running Lorbetor off the engine: values are kept; a dirty mesh is rebuilt through OnPopulateMesh, nothing is drawn.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public struct UIVertex
	{
		public Vector3 position;
		public Vector3 normal;
		public Vector4 tangent;
		public Color32 color;
		public Vector4 uv0;
		public Vector4 uv1;

		public static UIVertex simpleVert
		{
			get { return new UIVertex { normal = Vector3.back, tangent = new Vector4(1f, 0f, 0f, -1f), color = (Color32)Color.white }; }
		}
	}
}

namespace UnityEngine.UI
{
	public class VertexHelper : System.IDisposable
	{
		private readonly List<UIVertex> m_Vertices = new List<UIVertex>();
		private readonly List<int> m_Indices = new List<int>();

		public int currentVertCount { get { return m_Vertices.Count; } }
		public int currentIndexCount { get { return m_Indices.Count; } }

		public void Clear()
		{
			m_Vertices.Clear();
			m_Indices.Clear();
		}

		public void AddVert(UIVertex v) { m_Vertices.Add(v); }
		public void AddVert(Vector3 position, Color32 color, Vector4 uv0)
		{
			UIVertex v = UIVertex.simpleVert;
			v.position = position;
			v.color = color;
			v.uv0 = uv0;
			m_Vertices.Add(v);
		}

		public void AddTriangle(int idx0, int idx1, int idx2)
		{
			m_Indices.Add(idx0);
			m_Indices.Add(idx1);
			m_Indices.Add(idx2);
		}

		public void AddUIVertexStream(List<UIVertex> verts, List<int> indices)
		{
			int start = m_Vertices.Count;
			if (verts != null)
				m_Vertices.AddRange(verts);
			if (indices != null)
				foreach (int i in indices)
					m_Indices.Add(start + i);
		}

		public void PopulateUIVertex(ref UIVertex vertex, int i) { vertex = m_Vertices[i]; }
		public void SetUIVertex(UIVertex vertex, int i) { m_Vertices[i] = vertex; }

		public void FillMesh(Mesh mesh)
		{
			mesh.Clear();
			Vector3[] positions = new Vector3[m_Vertices.Count];
			Color[] colors = new Color[m_Vertices.Count];
			for (int i = 0; i < positions.Length; i++)
			{
				positions[i] = m_Vertices[i].position;
				colors[i] = m_Vertices[i].color;
			}
			mesh.vertices = positions;
			mesh.colors = colors;
			mesh.triangles = m_Indices.ToArray();
		}

		public void Dispose() { Clear(); }
	}

	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] private Material m_Material;
		[SerializeField] private Color m_Color = Color.white;
		[SerializeField] private bool m_RaycastTarget = true;

		private bool m_VerticesDirty;
		private Mesh m_Mesh;

		public static Material defaultGraphicMaterial { get; } = new Material(Shader.Find("UI/Default"));

		public virtual Color color { get { return m_Color; } set { if (m_Color != value) { m_Color = value; SetVerticesDirty(); } } }
		public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
		public virtual Material defaultMaterial { get { return defaultGraphicMaterial; } }
		public virtual Material material { get { return m_Material != null ? m_Material : defaultMaterial; } set { m_Material = value; } }
		public virtual Texture mainTexture { get { return null; } }

		public RectTransform rectTransform { get { return transform as RectTransform; } }
		public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }

		public CanvasRenderer canvasRenderer
		{
			get
			{
				CanvasRenderer r = GetComponent<CanvasRenderer>();
				if (r == null)
					r = gameObject.AddComponent<CanvasRenderer>();
				return r;
			}
		}

		public virtual void SetAllDirty() { SetVerticesDirty(); }
		public virtual void SetVerticesDirty() { m_VerticesDirty = true; }
		public virtual void SetMaterialDirty() { }
		public virtual void SetLayoutDirty() { }

		/// <summary>Rebuilds the mesh through OnPopulateMesh when the vertices changed, as the canvas would before drawing.</summary>
		public Mesh workerMesh
		{
			get
			{
				if (m_Mesh == null || m_VerticesDirty)
				{
					if (m_Mesh == null)
						m_Mesh = new Mesh();
					using (VertexHelper vh = new VertexHelper())
					{
						OnPopulateMesh(vh);
						vh.FillMesh(m_Mesh);
					}
					m_VerticesDirty = false;
				}
				return m_Mesh;
			}
		}

		protected virtual void OnPopulateMesh(VertexHelper vh)
		{
			Rect r = rectTransform != null ? rectTransform.rect : new Rect(0f, 0f, 0f, 0f);
			Color32 c = color;
			vh.Clear();
			vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector4(0f, 0f));
			vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector4(0f, 1f));
			vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector4(1f, 1f));
			vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector4(1f, 0f));
			vh.AddTriangle(0, 1, 2);
			vh.AddTriangle(2, 3, 0);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			SetAllDirty();
		}

		public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
		{
			Color c = canvasRenderer.GetColor();
			canvasRenderer.SetColor(useAlpha ? targetColor : new Color(targetColor.r, targetColor.g, targetColor.b, c.a));
		}

		public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { canvasRenderer.SetAlpha(alpha); }
	}

	public abstract class MaskableGraphic : Graphic
	{
		public bool maskable { get; set; } = true;
	}

	public class Image : MaskableGraphic
	{
		public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }
		public enum FillMethod { Horizontal = 0, Vertical = 1, Radial90 = 2, Radial180 = 3, Radial360 = 4 }

		[SerializeField] private Sprite m_Sprite;
		[SerializeField] private Type m_Type;
		[SerializeField] private float m_FillAmount = 1f;
		[SerializeField] private FillMethod m_FillMethod = FillMethod.Radial360;
		[SerializeField] private bool m_PreserveAspect;
		private Sprite m_OverrideSprite;

		public Sprite sprite { get { return m_Sprite; } set { if (m_Sprite != value) { m_Sprite = value; SetAllDirty(); } } }
		public Sprite overrideSprite { get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; } set { m_OverrideSprite = value; SetAllDirty(); } }
		public Type type { get { return m_Type; } set { m_Type = value; SetVerticesDirty(); } }
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); SetVerticesDirty(); } }
		public FillMethod fillMethod { get { return m_FillMethod; } set { m_FillMethod = value; SetVerticesDirty(); } }
		public bool preserveAspect { get { return m_PreserveAspect; } set { m_PreserveAspect = value; SetVerticesDirty(); } }

		public override Texture mainTexture { get { return overrideSprite != null ? overrideSprite.texture : null; } }

		public virtual void SetNativeSize()
		{
			Sprite s = overrideSprite;
			if (s != null && rectTransform != null)
				rectTransform.sizeDelta = s.rect.size;
		}
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField] private Texture m_Texture;
		[SerializeField] private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

		public Texture texture { get { return m_Texture; } set { if (m_Texture != value) { m_Texture = value; SetAllDirty(); } } }
		public Rect uvRect { get { return m_UVRect; } set { m_UVRect = value; SetVerticesDirty(); } }
		public override Texture mainTexture { get { return m_Texture; } }
	}

	public class Text : MaskableGraphic, ILayoutElement
	{
		[SerializeField] private string m_Text = string.Empty;
		[SerializeField] private int m_FontSize = 14;
		[SerializeField] private TextAnchor m_Alignment = TextAnchor.UpperLeft;

		public virtual string text
		{
			get { return m_Text; }
			set
			{
				string v = value ?? string.Empty;
				if (m_Text != v)
				{
					m_Text = v;
					SetVerticesDirty();
				}
			}
		}
		public int fontSize { get { return m_FontSize; } set { m_FontSize = value; SetVerticesDirty(); } }
		public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; SetVerticesDirty(); } }

		// Layout off the engine: a character is taken as half the font size wide, a line as the font size high.
		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }
		public virtual float minWidth { get { return 0f; } }
		public virtual float preferredWidth
		{
			get
			{
				int longest = 0;
				foreach (string line in m_Text.Split('\n'))
					longest = Mathf.Max(longest, line.Length);
				return longest * m_FontSize * 0.5f;
			}
		}
		public virtual float flexibleWidth { get { return -1f; } }
		public virtual float minHeight { get { return 0f; } }
		public virtual float preferredHeight { get { return m_Text.Length == 0 ? 0f : m_Text.Split('\n').Length * m_FontSize; } }
		public virtual float flexibleHeight { get { return -1f; } }
		public virtual int layoutPriority { get { return 0; } }
	}
}

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }
}
