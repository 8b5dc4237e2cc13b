/*
 * Stacks an ItemView's item RectTransforms vertically under this RectTransform. Each item is
 * stretched to this object's width minus the left and right margins, and the object resizes itself
 * to the total height. It then culls the list, activating only items that overlap the ScrollRect's
 * viewport. Layout runs on ItemView reload (resetting the scroll if configured) and on enable, and
 * OnScroll re-runs the culling as the view moves. m_Items records the laid-out items and their
 * heights, so the culling can rebuild positions with the same padding arithmetic Layout uses.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    [RequireComponent(typeof(RectTransform))]
    public class ListViewLayoutGroup : MonoBehaviour, ILayoutElement
    {
        [SerializeField]
        private ItemView m_ItemView;
        [SerializeField]
        private ScrollRect m_ScrollView;

        [SerializeField]
        private bool m_ResetScrollOnReload = true;
        [SerializeField]
        private bool m_LayoutOnEnable = true;
        [SerializeField]
        private float m_TopMargin;
        [SerializeField]
        private float m_BottomMargin;
        [SerializeField]
        private float m_LeftMargin;
        [SerializeField]
        private float m_RightMargin;
        [SerializeField]
        private float m_Padding;

        private struct Item
        {
            public RectTransform rectTransform;
            public float height;

            public Item(RectTransform rectTransform, float height)
            {
                this.rectTransform = rectTransform;
                this.height = height;
            }
        }

        /// <summary>
        /// Holds the items from the last Layout, in order, with the heights they were sized to;
        /// OnScroll depends on this to place them without reading their transforms.
        /// </summary>
        private List<Item> m_Items = new List<Item>();

        private void Awake()
        {
            if (m_ScrollView != null)
            {
                m_ScrollView.onValueChanged.AddListener(OnScroll);
            }

            if (m_ItemView != null)
            {
                m_ItemView.onReload += OnReload;
            }
        }

        private void OnEnable()
        {
            if(m_LayoutOnEnable && m_ItemView != null)
            {
                // Layout skips inactive items, and OnScroll may have deactivated some, so all
                // recorded items are switched on first or they would drop out of the layout.
                for (int i = 0; i < m_Items.Count; ++i)
                {
                    if (m_Items[i].rectTransform != null)
                    {
                        m_Items[i].rectTransform.gameObject.SetActive(true);
                    }
                }
                Layout(m_ItemView.items, false);
            }
        }

        private void Layout(IReadOnlyList<RectTransform> inItems, bool inResetScroll)
        {
            m_Items.Clear();

            RectTransform selfRectTransform = (RectTransform)transform;

            // Starting at padding above the top margin, with padding subtracted before each item,
            // puts the first item at -top and leaves padding between items. Example: top 10,
            // padding 5, heights 30 and 40, bottom 10 place the items at -10 and -45, and the
            // height becomes 95.
            float curY = -m_TopMargin + m_Padding;
            float width = selfRectTransform.rect.width - (m_RightMargin + m_LeftMargin);
            for (int i = 0; i < inItems.Count; ++i)
            {
                // Items already inactive are left out of the stack and out of m_Items.
                if (!inItems[i].gameObject.activeSelf)
                {
                    continue;
                }

                curY -= m_Padding;

                RectTransform itemRect = inItems[i];
                float itemHeight = itemRect.rect.height;

                itemRect.SetParent(selfRectTransform, false);
                // A top-left pivot with top-stretched anchors means anchoredPosition.y is the
                // item's top edge. Setting the horizontal size under stretched anchors makes the
                // item exactly width wide, starting at the left margin.
                itemRect.pivot = new Vector2(0, 1);
                itemRect.anchorMin = new Vector2(0, 1);
                itemRect.anchorMax = new Vector2(1, 1);
                itemRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, itemHeight);
                itemRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
                itemRect.anchorMin = new Vector2(0, 1);
                itemRect.anchorMax = new Vector2(1, 1);
                itemRect.anchoredPosition = new Vector2(m_LeftMargin, curY);

                m_Items.Add(new Item(itemRect, itemHeight));

                curY -= itemHeight;
            }

            curY -= m_BottomMargin;
            // curY is negative here, so its negation is the total content height.
            selfRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, -curY);

            if (m_ScrollView != null)
            {
                if (inResetScroll && m_ResetScrollOnReload)
                {
                    m_ScrollView.normalizedPosition = new Vector2(0, 1);
                }
                // Culling is re-run at once so the visible set matches the new layout.
                OnScroll(m_ScrollView.normalizedPosition);
            }
        }

        private void OnReload(IReadOnlyList<RectTransform> inItems)
        {
            Layout(inItems, true);
        }

        private void OnScroll(Vector2 inPos)
        {
            // minY is the content-space y of the viewport's top edge and maxY is the bottom edge.
            // For example, content scrolled 100 with a 200 viewport gives a window from -100 to
            // -300.
            float minY = -((RectTransform)transform).anchoredPosition.y;
            float maxY = minY - m_ScrollView.viewport.rect.height;

            float curY = -m_TopMargin + m_Padding;
            for(int i = 0; i < m_Items.Count; ++i)
            {
                Item item = m_Items[i];
                curY -= m_Padding;
                float itemMax = curY;
                float itemMin = itemMax - item.height;
                // An item stays active if its span overlaps the window at all. Example: an item
                // from -290 to -330 overlaps a -100..-300 window and stays active, while one from
                // -10 to -40 is hidden.
                bool isActive = itemMin < minY && itemMax > maxY;
                item.rectTransform.gameObject.SetActive(isActive);

                curY = itemMin;
            }
        }

        #region Layout Element

        float ILayoutElement.minWidth
        {
            get { return 0; }
        }

        float ILayoutElement.preferredWidth
        {
            // Preferred sizes report the current sizeDelta, so a parent layout sees the height
            // Layout set on this object.
            get { return ((RectTransform)transform).sizeDelta.x; }
        }

        float ILayoutElement.flexibleWidth
        {
            get { return 0; }
        }

        float ILayoutElement.minHeight
        {
            get { return 0; }
        }

        float ILayoutElement.preferredHeight
        {
            get { return ((RectTransform)transform).sizeDelta.y; }
        }

        float ILayoutElement.flexibleHeight
        {
            get { return 0; }
        }

        int ILayoutElement.layoutPriority
        {
            get { return 0; }
        }

        void ILayoutElement.CalculateLayoutInputHorizontal()
        {

        }

        void ILayoutElement.CalculateLayoutInputVertical()
        {
            
        }

        #endregion
    }
}
