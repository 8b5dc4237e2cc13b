/*
 * Plays a Beaudio event, and optionally a legacy AudioSource, for rule scripts and reports start
 * and end through the OnPlay and OnStop triggers. Play posts the current event on the cached
 * AudioObject and keeps the returned handle. It then restarts a sentinel routine that waits for
 * the legacy source and then the handle to finish before raising OnStop. Stop, StopExecuting,
 * OnInitialized and OnDestroyed halt the sentinel and the audio; the last two also release the
 * handle. Swap only chooses which event the next Play posts, and auto-play can start the sound
 * when execution starts or when the object is enabled.
 */
using System.Collections;
using Beaudio;
using BeauRoutine;
using BeauCast;

using RuleScript;
using RuleScript.Data;
using RuleScript.Runtime;

using UnityEngine;
using BeauUtil;

namespace Lorbetor.Scripting
{
        [RSComponent("sound")]
        [DisallowMultipleComponent]
        [RequireComponent(typeof(AudioObject))]
        [AddComponentMenu("Scripting/Environment/RS Sound")]
        public class RSSound : RSComponent
        {
                [SerializeField, HideInEditor] private AudioObject m_AudioObject = null;

                /// <summary>
                /// This is the default event. The alternate event below is posted instead after
                /// Swap(true), and both are sent by SwapChallengeMusic.
                /// </summary>
                [SerializeField, Tooltip("Beaudio audio event to play")] private AudioEventID m_EventId = AudioEventID.Null;
                [SerializeField, Tooltip("Beaudio audio event to play")] private AudioEventID m_EventIdAlt = AudioEventID.Null;

                [Space(5)]
                [SerializeField, Tooltip("Number of seconds to fade out the sound when manually stopping")] private float m_DefaultStopFadeDuration = 0f;
                /// <summary>
                /// Fade used when Play cuts off a previous playback before posting a new one.
                /// </summary>
                [SerializeField, Tooltip("Number of seconds to fade out the sound when stopping an overapping sound")] private float m_OverlapFadeOutDuration;
                [SerializeField, Tooltip("Number of seconds to fade out the sound when stopping due to live mode change")] private float m_KillFadeDuration = 0f;

                /// <summary>
                /// StartExecuting plays when this is at or above Start, and OnEnable plays when it
                /// is at or above Enable. The declared order of AutoPlayMode values therefore
                /// decides which modes include which.
                /// </summary>
                [SerializeField, AutoEnum, Tooltip("When to automatically play the sound")] private AutoPlayMode m_AutoPlay = AutoPlayMode.None;

                [Header("Legacy")]
                [SerializeField, Tooltip("Legacy audio component, for playing non-Beaudio sounds")] private AudioSource m_AudioSource = null;

                /// <summary>
                /// Handle to the current Beaudio playback. It is tested as a bool to skip auto-play
                /// while something is playing.
                /// </summary>
                [System.NonSerialized] private AudioHandle m_CurrentPlayback;
                /// <summary>
                /// Runs WaitForStop. Stop tests this routine as a bool to decide whether there is
                /// playback to stop.
                /// </summary>
                [System.NonSerialized] private Routine m_PlaybackSentinel;
                /// <summary>
                /// The event Play will post. Null means none has been chosen yet, so Play falls
                /// back to m_EventId. The choice persists across plays, so a Swap stays in effect.
                /// </summary>
                AudioEventID m_Curr = AudioEventID.Null;


                #region IRSComponent

                public override void OnInitialized()
                {
                        base.OnInitialized();

                        // Any handle held from before initialization is released and cleared, so a
                        // later auto-play check does not see old playback.
                        if (m_CurrentPlayback)
                        {
                                m_CurrentPlayback.Release();
                                m_CurrentPlayback = AudioHandle.Null;
                        }

                        if (m_AudioSource)
                        {
                                m_AudioSource.Stop();
                        }

                        m_PlaybackSentinel.Stop();
                }

                public override void StartExecuting()
                {
                        base.StartExecuting();

                        // Auto-play runs only when the entity is active, the mode allows it, there
                        // is no current handle, and the legacy source is not already playing, so
                        // an existing sound is not restarted.
                        if (Entity.IsActive() && m_AutoPlay >= AutoPlayMode.Start && !m_CurrentPlayback)
                        {
                                if (!m_AudioSource || !m_AudioSource.isPlaying)
                                        Play();
                        }
                }

                public override void StopExecuting()
                {
                        // The sentinel is halted as well, so a stop caused by execution ending
                        // raises no OnStop trigger.
                        m_CurrentPlayback.Stop(m_KillFadeDuration);
                        m_PlaybackSentinel.Stop();

                        if (m_AudioSource)
                                m_AudioSource.Stop();

                        // The base call comes last, after all audio has been stopped.
                        base.StopExecuting();
                }

                public override void OnDestroyed()
                {
                        if (m_CurrentPlayback)
                        {
                                m_CurrentPlayback.Release();
                                m_CurrentPlayback = AudioHandle.Null;
                        }

                        if (m_AudioSource)
                                m_AudioSource.Stop();

                        m_PlaybackSentinel.Stop();

                        base.OnDestroyed();
                }

                #endregion // IRSComponent

                #region Init

                protected override void CacheRefs()
                {
                        base.CacheRefs();
                        RSUtils.CacheComponentRef(this, ref m_AudioObject);
                        RSUtils.CacheComponentRef(this, ref m_AudioSource);
                }

                #endregion // Init

