/*
 * Tracks whether the pointer is over this menu entry. The event system calls the explicit pointer
 * enter and exit handlers, which set IsHighlighted to true and false.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Lorbetor
{
    /// <summary>
    /// The "copy" entry of the console's right-click menu: highlighted while the pointer is over it.
    /// </summary>
    public class RightClickCopy : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public bool IsHighlighted { get; set; }

        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
        {
            IsHighlighted = true;
        }

        void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
        {
            IsHighlighted = false;
        }
    }
}
