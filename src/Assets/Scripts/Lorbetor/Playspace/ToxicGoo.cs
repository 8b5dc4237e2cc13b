/*
 * Slows rigidbodies inside a goo trigger by setting their drag to dragAmount while they are
 * inside, and sets it back to 0 when they leave. The collider starts disabled and is switched on
 * only in live mode. Leaving live mode resets drag on every tracked body and disables the collider
 * again. Each new entry moves the particles and the audio object to the contact point; a moving
 * body also splashes unless it entered again within splashMinTimeDistance seconds.
 */
using BeauCast;
using Beaudio;
using System;
using System.Collections.Generic;
using Algebraic;
using UnityEngine;

namespace Lorbetor {
    public class ToxicGoo : MonoBehaviour
    {
        public ParticleSystem enterParticles;
        public AudioObject audioObject;

        public float dragAmount = 20;
        public float splashMinTimeDistance = 1;

        /// <summary>
        /// Bodies currently slowed; a body already in the set is skipped when another of its
        /// colliders enters.
        /// </summary>
        private HashSet<Rigidbody> m_rigidbodies = new HashSet<Rigidbody>();
        /// <summary>
        /// Last entry time per body. It is never pruned, so the splash cooldown still holds after a
        /// body has exited.
        /// </summary>
        private Dictionary<Rigidbody, float> m_LastEnterTime = new Dictionary<Rigidbody, float>();
        private Messenger m_Messenger;
        private Collider m_collider;

        private void Awake()
        {
            m_collider = GetComponent<Collider>();
            m_collider.enabled = false; // default off
            m_Messenger = Messenger.Require(this);
            m_Messenger.Register<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged);
        }

        private void OnTriggerEnter(Collider col)
        {
            var thing = col.attachedRigidbody;
            if(thing && !m_rigidbodies.Contains(thing)) {
                m_rigidbodies.Add(thing);
                thing.drag = dragAmount;
                
                var closestPoint = col.ClosestPointOnBounds(transform.position);
                enterParticles.transform.position = closestPoint;
                enterParticles.Play();
                
                audioObject.transform.position = closestPoint;
                if(thing.velocity.sqrMagnitude > Mathf.Epsilon) {
                    // With no recorded time this is a first entry and always splashes. With
                    // splashMinTimeDistance 1, a re-entry 0.6 s later is silent and one 1.5 s
                    // later splashes.
                    Option<float> lastRegisteredSplashTime = OptionUtil.FindOrNot(m_LastEnterTime, thing);
                    if(lastRegisteredSplashTime.Match(lastEnter => {
                        return Time.time - lastEnter > splashMinTimeDistance;
                    }, _ => true)) {
                        AudioEngine.PostEvent("Splash_Water", audioObject);
                    }
                }
                // Recorded even when no sound played, so quick repeated entries keep pushing the
                // quiet period forward.
                m_LastEnterTime[thing] = Time.time;
            }
        }

        private void OnTriggerExit(Collider col)
        {
            Rigidbody thing = col.attachedRigidbody;
            if(thing != null && m_rigidbodies.Contains(thing)) {
                m_rigidbodies.Remove(thing);
                // Drag goes to 0, not back to whatever it was before the body entered.
                thing.drag = 0;
            }
        }

        private void ResetDrag() {
            foreach(var rigidbody in m_rigidbodies) {
                rigidbody.drag = 0;
            }
            m_rigidbodies.Clear();
            m_collider.enabled = false;
        }
        
        private void OnLiveModeChanged(bool inLive) {
            if(!inLive) {
                ResetDrag();
            } else {
                m_collider.enabled = true;
            }
        }
    }
}
