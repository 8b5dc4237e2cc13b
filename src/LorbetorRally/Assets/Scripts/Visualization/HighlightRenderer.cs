/*
 * Drives an outline-and-overlay highlight on one renderer by writing shader properties into a
 * shared property block. The layer flags choose colors, fill, depth and priority from
 * CameraHighlight.currentSettings, and the channel chooses the highlight color. While enabled, the
 * object moves to the highlight layer and its top rendering-layer bit is set when on; disabling
 * restores both. Properties are reapplied whenever the settings change, and on every late update
 * while PulseFill is set.
 */
using System;

using UnityEngine;
using UnityEngine.Serialization;
using UpdateDispatching;
using Lorbetor.Rendering;

namespace Lorbetor
{
	[ExecuteAlways]
	public class HighlightRenderer: MonoBehaviour, ILateUpdateHandler {
		/// <summary>
		/// The number of highlight color channels, which matches the length of the array that
		/// HighlightSettings keeps.
		/// </summary>
		public const int ChannelMax = 4;
		
		/// <summary>
		/// These flags combine. Highlight takes precedence over Selection, and any other mix falls
		/// back to the frozen look.
		/// </summary>
		public enum Layer
		{
			None = 0,
			Highlight = 1 << 0,
			Selection = 1 << 1,
			Frozen = 1 << 2,
			PulseFill = 1 << 3,
			Invalid = 1 << 4
		}

		int m_Channel;
		Layer m_Layer;
		[HideInInspector, SerializeField]
		Renderer m_Renderer;
		[NonSerialized]
		private UpdateContract m_UpdateContract;
		bool m_IsOn = true;

		static MaterialPropertyBlock s_PropBlock;

		int m_DefaultGameObjectLayer;
		uint m_DefaultMask;

		public int channel {
			get { return m_Channel; }
			set { 
				// Out-of-range channels are clamped, so 7 becomes 3 and -1 becomes 0.
				m_Channel = Mathf.Clamp(value, 0, ChannelMax - 1);
				UpdateMaterialPropertyBlock();
			}
		}

		public Layer layer {
			get { return m_Layer; }
			set { 
				if(m_Layer != value) {
					m_Layer = value;
					UpdateMaterialPropertyBlock();
					if ((m_Layer & Layer.PulseFill) != 0) {
						// Registering for late updates when PulseFill is present lets the fill
						// animate every frame.
						m_UpdateContract.TryRegisterLateUpdate(this);
					}
				}
			}
		}

		public bool isOn {
			get {
				return m_IsOn;
			}
			set {
				if(m_IsOn != value) {
					m_IsOn = value;
					if (value) {
						// 0x80000000 sets only the top rendering-layer bit, and 0x7FFFFFFF sets
						// every other bit.
						m_Renderer.renderingLayerMask = 0x80000000;
					}
					else {
						m_Renderer.renderingLayerMask = 0x7FFFFFFF;
					}

					UpdateMaterialPropertyBlock();
				}
			}
		}

		private void OnValidate() {
			var renderer = GetComponent<Renderer>();
			if (renderer != m_Renderer) {
				m_Renderer = renderer;
			}
		}

		private void Awake() {
			if(m_Renderer == null) {
				m_Renderer = GetComponent<Renderer>();
			}

			// The original layer is saved so that OnDisable can restore it.
			m_DefaultGameObjectLayer = gameObject.layer;
		}

		private void OnEnable() {
			gameObject.layer = Layers.highlight;
			if(m_IsOn) {
				m_Renderer.renderingLayerMask = 0x80000000;
				UpdateMaterialPropertyBlock();
			}

			if ((m_Layer & Layer.PulseFill) != 0) {
				m_UpdateContract.TryRegisterLateUpdate(this);
			}

			CameraHighlight.onCurrentSettingsChanged += UpdateMaterialPropertyBlock;
		}

