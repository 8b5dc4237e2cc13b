/*
 * A Button that reports who clicked it. A hand pointer raises onClickWithHand with that hand on
 * press, and a left mouse click raises it with an empty option on click. A non-interactable button
 * raises nothing.
 */
using System;
using Algebraic;


namespace Lorbetor
{
    using UnityEngine.EventSystems;
    using UnityEngine.UI;


    public class HandCapturingButton : Button, IPointerDownHandler, IPointerClickHandler
    {
        /// <summary>
        /// Optional hand that triggered us. None if it was a mouse
        /// </summary>
        public event Action<QuickOption<VRHandBase>> onClickWithHand;

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            // Calling the base keeps the Button's pressed visuals and selection behaviour.
            base.OnPointerDown(eventData);

            if (eventData.IsHandPointer() && interactable)
            {
                var optionalHand = new QuickOption<VRHandBase>(eventData.GetHand());
                onClickWithHand?.Invoke(optionalHand);
            }
        }
        
        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            // Hand pointers are excluded here because they were already reported on pointer down.
            if (eventData.button == PointerEventData.InputButton.Left && !eventData.IsHandPointer() && interactable)
            {
                onClickWithHand?.Invoke(new QuickOption<VRHandBase>());
            }
        }
    }
}
