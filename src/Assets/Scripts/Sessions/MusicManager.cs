/*
 * Plays one music event at a time in answer to messenger commands. It takes its events from the
 * challenge or sandbox scene parameter. The play commands read m_Events, which only
 * OnSceneParameter sets. The live slot starts as the challenge's live event and can be replaced
 * through Cmd_SwapLive. Each new track first fades out the current one. A request for the event
 * already playing is ignored, so repeated commands don't restart a track.
 */
using Algebraic;
using BeauCast;
using Beaudio;
using UnityEngine;

namespace Lorbetor {
    /// <summary>
    /// Plays the challenge's music: the build, live (or alternate live) and outro tracks of its ChallengeMusicEvents,
    /// one at a time (the settings' music volume reaches them through the audio engine's music bus).
    /// </summary>
    public class MusicManager : MonoBehaviour {
        public static class Message {
            static public readonly MsgType Cmd_PlayBuild = MsgType.Declare("MusicManager.Cmd_PlayBuild").Immediate();
            static public readonly MsgType Cmd_PlayLive = MsgType.Declare("MusicManager.Cmd_PlayLive").Immediate();
            static public readonly MsgType Cmd_PlayAlt = MsgType.Declare("MusicManager.Cmd_PlayAlt").Immediate();
            static public readonly MsgType Cmd_PlayOutro = MsgType.Declare("MusicManager.Cmd_PlayOutro").Immediate();
            static public readonly MsgType Cmd_StopMusic = MsgType.Declare("MusicManager.Cmd_StopMusic").Immediate();
            static public readonly MsgType<AudioEventID> Cmd_SwapLive = MsgType.Declare<AudioEventID>("MusicManager.Cmd_SwapLive").Immediate();
        }

        #region Inspector

        [SerializeField, Tooltip("Seconds a track fades out when another one starts")] private float m_FadeDuration = 0.5f;

        #endregion // Inspector

        private ChallengeMusicEvents m_Events;
        private AudioEventID m_LiveEvent;
        private AudioEventID m_CurrentEvent;
        private AudioHandle m_Current;

        private void Awake() {
            Messenger.Require(this)
                .Register<Sum<ChallengeSceneParameter, SandboxSceneParameter>>(ChallengeManager.Message.SceneParameter, OnSceneParameter)
                .Register(Message.Cmd_PlayBuild, () => Play(m_Events.build))
                .Register(Message.Cmd_PlayLive, () => Play(m_LiveEvent))
                .Register(Message.Cmd_PlayAlt, () => Play(m_Events.alternateLive))
                .Register(Message.Cmd_PlayOutro, () => Play(m_Events.outro))
                .Register(Message.Cmd_StopMusic, Stop)
                .Register<AudioEventID>(Message.Cmd_SwapLive, SwapLive);
        }

        private void OnDisable() {
            Stop();
        }

        private void OnSceneParameter(Sum<ChallengeSceneParameter, SandboxSceneParameter> inParam) {
            // Both kinds of scene parameter carry challenge metadata. A null one keeps the
            // previous events.
            ChallengeMetadata challenge = inParam.Match(c => c.challenge, s => s.challengeMetadata);
            if (challenge != null) {
                m_Events = challenge.musicEvents;
                m_LiveEvent = m_Events.live;
            }
        }

        private void Play(AudioEventID inEvent) {
            // An event with no sound acts as a stop, so a missing build or outro event silences
            // the previous track.
            if (inEvent == AudioEventID.Null) {
                Stop();
                return;
            }
            // A finished track with the same event is posted again, while one still playing is
            // left running.
            if (inEvent == m_CurrentEvent && m_Current.IsPlaying()) {
                return;
            }

            Stop();
            m_CurrentEvent = inEvent;
            m_Current = AudioEngine.PostEvent(inEvent, AudioObject.Require(this));
        }

        private void Stop() {
            if (m_Current.IsPlaying()) {
                m_Current.Stop(m_FadeDuration);
            }
            // Handle and event are reset even when nothing played, so the next Play always posts.
            m_Current = default(AudioHandle);
            m_CurrentEvent = AudioEventID.Null;
        }

        private void SwapLive(AudioEventID inEvent) {
            // This is read before m_LiveEvent changes; afterwards it would compare against the new
            // event. If the old live track was playing, the new one replaces it with a fade, or
            // stops it if the new event is Null. Otherwise the event is only stored for the next
            // Cmd_PlayLive.
            bool wasLive = m_CurrentEvent == m_LiveEvent && m_Current.IsPlaying();
            m_LiveEvent = inEvent;
            if (wasLive) {
                Play(m_LiveEvent);
            }
        }
    }
}
