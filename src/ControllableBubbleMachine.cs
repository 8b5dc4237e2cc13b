/*
 * Emits bursts of bubble particles while a four-way signal detector reports on, spacing them with
 * a timer derived from the emit-rate property. When both the emit rate and the particles per
 * emission reach the loop thresholds, the looping sound player is started. Otherwise, a one-shot
 * sound is posted with each burst. Turning the signal off resets the timer and stops the loop;
 * EndPower and OnShutdown also stop it.
 */
using Beaudio;
using BeauPools;
using BeauUtil;
using BeauUtil.Variants;
using UnityEngine;

namespace Lorbetor
{
    public class ControllableBubbleMachine : ControllableBase
    {
        [SerializeField] private ParticleSystem m_particleSystem;

        [SerializeField, Tooltip("Time between pellets at max rate")] float m_MinTimeIntevral = (1/3f);
        [SerializeField] float m_MinEmitRate = 1f;
        [SerializeField] float m_MaxEmitRate = 10;

        private FourWaySignalDetector m_SignalDetector = new FourWaySignalDetector(0, 1, 2, 3, 0.1f, 0.25f);

        private Property<bool> m_StartsOn;
        private Property<float> m_EmiteRate;
        private Property<float> m_PerEmission;

        private bool wasOn = false;
        private bool playOneShot = false;
        private float m_Timer;
        /// <summary>
        /// An emit rate of at least 7.5 together with at least 3 particles per emission switches
        /// from one-shot sounds to the looping sound.
        /// </summary>
        private float minRateForLoop = 7.5f;
        private float minPerEmitForLoop = 3;
        private AudioObject m_AudioObject;
        private BeaudioASRPlayer m_Player;

        public override ControllableBase.Class type { get { return ControllableBase.Class.Other; } }

        #region Events

        protected override void EndPower() { m_Player.Stop(); }

        protected override void OnInit()
        {
            m_StartsOn = part.properties.Get<bool>("startOn");
            m_EmiteRate = part.properties.Get<float>("emitRate");
            m_PerEmission = part.properties.Get<float>("perEmission");

            m_AudioObject = AudioObject.Require(this);
            m_Player = BeaudioASRPlayer.Create(AudioEventID.Null, AudioEventID.BubbleMachineLoop, AudioEventID.Null, new BeaudioASRPlayer.FadeSettings() { attackTime = 0, releaseTime = 0}, m_AudioObject);
        }

        protected override float OnPower(float inPower)
        {

            bool on = m_SignalDetector.Detect(signalListener, out float drive);

            if(on && !wasOn)
            {
                wasOn = true;
            }

            if (on && m_Timer <= 0)
            {
                if (m_EmiteRate.Value >= minRateForLoop && m_PerEmission.Value >= minPerEmitForLoop)
                {
                    playOneShot = false;
                    m_Player.Play();
                }
                else
                {
                    playOneShot = true;
                }
                // The per-emission property is truncated to whole particles, so 3.9 emits 3.
                m_particleSystem.Emit((int) m_PerEmission.Value);

                // The delay shrinks as the rate rises. With the defaults 1/3, 1 and 10, rate 1
                // gives 10/3, about 3.33 seconds, and rate 10 gives 1/3 second.
                m_Timer = m_MinTimeIntevral * (m_MaxEmitRate - (m_EmiteRate.Value - m_MinEmitRate));

                if (playOneShot)
                {
                    m_AudioObject.PostEvent(1840424758);
                }
                
            }
            else if (on)
            {
                // While on, the timer counts down by the frame delta; a burst fires on the first
                // tick it reaches zero or below.
                m_Timer -= Time.deltaTime;
            }
            else
            {
                // Zeroing the timer while off makes the next on tick fire a burst at once.
                m_Timer = 0;
                m_Player.Stop();
                wasOn = false;
            }

            // The current drawn scales with the detector's drive, so no drive draws nothing.
            return m_PowerDraw * drive * Time.fixedDeltaTime;
        }

        protected override void OnShutdown()
        {
            wasOn = false;
            m_Player.Stop();
        }

        protected override void StartPower()
        {
            m_Timer = 0;
            // If any stored signal entry is 0 or 3, the startOn property is overridden and the
            // detector starts off.
            bool forwardSignalSent = (m_ActuatorData.signals.FindIndex(s => s.signal == 0 || s.signal == 3) != -1);
            m_SignalDetector.Reset(m_StartsOn.Value && !forwardSignalSent);
        }
        #endregion //Events
    }
}
