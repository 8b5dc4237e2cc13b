/*
 * Plays idle face animations and sounds while in live mode. Entering live mode starts IdleState,
 * which waits a random delay between idleDelayMin and idleDelayMax. It then fires one of several
 * animator triggers with a matching audio event and replaces itself to loop. Leaving live mode
 * fires Idle and stops the loop. The Animator is fetched in Start, and the audio object in Awake.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Beaudio;

namespace Lorbetor
{
    public class Part_FaceScreen : MonoBehaviour
    {
        public float idleDelayMin = 1.0f;
        public float idleDelayMax = 4.0f;

        Animator m_animator;
        BeauRoutine.Routine m_Routine;
        private BeauCast.Messenger m_Messenger;
        Beaudio.AudioObject m_audioObject;

        private void Awake()
        {
            m_Messenger = BeauCast.Messenger.Require(this);
            m_Messenger.Register(Playspace.Message.LiveModeChanged, new BeauCast.MsgTypedHandler<bool>(OnLiveModeChanged));
            // Every event posted by PlayRandomAnim plays on this audio object.
            m_audioObject = Beaudio.AudioObject.Require(this);
        }

        private void Start()
        {
            if (GetComponent<Animator>())
            {
                m_animator = GetComponent<Animator>();
            }
        }

        IEnumerator IdleState()
        {
            // With the defaults, the wait falls between 1 and 4.
            yield return Random.Range(idleDelayMin, idleDelayMax);
            // Integer Random.Range excludes 10, so values 0 to 9 come out. Values 8 and 9 fall to
            // default, which gives Blink a 3 in 10 chance.
            PlayRandomAnim(Random.Range(0, 10));
            // Replacing itself keeps the idle loop running until StopAnim stops it.
            m_Routine.Replace(this, IdleState());
            yield return 2f;
        }
        void PlayRandomAnim(int i)
        {
            switch (i)
            {
                case 0:
                    {
                        // Idle is the only choice that posts no sound.
                        m_animator.SetTrigger("Idle");
                        break;
                    }

                case 1:
                    {
                        m_animator.SetTrigger("Blink");
                        // Blink uses its own audio event, while the look and tired animations
                        // share a different one.
                        Beaudio.AudioEngine.PostEvent(-527840211, m_audioObject);
                        break;
                    }
                case 2:
                    {
                        m_animator.SetTrigger("IdleLookup");
                        Beaudio.AudioEngine.PostEvent(-46613147, m_audioObject);

                        break;
                    }
                case 3:
                    {
                        m_animator.SetTrigger("IdleLookdown");
                        Beaudio.AudioEngine.PostEvent(-46613147, m_audioObject);

                        break;
                    }
                case 4:
                    {
                        m_animator.SetTrigger("IdleLook");
                        Beaudio.AudioEngine.PostEvent(-46613147, m_audioObject);

                        break;
                    }
                case 5:
                    {
                        m_animator.SetTrigger("IdleLookleft");
                        Beaudio.AudioEngine.PostEvent(-46613147, m_audioObject);

                        break;
                    }
                case 6:
                    {
                        m_animator.SetTrigger("IdleLookright");
                        Beaudio.AudioEngine.PostEvent(-46613147, m_audioObject);

                        break;
                    }
                case 7:
                    {
                        m_animator.SetTrigger("IdleTired");
                        Beaudio.AudioEngine.PostEvent(-46613147, m_audioObject);

                        break;
                    }
                default:
                    {
                        m_animator.SetTrigger("Blink");
                        Beaudio.AudioEngine.PostEvent(-527840211, m_audioObject);
                        break;
                    }

            }
        }

        void StopAnim()
        {
            // The Idle trigger returns the face to rest as the loop ends.
            m_animator.SetTrigger("Idle");
            m_Routine.Stop();
        }

        private void OnLiveModeChanged(bool inLive)
        {
            if (inLive)
                m_Routine.Replace(this, IdleState());
            else
                StopAnim();

        }
    }
}
