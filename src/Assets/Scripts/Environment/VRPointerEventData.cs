/*
 * Tells pointer events from a VR hand apart from mouse events: a hand raises this subclass
 * carrying the hand, and both extension methods downcast any event to find it, answering false or
 * null for plain events.
 */
using UnityEngine.EventSystems;

namespace Lorbetor
{
    /// <summary>
    /// Pointer event raised by a VR hand.
    /// </summary>
    public class VRPointerEventData : PointerEventData
    {
        public VRHandBase hand;

        public VRPointerEventData(EventSystem inEventSystem) : base(inEventSystem)
        {
        }
    }

    static public class PointerEventDataExtensions
    {
        /// <summary>
        /// Returns if the event was raised by a VR hand (not the mouse).
        /// </summary>
        static public bool IsHandPointer(this PointerEventData inData)
        {
            VRPointerEventData vrData = inData as VRPointerEventData;
            // A VR event whose hand was never set still counts as not a hand pointer.
            return vrData != null && vrData.hand != null;
        }

        /// <summary>
        /// Returns the VR hand that raised the event, or null.
        /// </summary>
        static public VRHandBase GetHand(this PointerEventData inData)
        {
            VRPointerEventData vrData = inData as VRPointerEventData;
            return vrData != null ? vrData.hand : null;
        }
    }
}
