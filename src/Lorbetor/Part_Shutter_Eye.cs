/*
 * Enables the eye's Animator only during live mode, so its animation runs in live mode and holds
 * still otherwise.
 */
using UnityEngine;

namespace Lorbetor
{
    public class Part_Shutter_Eye : MonoBehaviour
    {
        Animator m_Anim;
        private BeauCast.Messenger m_Messenger;

        private void Awake()
        {
            m_Anim = GetComponent<Animator>();
            m_Messenger = BeauCast.Messenger.Require(this).Register(Playspace.Message.LiveModeChanged, new BeauCast.MsgTypedHandler<bool>(Animate));
        }

        private void Animate(bool inLive)
        {
            m_Anim.enabled = inLive;
        }
    }
}
