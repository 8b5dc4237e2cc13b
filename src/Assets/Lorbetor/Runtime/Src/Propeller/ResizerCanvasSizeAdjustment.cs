/*
 * Resizes a canvas to follow a resizer. On every resize it sets the RectTransform's sizeDelta to
 * m_SizeModifier times the resizer's x and y size, ignoring z and the passed sizes.
 */
using BeauRoutine;
using Filament.Diagnostics;
using Filament.Utils;
using UnityEngine;

namespace Lorbetor
{
	public class CanvasSizeMatcher : MonoBehaviour
	{
		[SerializeField] private ResizerBase m_Resizer;
		[SerializeField] private Canvas m_Canvas;
		[SerializeField, ReadOnly] private Vector2 m_SizeModifier = Vector2.zero;
		// scale the size of the Ruler Hologram
		void Awake()
		{
			m_Resizer.onResize += delegate (Vector3Int oldSize, Vector3Int newSize)
			{
				((RectTransform)m_Canvas.transform).sizeDelta = m_SizeModifier * (Vector2)(Vector3)m_Resizer.size;
			};
		}
	}
}
