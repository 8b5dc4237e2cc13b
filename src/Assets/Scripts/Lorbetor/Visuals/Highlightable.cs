/*
 * Combines hover, selection and status flags on an object into one highlight layer and pushes it
 * to every HighlightRenderer child. Each flag setter recomputes only on change. Hand hover is
 * counted, so several hands act as one. UpdateStates gives every renderer the same layer and turns
 * them on when any flag is set. OnValidate collects the renderer array in the editor, and Awake
 * starts every renderer off.
 */
using System;
using BeauUtil;
using UnityEngine;
using UnityEngine.Serialization;

namespace Lorbetor
{
	[RequireComponent(typeof(Interactable))]
	public class Highlightable : MonoBehaviour, IHandHoverHandler
	{
		[SerializeField] private bool m_IncludeDisabledRenderers;
		/// <summary>
		/// Filled by OnValidate, so it reflects the child hierarchy as last validated in the
		/// editor; Awake and every setter use it as is.
		/// </summary>
		[SerializeField, HideInInspector, FormerlySerializedAs("m_Outlines")] private HighlightRenderer[] m_Renderers;

		private Interactable m_Interactable;

		/// <summary>
		/// Number of hands currently hovering; only the transitions from 0 to 1 and from 1 to 0
		/// refresh the highlight.
		/// </summary>
		public int handCount { get; private set; }
		public event Action<Highlightable> onHoverChanged;

		/// <summary>
		/// Any nonzero value counts as hover, the same as handCount.
		/// </summary>
		private int m_GroupHover;

		public int groupHover
		{
			get { return m_GroupHover; }
			set
			{
				if (m_GroupHover != value)
				{
					m_GroupHover = value;
					UpdateStates();
				}
			}
		}

		private bool m_IsFrozen;

		public bool isFrozen
		{
			get { return m_IsFrozen; }
			set
			{
				if (value != m_IsFrozen)
				{
					m_IsFrozen = value;
					UpdateStates();
				}
			}
		}

		private bool m_IsSelected;

		public bool isSelected
		{
			get { return m_IsSelected; }
			set
			{
				if (value != m_IsSelected)
				{
					m_IsSelected = value;
					UpdateStates();
				}
			}
		}

		private bool m_PulseFill;

		public bool pulseFill
		{
			get { return m_PulseFill; }
			set
			{
				if (value != m_PulseFill)
				{
					m_PulseFill = value;
					UpdateStates();
				}
			}
		}

		private bool m_IsInvalid;

		public bool isInvalid
		{
			get { return m_IsInvalid; }
			set
			{
				if (value != m_IsInvalid)
				{
					m_IsInvalid = value;
					UpdateStates();
				}
			}
		}

		private bool m_IsDeprecated;

		public bool isDeprecated
		{
			get { return m_IsDeprecated; }
			set
			{
				if (value != m_IsDeprecated)
				{
					m_IsDeprecated = value;
					UpdateStates();
				}
			}
		}

		private int m_Channel;

		/// <summary>
		/// Only the renderers' channel changes; the highlight layer is not recomputed.
		/// </summary>
		public int hoverChannel
		{
			get { return m_Channel; }
			set
			{
				if (value != m_Channel)
				{
					m_Channel = value;
					for (int i = 0; i < m_Renderers.Length; ++i)
					{
						m_Renderers[i].channel = value;
					}
				}
			}
		}

		public void SetRenderersEnabled(bool inEnabled)
		{
			for(int i = 0; i < m_Renderers.Length; i++)
			{
				m_Renderers[i].enabled = inEnabled;
			}
		}

		private void OnValidate()
		{
			m_Renderers = GetComponentsInChildren<HighlightRenderer>(m_IncludeDisabledRenderers);
		}

		private void OnDisable()
		{
			if (m_Interactable)
			{
				UpdateStates();
			}
		}

		private void Awake()
		{
			m_Interactable = GetComponent<Interactable>();

			for (int i = 0; i < m_Renderers.Length; ++i)
			{
				m_Renderers[i].channel = m_Channel;
				m_Renderers[i].isOn = false;
			}
		}

		public void OnHandHoverBegin(Hand hand)
		{
			// The event fires once for the first hand and once when the last one leaves, not per
			// hand.
			if (++handCount == 1)
			{
				UpdateStates();

				if (onHoverChanged != null)
				{
					onHoverChanged(this);
				}
			}
		}

		public void OnHandHoverEnd(Hand hand)
		{
			if (--handCount == 0)
			{
				UpdateStates();

				if (onHoverChanged != null)
				{
					onHoverChanged(this);
				}
			}
			// An end with no matching begin would push the count below zero; resetting to 0 lets
			// the next begin still reach 1.
			if (handCount < 0)
			{
				Debug.Log("hand count < 0: " + handCount);
				handCount = 0;
			}
		}

		public void HandHoverUpdate(Hand hand)
		{
		}

		public void SetDefaultLayer(int inLayer)
		{
			for (int i = 0, m = m_Renderers.Length; i < m; ++i)
			{
				m_Renderers[i].SetDefaultGameObjectLayer(inLayer);
			}
		}

		private HighlightRenderer.Layer GetLayer()
		{
			HighlightRenderer.Layer layer = HighlightRenderer.Layer.None;

			// Hovering
			if (handCount != 0 || m_GroupHover != 0)
				layer |= HighlightRenderer.Layer.Highlight;

			// Selecting
			if (m_IsSelected)
				layer |= HighlightRenderer.Layer.Selection;

			// Frozen
			if (m_IsFrozen)
				layer |= HighlightRenderer.Layer.Frozen;

			// Pulse Fill
			if (m_PulseFill)
				layer |= HighlightRenderer.Layer.PulseFill;

			if (m_IsInvalid)
				layer |= HighlightRenderer.Layer.Invalid;

			// Deprecated shares the Invalid layer, so the two look the same and the layer stays
			// set while either is true.
			if (m_IsDeprecated)
				layer |= HighlightRenderer.Layer.Invalid;

			return layer;
		}
		private void UpdateStates()
		{
			HighlightRenderer.Layer layer = GetLayer();
			// Renderers are on only when at least one flag contributes a layer; with no hover and
			// no flags they are all switched off.
			bool on = layer != HighlightRenderer.Layer.None;
			for (int i = 0, m = m_Renderers.Length; i < m; ++i)
			{
				m_Renderers[i].layer = layer;
				m_Renderers[i].isOn = on;
			}
		}
	}
}
