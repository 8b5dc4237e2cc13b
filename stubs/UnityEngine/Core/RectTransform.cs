// Stand-in of Unity's RectTransform (anchors, pivot, size and the rect they give) for running Lorbetor off the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed partial class RectTransform : Transform
	{
		public enum Edge { Left, Right, Top, Bottom }
		public enum Axis { Horizontal, Vertical }

		private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
		private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
		private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
		private Vector2 m_SizeDelta = new Vector2(100, 100);

		public RectTransform() { }


		public Vector2 anchorMin { get { return m_AnchorMin; } set { Keep(() => m_AnchorMin = value); } }
		public Vector2 anchorMax { get { return m_AnchorMax; } set { Keep(() => m_AnchorMax = value); } }
		public Vector2 pivot { get { return m_Pivot; } set { Keep(() => m_Pivot = value); } }
		public Vector2 sizeDelta { get { return m_SizeDelta; } set { Keep(() => m_SizeDelta = value); } }

		private RectTransform parentRect { get { return m_Parent as RectTransform; } }

		/// <summary>Where the anchors put the pivot in the parent's local space, before anchoredPosition.</summary>
		private Vector2 AnchorReference()
		{
			RectTransform p = parentRect;
			if (p == null)
				return Vector2.zero;
			Rect pr = p.rect;
			Vector2 anchor = new Vector2(Mathf.Lerp(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x), Mathf.Lerp(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
			return new Vector2(pr.x + pr.width * anchor.x, pr.y + pr.height * anchor.y);
		}

		/// <summary>A change of anchors, pivot or size keeps this rect's anchoredPosition and, as its rect moves or resizes, its descendants'.</summary>
		private void Keep(Action change)
		{
			Vector2 anchored = anchoredPosition;
			List<KeyValuePair<RectTransform, Vector2>> descendants = new List<KeyValuePair<RectTransform, Vector2>>();
			AddDescendants(this, descendants);
			change();
			anchoredPosition = anchored;
			foreach (KeyValuePair<RectTransform, Vector2> kept in descendants)
				kept.Key.anchoredPosition = kept.Value;
		}

		static private void AddDescendants(Transform inParent, List<KeyValuePair<RectTransform, Vector2>> ioList)
		{
			foreach (Transform child in inParent.m_Children)
			{
				RectTransform rect = child as RectTransform;
				if (rect != null)
					ioList.Add(new KeyValuePair<RectTransform, Vector2>(rect, rect.anchoredPosition));
				AddDescendants(child, ioList);
			}
		}

		public Vector2 anchoredPosition
		{
			get
			{
				Vector2 reference = AnchorReference();
				return new Vector2(m_LocalPosition.x - reference.x, m_LocalPosition.y - reference.y);
			}
			set
			{
				Vector2 reference = AnchorReference();
				localPosition = new Vector3(value.x + reference.x, value.y + reference.y, m_LocalPosition.z);
			}
		}

		public Vector3 anchoredPosition3D
		{
			get { Vector2 a = anchoredPosition; return new Vector3(a.x, a.y, m_LocalPosition.z); }
			set { anchoredPosition = new Vector2(value.x, value.y); m_LocalPosition.z = value.z; }
		}

		public Rect rect
		{
			get
			{
				Vector2 size = m_SizeDelta;
				RectTransform p = parentRect;
				if (p != null)
				{
					Rect pr = p.rect;
					size += new Vector2(pr.width * (m_AnchorMax.x - m_AnchorMin.x), pr.height * (m_AnchorMax.y - m_AnchorMin.y));
				}
				return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
			}
		}

		public Vector2 offsetMin
		{
			get { return anchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot); }
			set
			{
				Vector2 offset = value - offsetMin;
				Vector2 anchored = anchoredPosition + Vector2.Scale(offset, Vector2.one - m_Pivot);
				Keep(() => m_SizeDelta -= offset);
				anchoredPosition = anchored;
			}
		}

		public Vector2 offsetMax
		{
			get { return anchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot); }
			set
			{
				Vector2 offset = value - offsetMax;
				Vector2 anchored = anchoredPosition + Vector2.Scale(offset, m_Pivot);
				Keep(() => m_SizeDelta += offset);
				anchoredPosition = anchored;
			}
		}

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			int i = (int) axis;
			RectTransform p = parentRect;
			float parentSize = 0;
			if (p != null)
				parentSize = i == 0 ? p.rect.width : p.rect.height;
			Vector2 delta = m_SizeDelta;
			delta[i] = size - parentSize * (m_AnchorMax[i] - m_AnchorMin[i]);
			sizeDelta = delta;
		}

		public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
		{
			int axis = (edge == Edge.Top || edge == Edge.Bottom) ? 1 : 0;
			bool end = edge == Edge.Top || edge == Edge.Right;
			float anchorValue = end ? 1 : 0;
			Vector2 min = anchorMin, max = anchorMax;
			min[axis] = anchorValue;
			max[axis] = anchorValue;
			anchorMin = min;
			anchorMax = max;
			Vector2 delta = sizeDelta;
			delta[axis] = size;
			sizeDelta = delta;
			Vector2 pos = anchoredPosition;
			pos[axis] = end ? -inset - size * (1 - m_Pivot[axis]) : inset + size * m_Pivot[axis];
			anchoredPosition = pos;
		}

		public void GetLocalCorners(Vector3[] fourCornersArray)
		{
			// An array shorter than four elements throws an index exception here, where Unity logs
			// an error and returns without filling it.
			Rect r = rect;
			fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0);
			fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0);
			fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0);
			fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0);
		}

		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			GetLocalCorners(fourCornersArray);
			for (int i = 0; i < 4; i++)
				fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
		}

		/// <summary>
		/// Empty in this stub: rect and anchoredPosition are computed on every read, so no cached
		/// layout is left to refresh as Unity's call does.
		/// </summary>
		public void ForceUpdateRectTransforms() { }
	}
}
