/*
 * Runs an emergency-stop sequence. StartShutdown hides the restart trigger, shows the particles
 * and starts a click that repeats every 0.3f, then reveals the restart trigger after 2.0f.
 * EndShutdown hides both and stops both routines. Leaving live mode calls EndShutdown, so the
 * button is reset between runs. StopSound silences only the clicks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Lorbetor
{
    public class EmergencyStopButton : MonoBehaviour
    {
        private BeauRoutine.Routine m_Routine;
        private BeauRoutine.Routine m_SoundRoutine;

        //restart trigger
        public GameObject rsRestartTrigger;
        //particles
        public ParticleSystem pPartcies;
        public HumanSoundPlayOneshot clickingSound;


        private BeauCast.Messenger m_Messenger;

        private void Start()
        {
            m_Messenger = BeauCast.Messenger.Require(this);
            m_Messenger.Register(Playspace.Message.LiveModeChanged, new BeauCast.MsgTypedHandler<bool>(OnLiveModeChanged));
        }

        public void StartShutdown()
        {
            m_Routine.Replace(this, Shutdown());
        }

        public void EndShutdown()
        {
            rsRestartTrigger.SetActive(false);
            pPartcies.gameObject.SetActive(false);
            m_Routine.Stop();
            m_SoundRoutine.Stop();
        }

        public void StopSound()
        {
            m_SoundRoutine.Stop();
        }

        IEnumerator PlayClickSound()
        {
            yield return 0.3f;
            clickingSound.Play();
            // Self-replacement keeps the click repeating until m_SoundRoutine is stopped.
            m_SoundRoutine.Replace(this, PlayClickSound());
        }

        IEnumerator Shutdown()
        {
            rsRestartTrigger.SetActive(false);
            pPartcies.gameObject.SetActive(true);
            // The clicks run on their own routine, so they continue after Shutdown finishes by
            // showing the restart trigger.
            m_SoundRoutine.Replace(this, PlayClickSound());
            yield return 2.0f;
            rsRestartTrigger.SetActive(true);
        

        }

        private void OnLiveModeChanged(bool inLive)
        {
            if (!inLive)
            {
                EndShutdown();
            }
        }

    }
}
