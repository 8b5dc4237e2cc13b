/*
 * Turns mood reactions into actions on a human controller. Sweat and SayStop each keep the handle
 * delegate returned by the last animation or speech they started, and invoke the old one before
 * starting a new one, so only the latest handle is kept. SayStop also broadcasts a request for the
 * penalty manager, which is handed back to InvokePenalty. Reset invokes both handles and swaps in
 * no-ops.
 */
using BeauCast;
using BeauUtil;
using Lorbetor.Humans.HumanTypes;
using Lorbetor.Penalty;
using UnityEngine;
using Mood = Lorbetor.Humans.HumanTypes.Mood;

namespace Lorbetor.Humans {
    public class HumanMoodEventHandler{

        private HumanAdultController m_Human;

        public HumanMoodEventHandler(HumanAdultController m_Human)
        {
            this.m_Human = m_Human;
        }
        
        /// <summary>
        /// Start as empty delegates, so the first Invoke before any animation or speech does
        /// nothing.
        /// </summary>
        private System.Action sweatHandle = () => { };
        private System.Action speechHandle = () => { };
        
        public void Handle(Mood.Reaction inEvent)
        {
            switch (inEvent)
            {
                
                case Mood.Reaction.WakeUp:
                    m_Human.StopSleeping();
                    break;
                
                case Mood.Reaction.Sweat:
                    sweatHandle.Invoke();
                    m_Human.Controllers.faceController.AddStaticAnimation
                        (StaticFacialAnimationKey.NervousSweat, 2f, out sweatHandle, m_Human.config.priorities.bumpReaction);
                    break;
                    
                case Mood.Reaction.SayStop:
                    speechHandle.Invoke();
                    m_Human.SaySomething(SpokenFacialAnimationKey.Angry, out speechHandle, SpeechBubbleKey.Stop, StateArbiter.Priority.High);
                    Messenger.Root.Broadcast(PenaltyManager.Message.UseManager, (System.Action<IPenaltyManager>) InvokePenalty);
                    
                    break;
                // ShutdownMode and any unlisted reaction do nothing.
                case Mood.Reaction.ShutdownMode:
                default:
                    return;
            }
        }
        
        private void InvokePenalty(IPenaltyManager manager)
        {
            float penalty = m_Human.Controllers.moodController.GetPenaltyAmount();

            // Zero or negative amounts apply no penalty; positive ones are passed as their square
            // root, so 4 becomes 2 and 0.25 becomes 0.5.
            if (penalty > 0.0f)
            {
                manager.InvokePenalty(GlobalPenalty.UpsetHuman, Mathf.Sqrt(penalty));
            }
        }

        public void Reset()
        {
            sweatHandle.Invoke();
            sweatHandle = Combinators.C.Nop;
            
            speechHandle.Invoke();
            speechHandle = Combinators.C.Nop;
        }
    }
}
