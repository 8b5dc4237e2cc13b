/*
 * Keeps reporting whether two humans can talk to each other, refreshing the answer roughly every
 * two seconds for as long as the routine runs. Each cycle samples CanTalk several times, latches
 * any true result and hands the outcome to a caller-supplied callback. Two humans can talk when
 * neither has a current session and the line between their heads is clear. A hit counts as clear
 * only if the object's rigidbody carries a HumanImpactMeter.
 */
using BeauRoutine;
using RuleScript;
using Lorbetor.Humans;
using Lorbetor.Humans.HumanTypes;
using Lorbetor.Scripting;
using System.Collections;
using UnityEngine;

// HUMAN STUFF LIVES UNDER LORBETOR.HUMANS NAMESPACE
namespace Lorbetor.Humans
{
    public class HumanConversation
    {
        // read the attached bool every NUM SECONDS to figure out if they're talking, and assign that to the bool
        #region RuleScript
        [RSAction("human:start-conversation", Name = "Env/Human/Set Conversation Bool",
            Description = "Sets a bool to whether or not a conversation is possible. Updates continuously.")]
        private static void SetConversationBool([RSParameter("Human 1")] RSEntity inEntity1, [RSParameter("Human 2")] RSEntity inEntity2, [RSParameter("Bool")] RSEntity inBool) => 
            Routine.Start(inBool, SetConversationBoolRoutine(inEntity1.GetRSComponent<RSHuman>()?.human, inEntity2.GetRSComponent<RSHuman>()?.human, inBool.GetRSComponent<RSBool>().SetValue));
        #endregion

        // API
        public static void SetConversationBool(HumanAdultController inHuman1, HumanAdultController inHuman2, System.Action<bool> outValue) => 
            Routine.Start(inHuman1, SetConversationBoolRoutine(inHuman1, inHuman2, outValue));

        /// <summary>
        /// One cycle takes one sample straight away and five more 0.3 s apart, which is 1.5 s of
        /// sampling, then waits 0.5 s, so a result is reported about every 2.0 s. The routine never
        /// ends by itself; it lives as long as the routine started on the host object.
        /// </summary>
        private static IEnumerator SetConversationBoolRoutine(HumanAdultController inHuman1, HumanAdultController inHuman2, System.Action<bool> outValue)
        {
            while (true)
            {
                // set it to true if they can talk
                bool canTalk = CanTalk(inHuman1, inHuman2);

                // check periodically to see if they start talking, latch it to true if so
                for (int i = 0; i < 5; i++)
                {
                    yield return Routine.WaitSeconds(0.3f);
                    // If any single sample is true, the whole cycle reports true, so a short gap
                    // in sight still counts as being able to talk.
                    canTalk |= CanTalk(inHuman1, inHuman2);
                }

                // The callback runs every cycle, even when the value is the same as last time.
                outValue.Invoke(canTalk);

                yield return Routine.WaitSeconds(0.5f);
            }
        }

        /// <summary>
        /// A human counts as free only when its session stack's current state holds no non-null
        /// session.
        /// </summary>
        static bool CanTalk(HumanAdultController inHuman)
        {
            if (inHuman.sessionStack.currentState.TryGetValue(out var session) && session != null)
            {
                return false;
            }

            return true;
        }

        // HumanAdultController tunnels on up to here so we gotta do a little investigating
        static bool CanTalk(HumanAdultController inHuman1, HumanAdultController inHuman2)
        {
            // Both checks must pass, and the raycast is skipped as soon as either fails.
            if (!CanTalk(inHuman1) || !CanTalk(inHuman2)) return false;

            Transform humanAHead = inHuman1.IOBehaviours.targetsRig.headPosition;
            Transform humanBHead = inHuman2.IOBehaviours.targetsRig.headPosition;

            Vector3 diff = humanBHead.position - humanAHead.position;
            // The ray runs from head A toward head B on all layers and ignores triggers. Its
            // length is capped at 6, so heads 10 apart are checked only over the first 6 units,
            // and distance alone never blocks a conversation.
            if (Physics.Raycast(humanAHead.position, diff, out var hit, Mathf.Clamp(diff.magnitude, 0.0f, 6.0f), ~0, QueryTriggerInteraction.Ignore))
            {
                // if this is a toy or prop, allow it, even tho it could obscure sight
                if (!hit.rigidbody?.GetComponent<HumanImpactMeter>()) return false;
            }

            return true;
        }
    }
}
