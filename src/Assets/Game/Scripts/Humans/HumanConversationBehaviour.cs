/*
 * Drives an idle chat between two humans. When the conversation check reports true, each human is
 * made to look at the other's head and the turn-taking routine runs. When it reports false, the
 * routine pauses and the gaze states are removed. Face, arm and gaze handles are kept per human so
 * that each temporary state can be undone later.
 */
using BeauRoutine;
using Lorbetor.Humans.HumanTypes;
using Lorbetor.Scripting;
using System.Collections;
using UnityEngine;

namespace Lorbetor.Humans
{
    /// <summary>
    /// The required RSBool makes sure the fallback lookup in Start always finds one.
    /// </summary>
    [RequireComponent(typeof(RSBool))]
    public class HumanConversationBehaviour : MonoBehaviour
    {
        [SerializeField] RSBool m_Bool;
        [SerializeField] HumanAdultController m_FirstHuman;
        [SerializeField] HumanAdultController m_SecondHuman;
        [SerializeField] private ArmAnimationKey m_ArmGesture = ArmAnimationKey.Idle_LeftUp;

        /// <summary>
        /// Per-human undo handles, filled in by Speak and HandleConversationChange.
        /// </summary>
        private Handles m_FirstHandle;
        private Handles m_SecondHandle;
        private Routine m_Routine;

        private void Start()
        {
            if (!m_Bool)
            {
                Debug.LogWarning($"[{GetType()}] No Bool assigned to script.");
                m_Bool = GetComponent<RSBool>();
            }
            // Returning here starts no routines, so the behaviour stays idle for the rest of its
            // life.
            if (!m_FirstHuman)
            {
                Debug.LogWarning($"[{GetType()}] Attached first human is null."); 
                return;
            }
            if (!m_SecondHuman)
            {
                Debug.LogWarning($"[{GetType()}] Attached second human is null."); 
                return;
            }

            // Default gives faceHandle a no-op so Revoke can be called before the human has ever
            // spoken.
            m_FirstHandle = Handles.Default();
            m_SecondHandle = Handles.Default();

            // start const and update handles

            HumanConversation.SetConversationBool(m_FirstHuman, m_SecondHuman, HandleConversationChange);

            // Converse starts running at once and plays until the first report comes in about 1.5
            // s later; a false report then pauses it.
            m_Routine.Replace(this, Converse());
        }

        private void HandleConversationChange(bool isTalking)
        {
            if (isTalking)
            {
                var humanAHead = m_FirstHuman.IOBehaviours.body.rigidbodies.headRb.transform;
                var humanBHead = m_SecondHuman.IOBehaviours.body.rigidbodies.headRb.transform;

                // True reports repeat every cycle, so the old gaze states are removed before new
                // ones are added, which stops them from stacking. Only the first handle is checked
                // because both handles are always set together.
                if (m_FirstHandle.gazeHandle != null)
                {
                    m_FirstHuman.Controllers.gazeController.RemoveState(m_FirstHandle.gazeHandle);
                    m_SecondHuman.Controllers.gazeController.RemoveState(m_SecondHandle.gazeHandle);
                }
                // The gaze lasts forever at high priority; it is only undone by the next report.
                m_FirstHuman.Controllers.gazeController.AddTemporaryState(humanBHead, float.PositiveInfinity, out m_FirstHandle.gazeHandle, StateArbiter.Priority.High);
                m_SecondHuman.Controllers.gazeController.AddTemporaryState(humanAHead, float.PositiveInfinity, out m_SecondHandle.gazeHandle, StateArbiter.Priority.High);

                m_Routine.Resume();
            }
            else
            {
                // Pausing stops the routine partway through a turn, and Resume later continues it
                // from that same point.
                m_Routine.Pause();

                m_FirstHuman.Controllers.gazeController.RemoveState(m_FirstHandle.gazeHandle);
                m_SecondHuman.Controllers.gazeController.RemoveState(m_SecondHandle.gazeHandle);
            }
        } 

        #region Idle

        /// <summary>
        /// Turns alternate in a loop: the first human speaks for 1 to 4 s, then there is a 0 to 1 s
        /// gap, then the second human speaks for 1 to 4 s. For example, Random.value = 0.5 gives a
        /// turn of 0.5 * 3 + 1 = 2.5 s.
        /// </summary>
        IEnumerator Converse()
        {
            while (true)
            {
                Speak(m_FirstHuman, ref m_FirstHandle);
                yield return Routine.WaitSeconds(Random.value * 3f + 1f);
                m_FirstHandle.Revoke(m_FirstHuman);

                yield return Routine.WaitSeconds(Random.value);

                Speak(m_SecondHuman, ref m_SecondHandle);
                yield return Routine.WaitSeconds(Random.value * 3f + 1f);
                m_SecondHandle.Revoke(m_SecondHuman);
            }
        }

        /// <summary>
        /// Handles is a struct, so it is passed by ref to store the face callback and arm handle
        /// into the field itself; a copy would lose them before Revoke.
        /// </summary>
        private void Speak(HumanAdultController inHuman, ref Handles inHandles)
        {
            inHuman.SaySomething(SpokenFacialAnimationKey.Happy, out inHandles.faceHandle, SpeechBubbleKey.Nothing);
            inHuman.Controllers.armsController.AddTemporaryState(m_ArmGesture, out inHandles.armsHandle);
        } 

        struct Handles
        {
            public System.Action faceHandle;
            public StateArbiter<ArmAnimationKey>.Handle armsHandle;
            public StateArbiter<HumanGazeController.GazeTarget>.Handle gazeHandle;

            public static Handles Default() => new Handles() { faceHandle = Combinators.C.Nop };

            internal void Revoke(HumanAdultController inHuman)
            {
                // This invokes the callback that SaySomething returned, or the no-op before any
                // speech.
                faceHandle();
                inHuman.Controllers.armsController.RemoveState(armsHandle);
            }
        }

        #endregion
    }
}
