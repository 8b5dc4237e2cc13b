/*
 * Shows one challenge's progress: objective bits, score-threshold bits, the high score and a
 * secret counter. It saves newly earned bits through ProgressionManager.CollectBit. LoadUI merges
 * the challenge's objective metadata with saved progress, draws the already-collected state, then
 * starts AnimationFlow, which fills newly completed objectives and crossed score thresholds one
 * after another and counts up the secret counter. A shared Ref<int> counter lets AnimationFlow
 * wait for icon animations started as separate routines. A load runs once per instance unless
 * forced, and each new load stops the previous animation first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BeauPools;
using BeauRoutine;
using BeauUtil;
using Beaudio;
using Cooking;
using I2.Loc;
using Lorbetor.Progression;
using RuleScript;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    public class ObjectiveCompletionUI : MonoBehaviour
    {
        [SerializeField] private ChallengeUIObjective_Anim[] m_ObjectiveBits;
        [SerializeField] private ChallengeUIObjective_Anim[] m_ScoreBits;

        [SerializeField] private TMP_Text m_SecretCounter;
        [SerializeField] private TMP_Text m_HighScoreText;

        private int m_OldSecretCount;
        private int m_NewSecretCount;
        private int m_TotalSecretCount;
        /// <summary>
        /// highScore is the saved best score and prevScore the value it is compared against; bits
        /// whose thresholds lie between the two animate in.
        /// </summary>
        private int highScore;
        private int prevScore;
        private BitThresholds bitThresholds;
        [SerializeField] private float m_delay = 0.2f;
        private bool m_Loaded;
        private Routine m_Animation;
        private List<Tuple<ChallengeUIObjective_Anim, ObjectiveProgressData>> m_ActiveChallengeIcons = new List<Tuple<ChallengeUIObjective_Anim, ObjectiveProgressData>>();

        private int m_numEnabled;
        private bool m_Mute = false;

        public IEnumerator LoadUI(ChallengeMetadata inChallengeMetadata, Campaign inCampaign, bool inForceReload = false, bool inMute = false)
        {
            // Later calls do nothing unless inForceReload is set, so a reused widget keeps its
            // state.
            if (!inForceReload && m_Loaded)
            {
                yield break;
            }
            m_Loaded = true;
            // Stopped before clear so that a fill still running cannot refill icons that are being
            // reset.
            m_Animation.Stop();
            m_Mute = inMute;
            clear();
            m_ActiveChallengeIcons.Clear();

            // Saves a bit as collected; secrets are saved at once below, while regular objectives
            // are saved only when AnimateIcons reaches them.
            Action<ObjectiveProgressData> collectBit = null;
            collectBit = (data) =>
            {
                ProgressionManager.CollectBit(inCampaign.id, inChallengeMetadata.id, data.id, data.secret);
            };
            // The query is deferred: when no saved data replaces it, each later enumeration builds
            // fresh ObjectiveProgressData objects from the metadata.
            var objectiveProgressData = inChallengeMetadata.objectives.Select((data) =>
            {
                return new ObjectiveProgressData(data);
            });

            if (ProgressionManager.I.data.GetObjectiveData(inCampaign.id, inChallengeMetadata.id, out var diskData))
            {
                objectiveProgressData = LoadObjectiveProgressData(diskData, objectiveProgressData);
            }

            // Bits
            int i = 0;
            // Non-secret objectives take m_ObjectiveBits slots in order, so the array needs one
            // slot per such objective. Completed but uncollected ones start empty and are filled
            // by the animation.
            foreach (var data in objectiveProgressData.Where((a) => !a.secret))
            {
                var icon = m_ObjectiveBits[i++];
                m_ActiveChallengeIcons.Add(new Tuple<ChallengeUIObjective_Anim, ObjectiveProgressData>(icon, data));
                if (data.IsComplete && data.bitCollected)
                {
                    icon.SetFilled();
                }
                else
                {
                    icon.SetEmpty();
                }
            }

            // High Score

            highScore = 0;
            prevScore = 0;
            // Both scores are read before UpdatePreviousHighScore is called and the record is
            // saved back, so this load compares against the values from before it.
            if (ProgressionManager.I.data.GetChallenge(inCampaign.id, inChallengeMetadata.id, out ChallengeProgressData challengeProg))
            {
                highScore = challengeProg.highScore;
                prevScore = challengeProg.prevScore;

                challengeProg.UpdatePreviousHighScore();
                ProgressionManager.I.data.SetChallenge(inCampaign.id, inChallengeMetadata.id, challengeProg);
            }
            m_HighScoreText.SetText("{0}", highScore);

            bitThresholds = inChallengeMetadata.gameplaySettings.bitThresholds;
            // Only thresholds already reached by prevScore are filled at once. Example: with
            // thresholds 100/200/300, prevScore 150 and highScore 250, bit 0 fills now, bit 1
            // animates in AnimateBits, and bit 2 stays empty.
            if (prevScore >= bitThresholds.First && m_ScoreBits.Length != 0)
            {
                m_ScoreBits[0]?.SetFilled();
            }
            if (prevScore >= bitThresholds.Mid && m_ScoreBits.Length > 1)
            {
                m_ScoreBits[1]?.SetFilled();
            }
            if (prevScore >= bitThresholds.Last && m_ScoreBits.Length > 2)
            {
                m_ScoreBits[2]?.SetFilled();
            }


            // Secrets
            m_TotalSecretCount = objectiveProgressData.Count((a) => a.secret);
            // Example: four secrets, one collected and three completed, give old 1 and new 3; the
            // counter starts at 1/4, and AnimateSecrets steps it to 2/4 and then 3/4.
            m_OldSecretCount = objectiveProgressData.Count((a) => a.secret && a.bitCollected);
            m_NewSecretCount = objectiveProgressData.Count((a) => a.secret && a.IsComplete);
            foreach (var data in objectiveProgressData.Where((a) => a.secret && a.IsComplete && !a.bitCollected))
            {
                collectBit(data);
            }
            m_SecretCounter.text = $"{m_OldSecretCount}/{m_TotalSecretCount}";

            m_numEnabled = m_ObjectiveBits.Length;
            // Replace keeps the routine in m_Animation so a later LoadUI can stop it; the caller's
            // yield waits for the whole flow.
            yield return m_Animation.Replace(Routine.Start(AnimationFlow(collectBit)));
        }

        internal void FillFirstBit(bool inAnimate = false)
        {
            if (inAnimate)
            {
                m_ObjectiveBits[0]?.AnimateFilled();
                PlayAudioCollectObjective();
            }
            else
            {
                m_ObjectiveBits[0]?.SetFilled();
            }
        }

        internal bool IsFirstFilled()
        {
            return m_ObjectiveBits[0].IsFilled;
        }

        private IEnumerator AnimationFlow(Action<ObjectiveProgressData> collectBit)
        {
            // Each animation step increments the counter when it starts and decrements it when
            // done; icon routines run detached, so the final wait holds the flow until they all
            // finish.
            var animationCount = (Ref<int>)0;
            yield return AnimateBits(collectBit, animationCount);

            yield return AnimateSecrets(collectBit, animationCount);
            yield return Routine.WaitCondition(() => animationCount == 0);
        }

        private IEnumerator AnimateBits(Action<ObjectiveProgressData> collectBit, Ref<int> counter)
        {
            counter.Value++;
            foreach (var tuple in m_ActiveChallengeIcons)
            {
                var (icon, data) = tuple;

                // The delay is paid only before icons that will animate, so already-filled icons
                // are handed off without a pause.
                if (data.IsComplete && !data.bitCollected)
                {
                    yield return Routine.WaitSeconds(m_delay);
                }

                Routine.Start(AnimateIcons(icon, data, collectBit, counter));
            }

            // A score bit animates only when prevScore was below its threshold and highScore has
            // reached it.
            if (m_ScoreBits.Length != 0 && highScore >= bitThresholds.First && prevScore < bitThresholds.First)
            {
                yield return Routine.WaitSeconds(m_delay);
                Routine.Start(m_ScoreBits[0].PlayFill(PlayAudioCollectObjective));
            }
            if (m_ScoreBits.Length > 1 && highScore >= bitThresholds.Mid && prevScore < bitThresholds.Mid)
            {
                yield return Routine.WaitSeconds(m_delay);
                Routine.Start(m_ScoreBits[1].PlayFill(PlayAudioCollectObjective));
            }
            if (m_ScoreBits.Length > 2 && highScore >= bitThresholds.Last && prevScore < bitThresholds.Last)
            {
                yield return Routine.WaitSeconds(m_delay);
                Routine.Start(m_ScoreBits[2].PlayFill(PlayAudioCollectObjective));
            }
            counter.Value--;
        }

        private IEnumerator AnimateSecrets(Action<ObjectiveProgressData> collectBit, Ref<int> count)
        {
            count.Value++;
            // Pre-incremented so the first value shown is one past the already-displayed count;
            // when no secrets are new, the loop does not run.
            m_OldSecretCount++;
            while (m_OldSecretCount <= m_NewSecretCount)
            {
                yield return Routine.WaitSeconds(m_delay);
                m_SecretCounter.text = $"{m_OldSecretCount}/{m_TotalSecretCount}";
                AudioEngine.PostEvent(2011521989, null);
                m_OldSecretCount++;
            }
            count.Value--;
        }

        private IEnumerable<ObjectiveProgressData> LoadObjectiveProgressData(IEnumerable<ObjectiveProgressData> inDiskData, IEnumerable<ObjectiveProgressData> inCookedData)
        {
            var combinedData = new List<ObjectiveProgressData>();

            // ToDictionary throws on duplicate ids in the saved data. The result follows metadata
            // order and prefers the saved entry for each id; saved entries whose ids are not in
            // the metadata are dropped.
            var lookup = inDiskData.ToDictionary((data) => data.id);
            foreach (var cooked in inCookedData)
            {
                if (lookup.ContainsKey(cooked.id))
                {
                    combinedData.Add(lookup[cooked.id]);
                }
                else
                {
                    combinedData.Add(cooked);
                }
            }

            return combinedData;
        }

        private IEnumerator AnimateIcons(ChallengeUIObjective_Anim icon, ObjectiveProgressData objective, Action<ObjectiveProgressData> collectBit, Ref<int> counter)
        {
            counter.Value++;
            if (objective.IsComplete)
            {
                if (objective.bitCollected)
                {
                    icon.SetFilled();
                }
                else
                {
                    icon.SetEmpty();
                    collectBit(objective);
                    // Waits until the object is active in the hierarchy so the fill plays where it
                    // can be seen; the bit was already saved above.
                    yield return Routine.Inline(Routine.WaitCondition(() => gameObject.activeInHierarchy));
                    yield return Routine.Inline(icon.PlayFill(PlayAudioCollectObjective));
                }
            }
            else
            {
                icon.SetEmpty();
            }
            counter.Value--;
        }

        private void PlayAudioCollectObjective()
        {
            // Mute silences only the objective sound; the secret counter's sound in AnimateSecrets
            // still plays.
            if(!m_Mute)
            {
                AudioEngine.PostEvent(1225017669, null);
            }
        }

        public void clear()
        {
            foreach (var icon in m_ObjectiveBits.Concat(m_ScoreBits))
            {
                icon.SetEmpty();
                icon.ResetScale();
            }
        }

        /// <summary>
        /// Only activates bits, capped at the array length; bits beyond inValue keep whatever
        /// active state they had.
        /// </summary>
        public void EnableNumberOfObjectiveBits(int inValue)
        {
            m_numEnabled = inValue;
            for (int i = 0; i < inValue; i++)
            {
                if (i < m_ObjectiveBits.Length)
                {
                    m_ObjectiveBits[i].gameObject.SetActive(true);
                }
            }
        }
    }
}
