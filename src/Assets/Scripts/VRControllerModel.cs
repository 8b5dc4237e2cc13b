/*
 * Shows the controller's visual holder while its hand has focus and hides it when focus is lost.
 * Attach, detach and per-frame updates do nothing.
 */
using UnityEngine;

namespace Lorbetor
{
    public class VRControllerModel : MonoBehaviour, IHandAttachHandler
    {
        [SerializeField]
        private GameObject m_Holder;

        void IHandAttachHandler.OnAttachedToHand(Hand inHand)
        {

        }

        void IHandAttachHandler.OnDetachedFromHand(Hand inHand)
        {

        }

        void IHandAttachHandler.HandAttachedUpdate(Hand inHand)
        {

        }

        void IHandAttachHandler.OnHandFocusAcquired(Hand inHand)
        {
            m_Holder.SetActive(true);
        }

        void IHandAttachHandler.OnHandFocusLost(Hand inHand)
        {
            m_Holder.SetActive(false);
        }
    }
}
