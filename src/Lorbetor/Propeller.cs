/*
 * Turns the spin of the part's rigidbody around the propeller axis into thrust, and drives a
 * looping sound from that spin. Each physics step projects the rigidbody's angular velocity onto
 * -transform.right. It applies that vector times m_RadiansToMeters as a force at the propeller's
 * position, then feeds the spin rate to an audio parameter. The player fades the sound in and out,
 * and OnDisable kills it.
 */
using BeauPools;
using UnityEngine;

namespace Lorbetor
{
    public class Propeller : MonoBehaviour
    {
        [SerializeField] private Part m_Part = null;
        [SerializeField] private float m_RadiansToMeters = 50f;
        [SerializeField] private bool m_Debug = false;

        protected BeaudioASRPlayer m_AudioPlayer;
        protected Beaudio.AudioObject m_AudioObject;

        private const float MAXANGULARVEL = 30.0f;
        private const float MINANGULARVEL = 0.5f;

        private void Awake() 
        {
            m_AudioObject = Beaudio.AudioObject.Require(this);
            // The parameter starts at zero before any spin is measured.
            m_AudioObject.Params.SetRealtime(-202991116, 0f);

            // Only the middle of the three events is set. The sound fades in over 0.025 and out
            // over 0.15.
            m_AudioPlayer = BeaudioASRPlayer.Create(Beaudio.AudioEventID.Null, (Beaudio.AudioEventID)(-103621567), Beaudio.AudioEventID.Null,
            new BeaudioASRPlayer.FadeSettings()
            {
                attackTime = 0.025f,
                releaseTime = 0.15f
            },
            m_AudioObject);
        }

        private void FixedUpdate() 
        {
            Rigidbody connectedRigidbody = m_Part.currentRigidbody;

            if (connectedRigidbody) 
            {
                Vector3 up = -transform.right;

                // Only the spin about the propeller axis counts. For example, 10 rad/s about that
                // axis gives a force of 500 with the default 50.
                Vector3 adjustedAngularVelocity = Vector3.Dot(connectedRigidbody.angularVelocity, up) * up;
                Vector3 forceCorrection = adjustedAngularVelocity * m_RadiansToMeters;

                connectedRigidbody.AddForceAtPosition(forceCorrection, transform.position, ForceMode.Force);

                // Below MINANGULARVEL, 0.5 rad/s, the sound is stopped.
                if (adjustedAngularVelocity.magnitude > MINANGULARVEL)
                {
                    // The parameter is normalized by MAXANGULARVEL, so 15 rad/s sets 0.5, and any
                    // spin above 30 gives a value over 1.
                    m_AudioObject.Params.SetRealtime(-202991116, adjustedAngularVelocity.magnitude / MAXANGULARVEL);
                    if(!m_AudioPlayer.IsPlaying)
                    {
                        m_AudioPlayer.Play();
                    }
                }
                else
                {
                    m_AudioPlayer.Stop();
                }

            }
        }

        private void OnDisable() 
        {
            m_AudioPlayer.Kill();
        }
    }
}
