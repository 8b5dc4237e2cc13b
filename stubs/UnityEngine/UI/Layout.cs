// Stand-in of Unity's UI layout components for running Lorbetor off the engine: the groups place their active children at the frame's end (grid cells; a stack at the children's or their layout elements' preferred sizes), and a content size fitter sizes its rect to its group's stack.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	[Serializable]
	public class RectOffset
	{
		[SerializeField] private int m_Left;
		[SerializeField] private int m_Right;
		[SerializeField] private int m_Top;
		[SerializeField] private int m_Bottom;

		public RectOffset() { }
		public RectOffset(int left, int right, int top, int bottom)
		{
			m_Left = left;
			m_Right = right;
			m_Top = top;
			m_Bottom = bottom;
		}

		public int left { get { return m_Left; } set { m_Left = value; } }
		public int right { get { return m_Right; } set { m_Right = value; } }
		public int top { get { return m_Top; } set { m_Top = value; } }
		public int bottom { get { return m_Bottom; } set { m_Bottom = value; } }
		public int horizontal { get { return m_Left + m_Right; } }
		public int vertical { get { return m_Top + m_Bottom; } }
	}
}

namespace UnityEngine.UI
{
	public interface ILayoutElement
	{
		void CalculateLayoutInputHorizontal();
		void CalculateLayoutInputVertical();
		float minWidth { get; }
		float preferredWidth { get; }
		float flexibleWidth { get; }
		float minHeight { get; }
		float preferredHeight { get; }
		float flexibleHeight { get; }
		int layoutPriority { get; }
	}

	public class LayoutElement : UIBehaviour, ILayoutElement
	{
		[SerializeField] private bool m_IgnoreLayout;
		[SerializeField] private float m_MinWidth = -1f;
		[SerializeField] private float m_MinHeight = -1f;
		[SerializeField] private float m_PreferredWidth = -1f;
		[SerializeField] private float m_PreferredHeight = -1f;
		[SerializeField] private float m_FlexibleWidth = -1f;
		[SerializeField] private float m_FlexibleHeight = -1f;
		[SerializeField] private int m_LayoutPriority = 1;

