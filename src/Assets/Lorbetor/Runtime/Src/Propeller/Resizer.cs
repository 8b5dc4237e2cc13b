/*
 * Sizes a base resizer and moves attached transforms to fixed anchors on it. Every resize is
 * forwarded to m_BaseResizer, and then each anchored transform is reset to its recorded local
 * origin plus an offset built from the new size. Awake applies the start size. Init first applies
 * the original size, passed through ConstrainSize, and then the start size again.
 * m_AnchoredTransformsLocalOrigins is indexed in parallel with m_AnchoredTransforms, so it needs
 * at least as many entries.
 */
using System.Collections.Generic;
using BeauRoutine;
using Filament.Utils;
using UnityEngine;

namespace Lorbetor
{
	public class AnchoredResizer : ResizerBase
	{
		[SerializeField] private ResizerBase m_BaseResizer;
		[SerializeField] private Transform[] m_AnchoredTransforms;
		[SerializeField, ReadOnly] private List<Vector3> m_AnchoredTransformsLocalOrigins = new List<Vector3>();
		[SerializeField] private SimpleResizeAnchor m_AnchorPosition;
		[SerializeField] private Vector3Int m_sizeStart = Vector3Int.one;

		private void Awake()
		{
			Resize(m_sizeStart);
		}

		public override void Init()
		{
			Vector3Int tempOriginalSize = m_OriginalSize;
			ConstrainSize(ref tempOriginalSize);
			Debug.Log("Resize init m_original: " + m_OriginalSize);
			Resize(tempOriginalSize);
			Debug.Log("Resize init m_sizeStart: " + m_sizeStart);
			Resize(m_sizeStart);
		}

		protected override void OnResize(Vector3Int inSize)
		{
			m_BaseResizer.Resize(inSize);
			RepositionAnchoredItems();
		}

		private void RepositionAnchoredItems()
		{
			for (int i = 0; i < m_AnchoredTransforms.Length; i++)
			{
				switch (m_AnchorPosition)
				{
					case SimpleResizeAnchor.Side:
						// Each case starts from the recorded origin, so repeated resizes don't
						// stack offsets.
						m_AnchoredTransforms[i].localPosition = m_AnchoredTransformsLocalOrigins[i];
						// Half of the growth beyond one unit: a base x size of 3 moves the
						// transform 1 unit right.
						m_AnchoredTransforms[i].localPosition += Vector3.right * (m_BaseResizer.size.x - 1) * 0.5f;

						m_AnchoredTransforms[i].localPosition += Vector3.up * (m_BaseResizer.size.y - 1) * 0.5f;
						// An even depth has no middle cell, so the transform moves half a unit
						// forward onto a cell boundary.
						if (m_Size.z % 2 == 0)
						{
							m_AnchoredTransforms[i].localPosition += Vector3.forward * 0.5f;
						}
						break;
					case SimpleResizeAnchor.Middle:
						m_AnchoredTransforms[i].localPosition = m_AnchoredTransformsLocalOrigins[i];
						m_AnchoredTransforms[i].localPosition += Vector3.right * (m_BaseResizer.size.x - 1) * 0.5f;

						// Move Center
						if(m_Size.y % 2 == 0)
						{
							// No world xyz position remain so move 1/2 extra up
							m_AnchoredTransforms[i].localPosition += Vector3.up * 0.5f;
						}
						if (m_Size.z % 2 == 0)
						{
							m_AnchoredTransforms[i].localPosition += Vector3.forward * 0.5f;
						}
						break;
					case SimpleResizeAnchor.Corner:
					default:
						// Offsets every axis at once: a size of (2,3,1) adds (0.5,1,0).
						m_AnchoredTransforms[i].localPosition = m_AnchoredTransformsLocalOrigins[i] + ((Vector3)m_Size - Vector3.one) * 0.5f;
						break;
				}
			}
		}
	}
}