                #region Playback

                private void OnEnable()
                {
                        // Enables that happen before execution starts are ignored. StartExecuting
                        // handles auto-play in that case.
                        if (!m_IsExecuting)
                                return;

                        if (m_AutoPlay >= AutoPlayMode.Enable && !m_CurrentPlayback)
                        {
                                if (!m_AudioSource || !m_AudioSource.isPlaying)
                                        Play();
                        }
                }

                /// <summary>
                /// Waits for the legacy source first and then the Beaudio handle, so OnStop fires
                /// once both have ended. When Stop halts this routine, Stop raises OnStop itself,
                /// so the trigger fires once either way.
                /// </summary>
                private IEnumerator WaitForStop()
                {
                        if (m_AudioSource)
                        {
                                yield return m_AudioSource.WaitToComplete();
                        }

                        yield return m_CurrentPlayback.Wait();
                        Entity.Trigger(Triggers.OnStop);
                }

                #endregion // Playback

                #region Queries & Actions

                [RSQuery("sound:is-playing", Name = "Env/Sound/Is Playing", Description = "Returns if the sound is currently playing")]
                public bool IsPlaying()
                {
                        return m_CurrentPlayback.Exists() || (m_AudioSource != null && m_AudioSource.isPlaying);
                }

                [RSAction("sound:play", Name = "Env/Sound/Play", Description = "Plays the sound")]
                public void Play()
                {
                        // Falls back to the default event the first time, when no Swap has chosen
                        // one.
                        if(m_Curr == AudioEventID.Null)
                                m_Curr = m_EventId;

                        // Any previous playback fades out over the overlap duration before the new
                        // event is posted, so overlapping Play calls cross-fade instead of
                        // stacking.
                        m_CurrentPlayback.Stop(m_OverlapFadeOutDuration);
                        m_CurrentPlayback = AudioEngine.PostEvent(m_Curr, m_AudioObject);
                        // Replace swaps any earlier wait routine for a new one, run in the
                        // entity's update phase, so only the latest playback raises OnStop.
                        m_PlaybackSentinel.Replace(this, WaitForStop()).SetPhase(Entity.UpdatePhase);
                        if (m_AudioSource)
                        {
                                // A looping legacy source that is already playing is unpaused
                                // rather than restarted. Any other source is played from its
                                // start.
                                if (m_AudioSource.loop && m_AudioSource.isPlaying)
                                        m_AudioSource.UnPause();
                                else
                                        m_AudioSource.Play();
                        }
                        
                        Entity.Trigger(Triggers.OnPlay);
                }

                [RSAction("sound:stop", Name = "Env/Sound/Stop", Description = "Stops the sound")]
                public void Stop()
                {
                        // With no sentinel running, as before the first Play or after playback has
                        // ended on its own, Stop does nothing and raises no trigger.
                        if (m_PlaybackSentinel)
                        {
                                m_PlaybackSentinel.Stop();
                                m_CurrentPlayback.Stop(m_DefaultStopFadeDuration);

                                if (m_AudioSource)
                                {
                                        // Looping legacy sources are paused rather than stopped,
                                        // which pairs with the UnPause branch in Play.
                                        if (m_AudioSource.loop)
                                                m_AudioSource.Pause();
                                        else
                                                m_AudioSource.Stop();
                                }

                                Entity.Trigger(Triggers.OnStop);
                        }
                }
                
                [RSAction("sound:swap", Name = "Env/Sound/Swap", Description = "Swaps the sound")]
                public void Swap([RSParam("Swap To Alt")] bool intAlt)
                {
                        // Only the event used by the next Play changes. The current playback keeps
                        // going.
                        if(intAlt)
                                m_Curr = m_EventIdAlt;
                        else
                                m_Curr = m_EventId;
                }
                
                [RSAction("sound:swapchallengemusic", Name = "Env/Sound/SwapChallengeMusic", Description = "Swaps the challenge music with eventid")]
                public void SwapChallengeMusic([RSParam("Use Alt")] bool intAlt)
                {
                        // Sends the chosen event id to the music manager and does not touch this
                        // component's own playback.
                        if(intAlt)
                                Messenger.Root.Broadcast(MusicManager.Message.Cmd_SwapLive, m_EventIdAlt);
                        else
                                Messenger.Root.Broadcast(MusicManager.Message.Cmd_SwapLive, m_EventId);
                }

                [RSAction("sound:lowpass", Name = "Env/Sound/Low Pass", Description = "Sets the low pass filter amount")]
                public void SetLowPass([RSParam("Amount")] float inAmount, [RSParam("Transition Time")] float inTransition, [RSParam("Transition Curve")] Curve inCurve = default(Curve))
                {
                        // Applies only to the current handle. Nothing here reapplies it to the
                        // handle a later Play creates.
                        m_CurrentPlayback.SetLowPass(inAmount, inTransition, inCurve);
                }

                #endregion // Queries & Actions

                #region Triggers

                /// <summary>
                /// Holds the trigger ids raised by Play, Stop and WaitForStop.
                /// </summary>
                static public class Triggers
                {
                        [RSTrigger("sound:on-play", Name = "Env/Sound/On Play", Description = "Triggers when the sound plays")]
                        public readonly static RSTriggerId OnPlay;

                        [RSTrigger("sound:on-stop", Name = "Env/Sound/On Stop", Description = "Triggers when the sound stops")]
                        public readonly static RSTriggerId OnStop;
                }

                #endregion // Triggers
        }
}
