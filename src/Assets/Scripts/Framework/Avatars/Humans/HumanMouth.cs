/*
 * Controls a Human's mouth sprite and voice. It picks a random pitch from the voice setting for
 * the Human's gender and applies it once the audio engine has loaded. It plays a sound only when
 * the previous one has finished. The stored audio handle is shared by PlaySound, IsTalking and
 * ClearHandle.
 */
using System.Collections;
using System.Linq;
using BeauRoutine;
using Beaudio;
using Lorbetor.Humans.HumanTypes;
using UnityEngine;

namespace Lorbetor.Humans {
    // An object to manage facial moods and moving their mouths
    public class HumanMouth : HumanFacialFeature {
        private AudioObject m_AudioObject;
        private HumanConfigurables m_Config;
        private AudioHandle m_Handle;

        public HumanMouth(float inNumberOfRows, float inNumberOfColumns, MeshRenderer inRenderer, AudioObject inAudioObject, AnimationData inAnimationData, HumanConfigurables inConfig) : base(inNumberOfRows, inNumberOfColumns, inRenderer, inAnimationData) {
            m_AudioObject = inAudioObject;
            m_Config = inConfig;
        }

        /// <summary>
        /// Sets what is effectively the "voice" of a human
        /// </summary>
        /// <param name="inGender">Gender of a human</param>
        public void SetGenderedVoice(HumanGender inGender) {
            // LINQ First throws if voiceSettings has no entry for this gender.
            HumanVoiceSetting voiceSetting = m_Config.voiceSettings.First(a => a.gender == inGender);

            // Random.value lies in [0,1], so the pitch falls between the setting's minimum and
            // maximum pitch.
            float pitch = Mathf.Lerp(voiceSetting.minimumPitch, voiceSetting.maximumPitch, UnityEngine.Random.value);
            Routine.Start(m_AudioObject, SetAudioParams(pitch));
        }

        private IEnumerator SetAudioParams(float pitch) {
            // Setting the parameter must wait until the audio engine has finished loading. This is
            // why it runs as a routine hosted on the audio object.
            yield return AudioEngine.WaitToFinishLoading();
            m_AudioObject.Params.SetRealtime(-202991116, pitch);
        }

        public void PlaySound(AudioEventID inEventId) {

            // A new event posts only when the previous one has stopped. Calls made while a sound
            // is still playing are dropped.
            if (!m_Handle.IsPlaying()) m_Handle = AudioEngine.PostEvent(inEventId, m_AudioObject);

        }

        public void SetSprite(MouthSprite inIndex) {
            SetSprite(inIndex.row, inIndex.column);
        }

        public void ClearHandle() {
            m_Handle.Stop();
            m_Handle.Dispose();
        }

        public bool IsTalking() {
            return (m_Handle.IsPlaying());
        }
    }
}