		public virtual bool ignoreLayout { get { return m_IgnoreLayout; } set { m_IgnoreLayout = value; } }
		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }
		public virtual float minWidth { get { return m_MinWidth; } set { m_MinWidth = value; } }
		public virtual float minHeight { get { return m_MinHeight; } set { m_MinHeight = value; } }
		public virtual float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; } }
		public virtual float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
		public virtual float flexibleWidth { get { return m_FlexibleWidth; } set { m_FlexibleWidth = value; } }
		public virtual float flexibleHeight { get { return m_FlexibleHeight; } set { m_FlexibleHeight = value; } }
		public virtual int layoutPriority { get { return m_LayoutPriority; } set { m_LayoutPriority = value; } }
	}

	/// <summary>
	/// Places its direct active children (less those whose layout element ignores layout) inside its rect less the
	/// padding, where child alignment puts them; Unity does it before the canvas draws, the stand-in each LateUpdate.
	/// </summary>
	public abstract class LayoutGroup : UIBehaviour, ILayoutElement
	{
		[SerializeField] protected RectOffset m_Padding = new RectOffset();
		[SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

		public RectOffset padding { get { return m_Padding; } set { m_Padding = value; } }
		public TextAnchor childAlignment { get { return m_ChildAlignment; } set { m_ChildAlignment = value; } }

		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }
		/// <summary>
		/// Fixed values: minimum sizes stay 0, and so do preferred sizes wherever a group does not
		/// override them (the grid), where Unity totals the children's; a content size fitter on a
		/// grid thus sets its rect to 0.
		/// </summary>
		public virtual float minWidth { get { return 0f; } }
		public virtual float preferredWidth { get { return 0f; } }
		public virtual float flexibleWidth { get { return -1f; } }
		public virtual float minHeight { get { return 0f; } }
		public virtual float preferredHeight { get { return 0f; } }
		public virtual float flexibleHeight { get { return -1f; } }
		public virtual int layoutPriority { get { return 0; } }

		protected virtual void LateUpdate() { SetLayout(); }

		/// <summary>Sets the children's rects.</summary>
		internal void SetLayout()
		{
			SetLayout(Children());
		}

		/// <summary>The children that it lays out.</summary>
		protected List<RectTransform> Children()
		{
			List<RectTransform> children = new List<RectTransform>();
			foreach (Transform child in transform)
			{
				LayoutElement element = child.GetComponent<LayoutElement>();
				if (child is RectTransform && child.gameObject.activeInHierarchy && (element == null || !element.enabled || !element.ignoreLayout))
					children.Add((RectTransform) child);
			}
			return children;
		}

		protected abstract void SetLayout(List<RectTransform> inChildren);

		/// <summary>Where a block of the given size starts on an axis (0 from the left, 1 from the top), by padding and child alignment.</summary>
		protected float GetStartOffset(int inAxis, float inRequired)
		{
			Rect r = ((RectTransform) transform).rect;
			float available = inAxis == 0 ? r.width - m_Padding.horizontal : r.height - m_Padding.vertical;
			float alignment = (inAxis == 0 ? (int) m_ChildAlignment % 3 : (int) m_ChildAlignment / 3) * 0.5f;
			return (inAxis == 0 ? m_Padding.left : m_Padding.top) + (available - inRequired) * alignment;
		}

		static protected void SetChildAlongAxis(RectTransform inChild, int inAxis, float inPos, float inSize)
		{
			inChild.SetInsetAndSizeFromParentEdge(inAxis == 0 ? RectTransform.Edge.Left : RectTransform.Edge.Top, inPos, inSize);
		}
	}

	/// <summary>Stacks the children along its axis with spacing, each at its layout element's preferred size, else its own.</summary>
	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		[SerializeField] protected float m_Spacing;

		public float spacing { get { return m_Spacing; } set { m_Spacing = value; } }

		protected abstract int axis { get; }

		public override float preferredWidth { get { return Preferred(0); } }
		public override float preferredHeight { get { return Preferred(1); } }

		/// <summary>Its size on an axis that holds its children: stacked with the spacing along its own axis, the largest across it, with the padding.</summary>
		private float Preferred(int inAxis)
		{
			List<RectTransform> children = Children();
			float size = inAxis == axis ? m_Spacing * Mathf.Max(0, children.Count - 1) : 0;
			foreach (RectTransform child in children)
				size = inAxis == axis ? size + Size(child, inAxis) : Mathf.Max(size, Size(child, inAxis));
			return size + (inAxis == 0 ? m_Padding.horizontal : m_Padding.vertical);
		}

		protected override void SetLayout(List<RectTransform> inChildren)
		{
			float required = m_Spacing * (inChildren.Count - 1);
			foreach (RectTransform child in inChildren)
				required += Size(child, axis);
			float pos = GetStartOffset(axis, required);
			foreach (RectTransform child in inChildren)
			{
				float across = Size(child, 1 - axis), along = Size(child, axis);
				SetChildAlongAxis(child, 1 - axis, GetStartOffset(1 - axis, across), across);
				SetChildAlongAxis(child, axis, pos, along);
				pos += along + m_Spacing;
			}
		}

		static private float Size(RectTransform inChild, int inAxis)
		{
			// Only a LayoutElement is read, so a child's Text or nested group gives no preferred
			// size, and there is no control-size or force-expand setting; Unity asks every layout
			// element on the child by priority and can stretch children into spare space.
			LayoutElement element = inChild.GetComponent<LayoutElement>();
			float preferred = element == null || !element.enabled ? -1 : inAxis == 0 ? element.preferredWidth : element.preferredHeight;
			return preferred >= 0 ? preferred : inChild.rect.size[inAxis];
		}
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		protected override int axis { get { return 1; } }
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		protected override int axis { get { return 0; } }
	}

	/// <summary>Cells of cellSize with spacing, from the upper left corner, filling rows as wide as the rect holds.</summary>
	public class GridLayoutGroup : LayoutGroup
	{
		[SerializeField] protected Vector2 m_CellSize = new Vector2(100f, 100f);
		[SerializeField] protected Vector2 m_Spacing = Vector2.zero;

		public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; } }
		public Vector2 spacing { get { return m_Spacing; } set { m_Spacing = value; } }

		protected override void SetLayout(List<RectTransform> inChildren)
		{
			if (inChildren.Count == 0)
				return;
			float width = ((RectTransform) transform).rect.width;
			// Columns come from the width alone; Unity's grid also offers other start corners and
			// axes and a fixed row or column count.
			int columns = Mathf.Clamp(Mathf.FloorToInt((width - m_Padding.horizontal + m_Spacing.x + 0.001f) / (m_CellSize.x + m_Spacing.x)), 1, inChildren.Count);
			int rows = Mathf.CeilToInt((float) inChildren.Count / columns);
			float startX = GetStartOffset(0, columns * m_CellSize.x + (columns - 1) * m_Spacing.x);
			float startY = GetStartOffset(1, rows * m_CellSize.y + (rows - 1) * m_Spacing.y);
			for (int i = 0; i < inChildren.Count; i++)
			{
				SetChildAlongAxis(inChildren[i], 0, startX + (m_CellSize.x + m_Spacing.x) * (i % columns), m_CellSize.x);
				SetChildAlongAxis(inChildren[i], 1, startY + (m_CellSize.y + m_Spacing.y) * (i / columns), m_CellSize.y);
			}
		}
	}

	/// <summary>Sizes its rect on each fitted axis to the size that its layout group asks for; Unity does it with the layout, the stand-in each LateUpdate.</summary>
	public class ContentSizeFitter : UIBehaviour
	{
		public enum FitMode { Unconstrained = 0, MinSize = 1, PreferredSize = 2 }

		[SerializeField] protected FitMode m_HorizontalFit = FitMode.Unconstrained;
		[SerializeField] protected FitMode m_VerticalFit = FitMode.Unconstrained;

		public FitMode horizontalFit { get { return m_HorizontalFit; } set { m_HorizontalFit = value; } }
		public FitMode verticalFit { get { return m_VerticalFit; } set { m_VerticalFit = value; } }

		protected virtual void LateUpdate()
		{
			// Only a layout group on this object is asked, so a fitter beside a Text or a
			// LayoutElement alone sets the size to 0; Unity asks every layout element there.
			ILayoutElement group = GetComponent<LayoutGroup>();
			for (int axis = 0; axis < 2; axis++)
			{
				FitMode fit = axis == 0 ? m_HorizontalFit : m_VerticalFit;
				if (fit == FitMode.Unconstrained)
					continue;
				float size = group == null ? 0 : fit == FitMode.MinSize ? (axis == 0 ? group.minWidth : group.minHeight) : (axis == 0 ? group.preferredWidth : group.preferredHeight);
				((RectTransform) transform).SetSizeWithCurrentAnchors((RectTransform.Axis) axis, size);
			}
		}
	}

	public static class LayoutRebuilder
	{
		/// <summary>Lays out the groups on the root and under it.</summary>
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
		{
			// Content size fitters are not run here, so a fitted rect changes only at its next
			// LateUpdate, whereas Unity's rebuild also applies the fitters under the root.
			foreach (LayoutGroup group in layoutRoot.GetComponentsInChildren<LayoutGroup>())
				group.SetLayout();
		}
	}
}