		private void OnDisable() {
			gameObject.layer = m_DefaultGameObjectLayer;
			if(m_IsOn) {
				m_Renderer.renderingLayerMask = 0x7FFFFFFF;
			}

			m_UpdateContract.TryDeregisterLateUpdate(this);
			
			CameraHighlight.onCurrentSettingsChanged -= UpdateMaterialPropertyBlock;
		}

		/// <summary>
		/// The new layer takes effect at once only when the highlight is not applied; otherwise it
		/// is used at the next disable.
		/// </summary>
		public void SetDefaultGameObjectLayer(int inLayer) {
			m_DefaultGameObjectLayer = inLayer;

			if (!m_IsOn || !isActiveAndEnabled) {
				gameObject.layer = m_DefaultGameObjectLayer;
			}
		}

		void UpdateMaterialPropertyBlock() {
			HighlightSettings settings = CameraHighlight.currentSettings;
			// Nothing is written without settings, while off, or with no flags, so the renderer
			// keeps its last properties.
			if(settings != null && m_IsOn && m_Layer != 0) {
				if(s_PropBlock == null) {
					s_PropBlock = new MaterialPropertyBlock();
				}
				
				// The block is static and shared by every instance, so it is cleared and refilled
				// from this renderer before each use.
				s_PropBlock.Clear();
				m_Renderer.GetPropertyBlock(s_PropBlock);

				Color outlineColor = Color.black;
				Color overlayColor = Color.clear;
				float depth = 0.7f;
				float overlayFill = settings.overlayFill;
				int priority = 7;

				// Priority is 1 for Highlight, 3 for Selection, 5 for Invalid alone and 7
				// otherwise; PulseFill lowers it by one.
				if ((m_Layer & Layer.Highlight) != 0) {
					priority = 1;
					depth = 0.1f;
					overlayColor = RenderHighlightObjectsPass.useOverrideColor ? RenderHighlightObjectsPass.overrideColor : settings.highlightColors[m_Channel];
					// When Selection is also set, the outline takes the selection color, unless
					// the override color is active.
					outlineColor = ((m_Layer & Layer.Selection) != 0 && !RenderHighlightObjectsPass.useOverrideColor) ? settings.selectionColor : overlayColor;
				} else if ((m_Layer & Layer.Selection) != 0) {
					priority = 3;
					depth = 0.3f;
					overlayColor = outlineColor = settings.selectionColor;
				} else {
					overlayColor = outlineColor = settings.freezeColor;
					overlayFill = settings.freezeFill;
				}

				if((m_Layer & Layer.Invalid) != 0) {
					overlayColor = settings.invalidColor;
					overlayFill = settings.invalidFill;

					// Invalid takes over the outline, depth and priority only when neither
					// Highlight nor Selection is set.
					if((m_Layer & (Layer.Highlight | Layer.Selection)) == 0) {
						outlineColor = settings.invalidColor;
						priority = 5;
						depth = 0.5f;
					}
				}

				if((m_Layer & Layer.PulseFill) != 0) {
					priority--;
					float lerp = Mathf.PingPong(Time.time, 1);
					// The fill swings between its setting and 1, one second each way. A fill of
					// 0.2 with a lerp of 0.5 gives 0.6.
					overlayFill = (1 - overlayFill) * lerp + overlayFill;
				}

				s_PropBlock.SetColor("_OutlineColor", outlineColor);
				s_PropBlock.SetColor("_OutlineFillColor", overlayColor);
				s_PropBlock.SetFloat("_OutlineFill", overlayFill);
				s_PropBlock.SetFloat("_OutlineThickness", settings.lineThickness);
				s_PropBlock.SetFloat("_OutlineDepth", depth);
				s_PropBlock.SetFloat("_Priority", priority);

				m_Renderer.SetPropertyBlock(s_PropBlock);
				// The sorting order mirrors the shader priority.
				m_Renderer.sortingOrder = priority;
			}
		}

		void ILateUpdateHandler.OnLateUpdate() {
			UpdateMaterialPropertyBlock();
		}
	}
}
