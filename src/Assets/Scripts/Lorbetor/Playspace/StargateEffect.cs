/*
 * Turns off gravity on whatever solid body enters this trigger. For a RoBit that is its rigidbody;
 * for a HumanAdultController it is every child rigidbody, and the human's sessions are also
 * suppressed and its arms and legs set limp; for anything else it is the attached rigidbody.
 * Humans and plain rigidbodies are remembered in the public lists so that gravity can be switched
 * back on when live mode ends. A sound plays only after the scene loader reports finished, and the
 * first such hit also broadcasts the alternate-music command.
 */
using UnityEngine;
using BeauCast;
using System.Collections.Generic;
using Beaudio;
using BeauRoutine;
using Lorbetor.Humans;
using Lorbetor.Humans.HumanBodies;
using Lorbetor.Humans.HumanTypes;

namespace Lorbetor
{
    public class StargateEffect : MonoBehaviour
    {
        [SerializeField] private AudioEventID m_StargateEnter = default;
        /// <summary>
        /// Plain rigidbodies whose gravity was turned off, re-enabled when live mode ends; the
        /// Contains check on entry keeps each body listed once.
        /// </summary>
        public List<Rigidbody> rb = new List<Rigidbody>();
        /// <summary>
        /// Humans that have entered, listed once each, so that all their child rigidbodies get
        /// gravity back when live mode ends.
        /// </summary>
        public List<HumanAdultController> humans = new List<HumanAdultController>();
        private Messenger m_Messenger;
        private AudioObject m_AudioObject;
        /// <summary>
        /// Set by the first hit that affects a body, so Cmd_PlayAlt is broadcast once per live
        /// session; cleared when live mode ends.
        /// </summary>
        private bool m_SwappedMusic;

        /// <summary>
        /// Stays false until SceneLoader.Message.Finished arrives, so contacts before that change
        /// gravity silently.
        /// </summary>
        private bool m_CanPlay;

        private void Awake()
        {
            m_Messenger = Messenger.Require(this);

            m_AudioObject = AudioObject.Require(this);

            m_Messenger.Register<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged);
            m_Messenger.Register(SceneLoader.Message.Finished, OnLoadFinish);
        }

        private void OnLoadFinish(BeauCast.Message obj)
        {
            m_CanPlay = true;
        }

        private void OnTriggerEnter(Collider col)
        {
            // Only solid colliders count; other triggers passing through are ignored.
            if (!col.isTrigger)
            {
                bool didAffect = false;

                // The first match wins, so a collider under a RoBit is never treated as a human or
                // as a plain body.
                if (col.GetComponentInParent<RoBit>())
                {
                    // didAffect is set only when gravity was actually on, so a body that is
                    // already floating makes no sound.
                    if (col.GetComponentInParent<RoBit>().rigidbody.useGravity)
                    {
                        col.GetComponentInParent<RoBit>().rigidbody.useGravity = false;
                        didAffect = true;
                    }
                }
                else if (col.GetComponentInParent<HumanAdultController>())
                {
                    var hum = col.GetComponentInParent<HumanAdultController>();

                    // Gravity is turned off on every child rigidbody only if the first one found
                    // still uses gravity.
                    if (hum.GetComponentInChildren<Rigidbody>() && hum.GetComponentInChildren<Rigidbody>().useGravity)
                    {
                        foreach (var rb1 in hum.GetComponentsInChildren<Rigidbody>())
                        {
                            rb1.useGravity = false;
                            didAffect = true;
                        }
                    }
                    if (!humans.Contains(hum))
                    {
                        humans.Add(hum);

                    }

                    // Sessions are suppressed and limbs set limp on every entry by a human,
                    // whether or not its gravity changed.
                    StateArbiter<ISession>.Handle handle;
                    hum.SupressSessions(out handle, hum.config.priorities.beingStargated);
                    hum.Controllers.armsController.AddIndefiniteState(ArmAnimationKey.Limp, hum.config.priorities.stargateArms);
                    hum.Controllers.legsController.AddIndefiniteState(LegAnimationKey.Limp, hum.config.priorities.stargateLegs);
                }
                else if (col.attachedRigidbody)
                {
                    col.attachedRigidbody.useGravity = false;
                    didAffect = true;
                    if (!rb.Contains(col.attachedRigidbody))
                    {
                        rb.Add(col.attachedRigidbody);
                    }
                }

                // Sound needs both a real gravity change and a finished load.
                if (didAffect && m_CanPlay)
                {
                    AudioEngine.PostEvent(2109851907, m_AudioObject);
                    if (!m_SwappedMusic)
                    {
                        m_Messenger.Broadcast(MusicManager.Message.Cmd_PlayAlt);
                        m_SwappedMusic = true;
                    }
                }
            }
        }

        /// <summary>
        /// Only leaving live mode does anything. Destroyed entries fail the Unity null check and
        /// are skipped, and the lists are not cleared.
        /// </summary>
        private void OnLiveModeChanged(bool inLive)
        {
            if (!inLive)
            {
                m_SwappedMusic = false;

                foreach (var r in rb)
                {
                    if (r)
                    {
                        r.useGravity = true;
                    }
                }

                foreach (var h in humans)
                {
                    if (h)
                    {
                        foreach (var rb1 in h.GetComponentsInChildren<Rigidbody>())
                        {
                            rb1.useGravity = true;
                        }
                    }
                }
            }
        }
    }
}
