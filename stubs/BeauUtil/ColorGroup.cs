// Replacement of BeauUtil's ColorGroup, written from how Lorbetor calls it.
using UnityEngine;

namespace BeauUtil
{
	/// <summary>
	/// Holds one color (with alpha) and a visibility for a group of renderers,
	/// and applies them to the renderers on this GameObject and its children.
	/// </summary>
	public class ColorGroup : MonoBehaviour
	{
		[SerializeField] private Color m_Color = Color.white;
		[SerializeField] private bool m_Visible = true;

		[System.NonSerialized] private Renderer[] m_Renderers;

		public Color Color
		{
			get { return m_Color; }
			set { SetColor(value); }
		}

		public bool Visible
		{
			get { return m_Visible; }
			set
			{
				if (m_Visible == value)
					return;
				m_Visible = value;
				ApplyVisible();
			}
		}

		public Color GetColor()
		{
			return m_Color;
		}

		public void SetColor(Color inColor)
		{
			m_Color = inColor;
			ApplyColor();
		}

		public float GetAlpha()
		{
			return m_Color.a;
		}

		public void SetAlpha(float inAlpha)
		{
			m_Color.a = inAlpha;
			ApplyColor();
		}

		private void Awake()
		{
			ApplyColor();
			ApplyVisible();
		}

		private Renderer[] Renderers
		{
			get
			{
				if (m_Renderers == null)
					m_Renderers = GetComponentsInChildren<Renderer>(true);
				return m_Renderers;
			}
		}

		private void ApplyColor()
		{
			Renderer[] renderers = Renderers;
			for (int i = 0; i < renderers.Length; ++i)
			{
				if (renderers[i])
					renderers[i].material.color = m_Color;
			}
		}

		private void ApplyVisible()
		{
			Renderer[] renderers = Renderers;
			for (int i = 0; i < renderers.Length; ++i)
			{
				if (renderers[i])
					renderers[i].enabled = m_Visible;
			}
		}
	}
}
