/*
 * Lets a human react to a claw grab by forwarding grab and release to a HumanGrabReaction built in
 * Init from the human's controllers, IO behaviours, foot state and config. Leaving live mode
 * resets that reaction.
 */
using UnityEngine;

namespace Lorbetor.Humans
{
    [RequireComponent(typeof(HumanAdultController))]
    public class HumanGrabReactionBehaviour : HumanReactionBehaviour, IClawGrabbable
    {
        private HumanGrabReaction m_GrabReaction = null;

        public bool isGrabbed => m_GrabReaction.isGrabbed;

        public override void Init(HumanAdultController inHuman)
        {
            base.Init(inHuman);

            // The handler reads m_GrabReaction when the message arrives, not when it is
            // registered, so it sees the reaction created below.
            BeauCast.Messenger.Require(this)
                .Register<bool>(Playspace.Message.LiveModeChanged, (liveMode) =>
                {
                    if (!liveMode)
                    {
                        m_GrabReaction.Reset();
                    }
                });

            m_GrabReaction = new HumanGrabReaction(inHuman.Controllers, inHuman.IOBehaviours, inHuman.heavyFeetState,
                inHuman.config);
        }

        void IClawGrabbable.OnGrab(Claw a)
        {
            // Grabs that arrive before Init are ignored because the reaction is still null.
            m_GrabReaction?.OnGrab();
        }

        void IClawGrabbable.OnRelease(Claw a)
        {
            m_GrabReaction?.OnRelease();
        }
    }
}
