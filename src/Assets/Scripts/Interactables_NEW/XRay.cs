/*
 * Tints a renderer through a property block. When pulsing is on, it moves the alpha back and forth
 * between 0 and the configured alpha every frame. Awake creates the block, and each enable
 * restarts the pulse clock. The component registers for updates only if m_Pulse is set.
 */
using UnityEngine;
using UpdateDispatching;

namespace Lorbetor {
	public class XRay : MonoBehaviour, IUpdateHandler {
		[SerializeField]
		private Color m_Color = Color.white;
		[SerializeField]
		private bool m_Pulse = true;
		[SerializeField]
		private Renderer m_Renderer;

		private float m_Time;
		private float m_StartAlpha;
		private MaterialPropertyBlock m_PropertyBlock;

		public Color color {
			get { return m_Color; }
			// Setting the color also makes its alpha the new pulse peak. Before Awake the block is
			// null, so only the fields change and Awake applies them later.
			set {
				m_Color = value;
				m_StartAlpha = m_Color.a;
				if (m_PropertyBlock != null) {
					m_PropertyBlock.SetColor("_BaseColor", m_Color);
					if(m_Renderer) {
						m_Renderer.SetPropertyBlock(m_PropertyBlock);
					}
				}
			}
		}
		public float targetAlpha {
			get { return m_StartAlpha; }
		}

		void Awake() {
			m_StartAlpha = m_Color.a;
			m_PropertyBlock = new MaterialPropertyBlock();
			m_PropertyBlock.SetColor("_BaseColor", m_Color);
			m_Renderer.SetPropertyBlock(m_PropertyBlock);
		}

		private void OnEnable() {
			m_Time = 0;

			if (m_Pulse) {
				UpdateContract.RegisterUpdate(this);
			}
		}

		private void OnDisable() {
			if (m_Pulse) {
				UpdateContract.DeregisterUpdate(this);
			}
		}

		public void OnUpdate() {
			// PingPong rises from 0 to the start alpha and falls back again. With a start alpha of
			// 0.5, a time of 0.75 gives 0.25.
			m_Color.a = Mathf.PingPong(m_Time, m_StartAlpha);
			
			m_PropertyBlock.SetColor("_BaseColor", m_Color);
			m_Renderer.SetPropertyBlock(m_PropertyBlock);
			
			m_Time += Time.deltaTime;
		}
	}
}
