/*
 * Applies m_Color to the renderer's _BaseColor through a MaterialPropertyBlock, leaving the shared
 * material unchanged. Awake applies the serialized color, and OnValidate keeps the cached renderer
 * in step in the editor. The setter reads the current block first, so other properties already on
 * it are kept.
 */
using UnityEngine;

namespace Lorbetor {
	/// <summary>
	/// Controls the color of a renderer
	/// </summary>
	[ExecuteAlways]
	public class ColorPropertyBlock : MonoBehaviour {
		[SerializeField] private Color m_Color = Color.white; //The color to apply
		[SerializeField, HideInInspector] private Renderer m_Renderer;
		private MaterialPropertyBlock m_Block;

		/// <summary>
		/// The color assigned to the material within "_BaseColor"
		/// </summary>
		public Color color
		{
			get => m_Color;
			set {
				// With no renderer cached, the assignment is dropped entirely, including the
				// stored color.
				if (m_Renderer != null) {
					m_Color = value;

					if (m_Block == null) {
						m_Block = new MaterialPropertyBlock();
					}

					// Reading the existing block first keeps the values that other components set.
					m_Renderer.GetPropertyBlock(m_Block);
					m_Block.SetColor("_BaseColor", m_Color);
					m_Renderer.SetPropertyBlock(m_Block);
				}
			}
		}

		public Renderer renderer {
			get { return m_Renderer; }
		}
		public MaterialPropertyBlock block {
			get { return m_Block; }
		}

		private void OnValidate() {
			var renderer = GetComponent<Renderer>();
			if (m_Renderer != renderer) {
				m_Renderer = renderer;
			}
		}
		
		private void Awake() {
			UpdateMaterialColor();
		}

		/// <summary>
		/// Falls back to GetComponent when the serialized reference is missing, and stops there if
		/// there is still no renderer.
		/// </summary>
		private void UpdateMaterialColor() {
			if (!m_Renderer) {
				m_Renderer = GetComponent<Renderer>();
			}

			if (m_Block == null) {
				m_Block = new MaterialPropertyBlock();
			}

			if (m_Renderer) {
				m_Renderer.GetPropertyBlock(m_Block);
				m_Block.SetColor("_BaseColor", m_Color);
				m_Renderer.SetPropertyBlock(m_Block);
			}
		}
	}
}
