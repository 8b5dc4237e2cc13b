// Stand-in of Unity's UI graphics (Graphic, Image, RawImage, Text, RectMask2D, VertexHelper, UIVertex) for running Lorbetor off the engine: values are kept, nothing is drawn.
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
	}
}

namespace UnityEngine.UI
{
	/// <summary>The vertices and indices a graphic fills in; nothing draws them off the engine.</summary>
	public class VertexHelper : System.IDisposable
	{
		private readonly List<UIVertex> m_Vertices = new List<UIVertex>();
		private readonly List<int> m_Indices = new List<int>();

		public void Clear()
		{
			m_Vertices.Clear();
			m_Indices.Clear();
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

		public void Dispose() { Clear(); }
	}

	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] private Material m_Material;
		[SerializeField] private Color m_Color = Color.white;
		[SerializeField] private bool m_RaycastTarget = true;

		public static Material defaultGraphicMaterial { get; } = new Material(Shader.Find("UI/Default"));

		public virtual Color color { get { return m_Color; } set { if (m_Color != value) { m_Color = value; SetVerticesDirty(); } } }
		public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
		public virtual Material defaultMaterial { get { return defaultGraphicMaterial; } }
		public virtual Material material { get { return m_Material != null ? m_Material : defaultMaterial; } set { m_Material = value; } }
		/// <summary>
		/// Null in this stub; Unity's Graphic returns its white texture by default.
		/// </summary>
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

		/// <summary>Nothing is drawn off the engine, so a graphic has no mesh to rebuild.</summary>
		public virtual void SetAllDirty() { }
		public virtual void SetVerticesDirty() { }

		/// <summary>
		/// Only clears the helper, so no quad is built; Unity fills one quad over the rect in the
		/// graphic's color.
		/// </summary>
		protected virtual void OnPopulateMesh(VertexHelper vh) { vh.Clear(); }

		/// <summary>Active, and not hidden from raycasts by a canvas group above it that does not block them.</summary>
		public virtual bool Raycast(Vector2 sp, Camera eventCamera)
		{
			if (!isActiveAndEnabled)
				return false;
			// Only canvas groups are consulted here; Unity also asks every ICanvasRaycastFilter on
			// the way up, such as a mask or an image's alpha test, and stops the walk at a canvas
			// that overrides sorting.
			for (Transform t = transform; t != null; t = t.parent)
			{
				CanvasGroup group = t.GetComponent<CanvasGroup>();
				if (group == null || !group.enabled)
					continue;
				if (!group.blocksRaycasts)
					return false;
				if (group.ignoreParentGroups)
					return true;
			}
			return true;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			SetAllDirty();
		}

		public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
		{
			// Duration and ignoreTimeScale are ignored and the renderer's color changes at once,
			// where Unity fades it over the duration.
			Color c = canvasRenderer.GetColor();
			canvasRenderer.SetColor(useAlpha ? targetColor : new Color(targetColor.r, targetColor.g, targetColor.b, c.a));
		}

		/// <summary>
		/// Set at once as well, where Unity fades the alpha over the duration.
		/// </summary>
		public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { canvasRenderer.SetAlpha(alpha); }
	}

	public abstract class MaskableGraphic : Graphic { }

	/// <summary>Nothing is drawn, so it clips only what the raycasters find: its children's graphics outside its rectangle.</summary>
	public class RectMask2D : UIBehaviour
	{
		public RectTransform rectTransform { get { return (RectTransform) transform; } }
	}

	public class Image : MaskableGraphic
	{
		public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }

		[SerializeField] private Sprite m_Sprite;
		[SerializeField] private Type m_Type;
		[SerializeField] private float m_FillAmount = 1f;
		private Sprite m_OverrideSprite;

		public Sprite sprite { get { return m_Sprite; } set { if (m_Sprite != value) { m_Sprite = value; SetAllDirty(); } } }
		public Sprite overrideSprite { get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; } set { m_OverrideSprite = value; SetAllDirty(); } }
		public Type type { get { return m_Type; } set { m_Type = value; SetVerticesDirty(); } }
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); SetVerticesDirty(); } }

		public override Texture mainTexture { get { return overrideSprite != null ? overrideSprite.texture : null; } }
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField] private Texture m_Texture;

		public Texture texture { get { return m_Texture; } set { if (m_Texture != value) { m_Texture = value; SetAllDirty(); } } }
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
