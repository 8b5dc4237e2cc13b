/*
 * On a press from a hand pointer, attaches the assigned grabbable to that hand. Presses from other
 * pointers, or with no grabbable set, are ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Lorbetor
{
	public class AttachGrabbableButton : MonoBehaviour, IPointerDownHandler
    {
        [SerializeField] private GrabbableBase m_Grabbable;
        
        public void OnPointerDown(PointerEventData inData)
		{
            if (m_Grabbable != null && inData.IsHandPointer())
            {
                Hand hand = inData.GetHand();
                m_Grabbable.AttachToHand(hand);
            }
        }
    }
}
