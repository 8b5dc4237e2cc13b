/*
 * Stores the highlight-effect settings that HighlightRenderer reads: outline thickness, plus the
 * colors and fills for the highlight, selection, frozen and invalid looks. OnValidate copies the
 * three highlight colors into a hidden array of HighlightRenderer.ChannelMax entries, and
 * renderers index that array by channel.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;

namespace Lorbetor {
	[CreateAssetMenu(menuName = "Lorbetor/Highlight Effect Settings", fileName = "HighlightEffectSettings")]
	public class HighlightSettings: ScriptableObject {
		/// <summary>
		/// FormerlySerializedAs keeps the values that were saved under the earlier field names.
		/// </summary>
		[Header("Line"), SerializeField, Range(0.1f, 12.0f), FormerlySerializedAs("lineThickness")]
		private float m_LineThickness = 1.25f;
		[Header("Overlay"), SerializeField]
		Color m_HighlightColor1 = Color.yellow;
		[SerializeField]
		Color m_HighlightColor2 = Color.green;
		[SerializeField]
		Color m_HighlightColor3 = Color.magenta;
		/// <summary>
		/// Only OnValidate fills this array, so it holds whatever was last validated in the editor.
		/// </summary>
		[SerializeField, HideInInspector]
		Color[] m_HilightColors = new Color[4];
		[SerializeField, FormerlySerializedAs("selectionColor")]
		private Color m_SelectionColor = Color.white;
		[SerializeField, Range(0, 1), FormerlySerializedAs("overlayFill")]
		private float m_OverlayFill = 0.2f;

		[Header("Frozen"), SerializeField, FormerlySerializedAs("freezeColor")]
		private Color m_FreezeColor = Color.blue;
		[SerializeField, Range(0, 1), FormerlySerializedAs("freezeFill")]
		private float m_FreezeFill = 0.2f;
		
		[Header("Invalid"), SerializeField]
		private Color m_InvalidColor = Color.red;
		[SerializeField, Range(0,1)]
		private float m_InvalidFill = 0.2f;

		public float lineThickness {
			get { return m_LineThickness; }
		}
		public Color[] highlightColors {
			get { return m_HilightColors; }
		}
		public Color selectionColor {
			get { return m_SelectionColor; }
		}
		public float overlayFill {
			get { return m_OverlayFill; }
		}
		public Color freezeColor {
			get { return m_FreezeColor; }
		}
		public float freezeFill {
			get { return m_FreezeFill; }
		}
		public Color invalidColor {
			get { return m_InvalidColor; }
		}
		public float invalidFill {
			get { return m_InvalidFill; }
		}

		private void OnValidate() {
			// The array is replaced whenever its length differs from ChannelMax, and the lines
			// below rewrite every entry.
			if (m_HilightColors.Length != HighlightRenderer.ChannelMax) {
				m_HilightColors = new Color[HighlightRenderer.ChannelMax];
			}

			m_HilightColors[0] = m_HighlightColor1;
			m_HilightColors[1] = m_HighlightColor2;
			m_HilightColors[2] = m_HighlightColor3;
			// Channels past the third are transparent, so with ChannelMax 4, channel 3 is clear.
			for (int i = 3; i < HighlightRenderer.ChannelMax; i++) {
				m_HilightColors[i] = Color.clear;
			}
		}
	}
}
