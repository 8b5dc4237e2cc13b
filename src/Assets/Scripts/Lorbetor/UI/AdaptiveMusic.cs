/*
 * Layers music tracks by game state. Entering or leaving live mode fades the live layer; on
 * leaving, it also silences the situational layers and resets the penalty count. Each physics step
 * in live mode fades a moving layer by the speed of the first unfrozen robot's biggest rigidbody.
 * It holds the penalty layer while penalties exist, plays a hit sting as their count rises, and
 * raises every layer once the main objective completes. Each fade kind has its own Routine field,
 * and Replace swaps the running fade for the new one.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;
using BeauRoutine;
using BeauCast;
using Lorbetor.Scripting;
using BeauUtil;

namespace Lorbetor {

	public class AdaptiveMusic : MonoBehaviour {

		public AudioSource music_track_editMode;
		public AudioSource music_track_liveMode;
		public AudioSource music_track_moving;
		public AudioSource music_track_penalty;
		public AudioSource music_track_win;
		public AudioSource music_penaltyHit;

        private Messenger m_Messenger;

        private Routine m_moveTrackVolume;
        private Routine m_liveTrackVolume;
        private Routine m_penaltyHitVolume;

		/// <summary>
		/// Set once from the first unfrozen robot and kept until it compares equal to null, as a
		/// destroyed Unity object does, then looked up again.
		/// </summary>
		private Rigidbody m_biggestRobit;

		public RSTieredObjective rs_mainObjective;
        public RSCounterObjective rs_penaltyObjective;

		private int m_penalties;
        

        private void Awake()
        {
            m_Messenger = Messenger.Require(this);
            m_Messenger.Register<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged);

        }

        private void OnLiveModeChanged(bool inLive) {
			if (inLive) {
				music_track_editMode.volume = 0.4f;
                m_liveTrackVolume.Replace(this, FadeInLive());
			} else {
				music_track_editMode.volume = 0.3f;
                m_liveTrackVolume.Replace(this, FadeOutLive());
				music_track_moving.volume = 0;
				music_track_win.volume = 0;
				music_track_penalty.volume = 0;
				m_penalties = 0;
			}
		}

		

		IEnumerator FadeIn() {
			
			music_track_moving.volume = .49f;
			yield return music_track_moving.VolumeTo(.5f, .1f);
		}
		IEnumerator FadeOut() {
			music_track_moving.volume = .49f;
			yield return 1f;
			yield return music_track_moving.VolumeTo(0f, 2f);
		}

		IEnumerator FadeInLive() {
			yield return music_track_liveMode.VolumeTo(.4f, 1f);
		}
		IEnumerator FadeOutLive() {
			yield return music_track_liveMode.VolumeTo(0f, 1f);
		}

		IEnumerator PenaltyHit() {
			m_penalties ++;
			music_penaltyHit.volume = .6f;
			yield return music_penaltyHit.VolumeTo(0f, 1f);
		}

		private void FixedUpdate() {
			if (Playspace.liveMode) {
				if (m_biggestRobit == null && RobotManager.I.unfrozenRobots.Count > 0) {
					m_biggestRobit = RobotManager.I.unfrozenRobots[0].FindBiggestRigidbody();
				}
				if (m_biggestRobit) {
					// A sqrMagnitude of 2 is a speed of about 1.41. FadeIn sets .49 at once, and
					// FadeOut starts only at exactly .5 and also drops to .49 at once, so neither
					// fade restarts on every step while it runs.
					if (m_biggestRobit.velocity.sqrMagnitude > 2 && music_track_moving.volume < .49f) {
                        m_moveTrackVolume.Replace(this, FadeIn());
                    } else if (m_biggestRobit.velocity.sqrMagnitude <= 2 && music_track_moving.volume == .5f) {
                        m_moveTrackVolume.Replace(this, FadeOut());
                    }
				}
				

				if (rs_penaltyObjective.CurrentCount() > 0) {
					music_track_penalty.volume = .5f;
				} else {
					music_track_penalty.volume = 0;
				}
				// PenaltyHit raises m_penalties toward the objective's count, and leaving live
				// mode resets it to zero.
				if (m_penalties < rs_penaltyObjective.CurrentCount()) {
                    m_penaltyHitVolume.Replace(this, PenaltyHit());
				}

				if (rs_mainObjective.IsComplete()) {
					music_track_editMode.volume = .5f;
					music_track_liveMode.volume = .5f;
					music_track_moving.volume = .5f;
					music_track_win.volume = .5f;
					music_track_penalty.volume = .5f;
				} else {
					music_track_win.volume = 0;
				}
			}
			
		}

	}
}
