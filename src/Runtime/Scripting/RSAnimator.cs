/*
 * Exposes an Animator to RuleScript as actions that set animator parameters, a query on how far
 * the current state has played and a wait for a named state. When the script stops executing, a
 * configured reset trigger is fired before the base stop logic runs.
 */
using System.Collections;
using BeauRoutine;
using RuleScript;
using UnityEngine;

namespace Lorbetor.Scripting
{
    public class RSAnimator : RSComponent
    {
        [SerializeField] private Animator m_Animator = null;
        /// <summary>
        /// Name of the trigger fired by StopExecuting.
        /// </summary>
        [SerializeField] private string m_AniamtorResetTrigger = "Reset";

        [RSAction("Animator:SetTrigger", Name = "Env/Animator/Set Trigger")]
        public void SetTrigger([RSParameter("Trigger Name")] string inTrigger)
        {
            m_Animator.SetTrigger(inTrigger);
            return;
        }

        [RSAction("Animator:SetBool", Name = "Env/Animator/Set Bool")]
        public void SetBool([RSParameter("Parameter Name")] string inParameter, [RSParameter("value")] bool value)
        {
            m_Animator.SetBool(inParameter, value);
            return;
        }

        [RSAction("Animator:SetInt", Name = "Env/Animator/Set Int")]
        public void SetInt([RSParameter("Parameter Name")] string inParameter, [RSParameter("value")] int value)
        {
            m_Animator.SetInteger(inParameter, value);
        }

        [RSAction("Animator:SetFloat", Name = "Env/Animator/Set Float")]
        public void SetFloat([RSParameter("Parameter Name")] string inParameter, [RSParameter("value")] float value)
        {
            m_Animator.SetFloat(inParameter, value);
        }

        [RSQuery("Animator:IsPlaying", Name = "Env/Animator/Is Playing", Description = "Returns true if the current state has finished playing at least once.")]
        public bool IsComplete([RSParameter("Layer")] string inLayer)
        {
            // GetLayerIndex returns -1 for an unknown layer name, so the name must match a layer
            // on the controller.
            int layer = m_Animator.GetLayerIndex(inLayer);
            AnimatorStateInfo stateInfo = m_Animator.GetCurrentAnimatorStateInfo(layer);
            // normalizedTime counts completed loops in its integer part, so 1 or more means the
            // current state has played through at least once; a looping state keeps climbing past
            // 2, 3 and so on.
            return stateInfo.normalizedTime >= 1;
        }

        [RSAction("Animator:WaitForState", Name = "Env/Animator/Wait For State", Description = "Wait for a specific state to play until a certain percent.")]
        public IEnumerator WaitForState([RSParameter("Layer")] string inLayer, [RSParameter("State Name")] string inState, [RSParameter("Percent Threshold")] float inPercentThreshold)
        {
            int layerId = m_Animator.GetLayerIndex(inLayer);
            // IsName is checked against the full path, the layer name, a dot, then the state name,
            // e.g. "Base Layer.Jump".
            string stateName = inLayer + "." + inState;
            yield return Routine.WaitCondition(() => {
                AnimatorStateInfo info = m_Animator.GetCurrentAnimatorStateInfo(layerId);

                // The threshold is a normalized time, so 0.5 waits until the state is halfway
                // through; a value of 1 or more needs a completed loop first.
                return info.IsName(stateName) && info.normalizedTime > inPercentThreshold;
            });
        }

        public override void StopExecuting()
        {
            // Only the trigger is set here; the animator acts on it at its next update.
            m_Animator.SetTrigger(m_AniamtorResetTrigger);
            base.StopExecuting();
        }
    }
}
