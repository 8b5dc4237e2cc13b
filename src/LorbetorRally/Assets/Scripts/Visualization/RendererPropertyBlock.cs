/*
 * Holds a renderer and a property block created in Awake, so callers can fill the block and push
 * it with Apply. Require returns the component on a given behaviour's object, adding one if it is
 * absent.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Lorbetor {
	public class RendererPropertyBlock : MonoBehaviour {
		[SerializeField, HideInInspector] private Renderer m_Renderer;
		private MaterialPropertyBlock m_Block;

		public RendererPropertyBlock Require(MonoBehaviour behavior) {
			RendererPropertyBlock block = behavior.GetComponent<RendererPropertyBlock>();
			if(!block) {
				block = behavior.gameObject.AddComponent<RendererPropertyBlock>();
			}

			return block;
		}

		public Renderer renderer {
			get { return m_Renderer; }
		}
		public MaterialPropertyBlock block {
			get { return m_Block; }
		}

		private void OnValidate() {
			m_Renderer = GetComponent<Renderer>();
		}

		private void Awake() {
			if(!m_Renderer) {
				m_Renderer = GetComponent<Renderer>();
			}

			// The block starts empty each Awake, and Apply pushes the whole block, replacing
			// whatever block the renderer had.
			m_Block = new MaterialPropertyBlock();
		}

		public void Apply() {
			m_Renderer.SetPropertyBlock(m_Block);
		}
	}
}
