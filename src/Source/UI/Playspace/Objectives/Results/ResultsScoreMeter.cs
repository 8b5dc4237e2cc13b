/*
 * Animates the results screen's score meter across three bit thresholds. Init resets the three
 * bars and bit icons and hands back two unstarted coroutines. StartFill fills each bar in turn up
 * to the final score. SendBits flies each newly earned bit to a target. The bits' components,
 * thresholds and previously-collected flags travel together in BitPair entries shared by both
 * coroutines. Bits already earned with the previous score are shown empty, and they are neither
 * regrown nor sent again.
 */
using System.Collections;
using System.Linq;
using Beaudio;
using BeauRoutine;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor {
	public class ResultsScoreMeter : MonoBehaviour {
		[SerializeField] private Image m_Fillbar1;
		[SerializeField] private Image m_Fillbar2;
		[SerializeField] private Image m_Fillbar3;
		[SerializeField] private Color m_BitPassedColor = Color.white;
		[SerializeField] private TMP_Text m_TotalText;

		[SerializeField] private BitAnimation m_Bit1;
		[SerializeField] private TMP_Text m_ThresholdText1;
		[SerializeField] private Image m_BitBG1;
		[SerializeField] private BitAnimation m_Bit2;
		[SerializeField] private TMP_Text m_ThresholdText2;
		[SerializeField] private Image m_BitBG2;
		[SerializeField] private BitAnimation m_Bit3;
		[SerializeField] private TMP_Text m_ThresholdText3;
		[SerializeField] private Image m_BitBG3;

		[SerializeField] private Sprite m_BitPassedSprite;
		[SerializeField] private Sprite m_BitNotPassedSprite;
		[SerializeField] private Color m_BitNotPassedColor;

		[SerializeField] private float m_FillTimeBetweenBits = 1.0f;
		[SerializeField] private float m_FillTimeAfterFinalBit = 1.2f;

		private BeauCast.Messenger m_Messenger;

		/// <summary>
		/// Groups one bit's animation, threshold and UI pieces, so that the fill and send
		/// coroutines can walk the three bits in order.
		/// </summary>
		private struct BitPair {
			public BitAnimation anim;
			public int threshold;
			public bool previouslyCollected;
			public TMP_Text thresholdText;
			public Image fillBar;
			public Image bg;
		}

		#region System

		/// <summary>
		/// Nothing runs here beyond resetting the visuals. The caller decides when to run startFill
		/// and sendBits. collectsBits is true only if some bit not reached by prevScore is reached
		/// by totalScore.
		/// </summary>
		public void Init(int totalScore, int prevScore, BitThresholds bitThresholds, Transform bitTarget, out IEnumerator startFill, out IEnumerator sendBits, out bool collectsBits) {
			m_Messenger = BeauCast.Messenger.Require(this);
			// A bit counts as previously collected when prevScore already met its threshold. For
			// example, with a prevScore of 150 and thresholds of 100, 200 and 300, only the first
			// bit counts.
			BitPair[] bitPairs = new[] {
				new BitPair {
					anim = m_Bit1, threshold = bitThresholds.First, previouslyCollected = (prevScore >= bitThresholds.First),
					thresholdText = m_ThresholdText1, fillBar = m_Fillbar1, bg = m_BitBG1
				},
				new BitPair {
					anim = m_Bit2, threshold = bitThresholds.Mid, previouslyCollected = (prevScore >= bitThresholds.Mid),
					thresholdText = m_ThresholdText2, fillBar = m_Fillbar2, bg = m_BitBG2
				},
				new BitPair {
					anim = m_Bit3, threshold = bitThresholds.Last, previouslyCollected = (prevScore >= bitThresholds.Last),
					thresholdText = m_ThresholdText3, fillBar = m_Fillbar3, bg = m_BitBG3
				},
			};

			foreach (BitPair entry in bitPairs) {
				if (entry.previouslyCollected) {
					entry.anim.SetEmpty();
				} else {
					entry.anim.SetActive();
				}
				entry.thresholdText.SetText("{0}", entry.threshold);
				entry.bg.sprite = m_BitNotPassedSprite;
				entry.bg.color = m_BitNotPassedColor;
				entry.fillBar.fillAmount = 0;
			}

			m_TotalText.text = "0";
			// Both coroutines are created from the same bitPairs array. Because BitPair is a
			// struct, they share the component references but not the entries themselves.
			startFill = StartFill(totalScore, bitPairs);
			sendBits = SendBits(totalScore, bitPairs, bitTarget);
			collectsBits = bitPairs.Where(a => !a.previouslyCollected).Any(a => (a.threshold <= totalScore));
		}

		/// <summary>
		/// Walks the bits in order and stops at the first threshold the score misses. With
		/// thresholds 100/200/300 and a score of 250, bars one and two fill completely, and bar
		/// three fills to (250-200)/(300-200) = 0.5 over 0.5 seconds.
		/// </summary>
		IEnumerator StartFill(int totalScore, BitPair[] bits) {
			int scoreCounter = 0;
			foreach (BitPair bit in bits) {
				if (totalScore >= bit.threshold) {
					yield return FillBetween(scoreCounter, bit.threshold, bit.fillBar, 1, m_FillTimeBetweenBits);
					scoreCounter = bit.threshold;

					bit.bg.sprite = m_BitPassedSprite;
					bit.bg.color = m_BitPassedColor;

					// Only bits that were newly earned grow, after a short pause. Earlier ones
					// just switch to the passed sprite.
					if (!bit.previouslyCollected) {
						yield return Routine.WaitSeconds(0.2f);
						bit.anim.GrowBit();
					}

				} else {
					// This is the fraction of the partial segment that was reached. The same value
					// serves as the fill time, so a half-filled bar takes half a second.
					float fillMax = (totalScore - scoreCounter) / (float)(bit.threshold - scoreCounter);
					yield return FillBetween(scoreCounter, totalScore, bit.fillBar, fillMax, fillMax);
					break;
				}
			}

			// The text keeps counting past the last threshold in about 100 steps. With a score of
			// 900 and a last threshold of 300: totalTime = 1.2*3 = 3.6s, the step is max(1,
			// 600/100) = 6, and each wait is 0.036s.
			if (totalScore > bits[2].threshold) {
				var totalTime = m_FillTimeAfterFinalBit * (totalScore / (float)bits[2].threshold);
				var numberInc = Mathf.Max(1, (totalScore - bits[2].threshold) / 100);

				int counter = bits[2].threshold;
				while (counter <= totalScore) {
					m_TotalText.SetText("{0}", counter);
					yield return Routine.WaitSeconds(totalTime / 100);
					counter += numberInc;
				}
				// Counting up in steps can skip the exact total, so the final value is written
				// explicitly.
				m_TotalText.SetText("{0}", totalScore);
			}
		}

		/// <summary>
		/// Advances a value from start to end over totalTime seconds of real time, so time scale
		/// does not affect it. The value drives both the bar (0 to fillMax) and the total text. If
		/// start equals end, the loop is skipped and only the final snap happens.
		/// </summary>
		IEnumerator FillBetween(int start, int end, Image fillBar, float fillMax, float totalTime) {
			float currentValue = start;
			float dist = end - start;
			while (currentValue < end) {
				fillBar.fillAmount = Mathf.Lerp(0, fillMax, (currentValue - start) / dist);
				m_TotalText.SetText("{0}", currentValue);
				var lastFrameTime = Time.realtimeSinceStartup;
				yield return null;
				var elapsedTime = Time.realtimeSinceStartup - lastFrameTime;
				// Each frame adds dist scaled by that frame's share of totalTime, so the whole
				// span takes about totalTime seconds whatever the frame rate.
				currentValue += dist * elapsedTime / totalTime;
			}
			AudioEngine.PostEvent(-2115404214, null, default(AudioEventFlags));
			// Snaps the bar and text to their exact targets, because the last frame's step usually
			// overshoots end.
			fillBar.fillAmount = fillMax;
			m_TotalText.SetText("{0}", end);
		}

		/// <summary>
		/// Each earned bit's flight runs as its own routine on the realtime phase, with launches
		/// 0.1s apart. OnSequenceFinished is broadcast after the last launch without waiting for
		/// the flights. Each flight's completion broadcasts OnCollectBit separately.
		/// </summary>
		IEnumerator SendBits(int totalScore, BitPair[] bits, Transform bitTarget) {
			foreach (BitPair bit in bits) {
				if (!bit.previouslyCollected && bit.threshold <= totalScore) {
					Routine r = Routine.Start(this, bit.anim.PlayFlyTo(bitTarget))
								  .SetPhase(RoutinePhase.RealtimeUpdate);
					r.OnComplete(() => {
						m_Messenger.Broadcast(ResultsUI.Message.OnCollectBit);
						AudioEngine.PostEvent(1225017669, null, default(AudioEventFlags));
					});
					yield return Routine.WaitRealSeconds(0.1f);
				}
			}
			m_Messenger.Broadcast(ResultsUI.Message.OnSequenceFinished);
		}
		#endregion // System
	}
}
