/*
 * Runs one looping routine per component. Every m_Interval seconds it shows m_Face for m_Duration
 * at neutral priority, but only while the level is live and the human is awake and conscious. Init
 * starts or stops the routine from the component's enabled flag; EnableCoroutine can switch it
 * later.
 */
using System.Collections;
using BeauRoutine;
using Lorbetor.Humans.HumanTypes;
using UnityEngine;

namespace Lorbetor.Humans {
    /// <summary>
    /// A reaction played again and again on a timer while the level is live: a facial expression for a while.
    /// </summary>
    public class HumanReactionTimer : HumanReactionBehaviour {
        [SerializeField] private float m_Interval = 10f;
        [SerializeField] private StaticFacialAnimationKey m_Face = StaticFacialAnimationKey.Happy;
        [SerializeField] private float m_Duration = 2f;

        private Routine m_Routine;

        public override void Init(HumanAdultController inHuman) {
            base.Init(inHuman);
            EnableCoroutine(enabled);
        }

        /// <summary>
        /// Starts or stops the timer.
        /// </summary>
        public void EnableCoroutine(bool inEnabled) {
            // Until Init provides a human, even a request to enable stops the routine.
            if (inEnabled && m_Human != null) {
                // Replace leaves a single loop running, so enabling twice restarts the wait
                // instead of adding a second timer.
                m_Routine.Replace(this, TimerRoutine());
            } else {
                m_Routine.Stop();
            }
        }

        private IEnumerator TimerRoutine() {
            while (true) {
                // The wait comes first, so the first face shows a full interval after the start,
                // 10 seconds by default.
                yield return m_Interval;
                // A skipped tick is not made up; the next chance comes one interval later.
                if (Playspace.liveMode && !m_Human.isUnconscious && !m_Human.isAsleep) {
                    m_Human.Controllers.faceController?.AddStaticAnimation(m_Face, m_Duration, StateArbiter.Priority.Neutral);
                }
            }
        }
    }
}
