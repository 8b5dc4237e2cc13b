/*
 * Whenever this rect changes size, uniformly shrinks each listed child whose width exceeds the
 * rect's width minus m_Margin on both sides, and restores full scale to children that already fit.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace Lorbetor
{
  [RequireComponent(typeof(RectTransform))]
  public class WidthScaler : UIBehaviour
  {
    #region Inspector

    [SerializeField]
    private RectTransform[] m_Children = null;

    [SerializeField]
    private float m_Margin = 0f;

    #endregion // Inspector

    protected override void OnRectTransformDimensionsChange()
    {
      var rect = ((RectTransform)transform).rect;
      float width = rect.width - m_Margin * 2f;
      for (int i = 0; i < m_Children.Length; ++i)
      {
        RectTransform child = m_Children[i];
        float childWidth = child.rect.width;
        if (childWidth > width)
        {
          // For example, width 300, margin 10 and a child of 350 give 280 / 350 = 0.8.
          float scale = width / childWidth;
          child.localScale = new Vector3(scale, scale, 1f);
        }
        else
        {
          child.localScale = Vector3.one;
        }
      }
    }
  }
}
