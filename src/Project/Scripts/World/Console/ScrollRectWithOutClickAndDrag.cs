/*
 * Keeps a ScrollRect from moving under the pointer by overriding its four drag callbacks with
 * empty bodies. Scroll-wheel input still reaches the inherited scroll handling, which is not
 * overridden.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Lorbetor
{
    /// <summary>
    /// A scroll view that scrolls with the wheel only: clicking and dragging in it (to select text) does not move it.
    /// </summary>
    public class ScrollRectWithOutClickAndDrag : ScrollRect
    {
        public override void OnInitializePotentialDrag(PointerEventData eventData) { }
        public override void OnBeginDrag(PointerEventData eventData) { }
        public override void OnDrag(PointerEventData eventData) { }
        public override void OnEndDrag(PointerEventData eventData) { }
    }
}
