/*
 * Drives a claw part. Each power tick, a four-way signal detector gives an on state and an axis;
 * the finger triggers close toward that axis, and a fixed joint welds the claw to whatever rigid
 * body sits in the main trigger. StartPower activates the triggers and makes them ignore each
 * other's bodies. OnPower grabs on a rising axis and locks fingers that touch the held body. It
 * breaks the joint when the signal turns off, when the target goes inactive, or when joint stress
 * exceeds the squared force property scaled by power. EndPower destroys the joint and undoes every
 * change made at grab time, including grab-handler notifications and impact-trigger ignore lists.
 */
using Beaudio;
using BeauPools;
using BeauUtil;
using Impact.Triggers;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lorbetor
{
    public class Claw : ControllableBase
    {
        /// <summary>
        /// Filled from the target's parents at grab time and kept, so the same handlers receive
        /// OnRelease before the list is cleared.
        /// </summary>
        private readonly List<IClawGrabbable> m_GrabHandlers = new List<IClawGrabbable>();

        [SerializeField] private Part m_BasePart;
        [SerializeField] private ClawTrigger m_MainTrigger;
        [SerializeField] private ClawTrigger[] m_Triggers;

        [SerializeField] private ParticleSystem m_ParticlesGrab;
        [SerializeField] private ParticleSystem m_ParticlesBreak;
        [SerializeField] private SoundPlayOneShot m_soundAttach;
        [SerializeField] private SoundPlayOneShot m_soundBreak;

        private BeauCast.Messenger m_Messenger;
        /// <summary>
        /// The constructor arguments are passed as given; the detector type defines what they mean.
        /// </summary>
        private FourWaySignalDetector m_SignalDetector = new FourWaySignalDetector(0, 1, 2, 3, 0.1f, 0.25f);

        private AudioHandle m_AudioHandle;
        private FixedJoint m_Joint;
        private AudioObject m_AudioObject;
        private Rigidbody m_Target;
        private Property<float> m_Force;
        private Property<bool> m_StartOn;
        /// <summary>
        /// Holds the axis from the previous tick, so a grab fires only when the axis rises.
        /// </summary>
        private float m_LastAxis;

        /// <summary>
        /// Records the impact triggers whose ignore lists this claw changed, so EndPower can clear
        /// every one of them.
        /// </summary>
        private HashSet<Impact.Triggers.ImpactCollisionTrigger3D> m_ImpactTriggers = new HashSet<ImpactCollisionTrigger3D>();
        private HashSet<Impact.Triggers.ImpactSlideAndRollTrigger3D> m_SlideTriggers = new HashSet<ImpactSlideAndRollTrigger3D>();

        #region Events

        public override ControllableBase.Class type { get { return ControllableBase.Class.Claw; } }

        /// <summary>
        /// Each finger's recorded axis is also reset to zero, so the next closing always rewrites
        /// that finger's joint target.
        /// </summary>
        private void SetTriggersActive(bool inActive)
        {
            for (int i = 0; i < m_Triggers.Length; i++)
            {
                m_Triggers[i].gameObject.SetActive(inActive);
                m_Triggers[i].inputAxis = 0f;
            }
        }

        protected override void OnInit()
        {
            m_AudioObject = AudioObject.Require(this);
            SetTriggersActive(false);

            // Fetched once here; OnPower and StartPower read their Value.
            m_Force = part.properties.Get<float>("force");
            m_StartOn = part.properties.Get<bool>("startOn");
        }

        protected override void OnShutdown()
        { }

        /// <summary>
        /// Returns the first collider in the main trigger that still exists, has an attached
        /// rigidbody and is active in the hierarchy. Returns false with a null target when no
        /// collider qualifies.
        /// </summary>
        private bool GetTarget(out Rigidbody outTarget)
        {
            outTarget = null;

            if (m_MainTrigger.activeColliders.Count > 0)
            {
                var cols = m_MainTrigger.activeColliders;
                for (int i = 0, cnt = cols.Count; i < cnt; ++i)
                {
                    // Unity's bool test on objects also rejects colliders that were destroyed but
                    // are still in the list.
                    if (cols[i] && cols[i].attachedRigidbody && cols[i].gameObject.activeInHierarchy)
                    {
                        outTarget = cols[i].attachedRigidbody;
                        return true;
                    }
                }
            }

            return false;
        }

        protected override void StartPower()
        {
            SetTriggersActive(true);

            m_Target = null;

            int triggerCount = m_Triggers.Length;
            for (int i = 0, cnt = triggerCount; i < cnt; ++i)
            {
                // The main trigger and every finger ignore all the finger bodies, including each
                // finger's own. This way, closing fingers never count as a grab target or as a
                // contact.
                m_MainTrigger.IgnoreBody(m_Triggers[i].collider.attachedRigidbody);

                for (int j = 0; j < cnt; ++j)
                {
                    m_Triggers[i].IgnoreBody(m_Triggers[j].collider.attachedRigidbody);
                }
                m_Triggers[i].locked = false;
            }

            m_LastAxis = 0;
            // The startOn property sets whether the claw begins in the on state.
            m_SignalDetector.Reset(m_StartOn.Value);
        }

        protected override float OnPower(float inPower)
        {
            bool on = m_SignalDetector.Detect(signalListener, out float axis);
            bool grabbing = GetTarget(out m_Target);

            // Readouts are written only when a script references this claw.
            if (scriptHook.isReferenced)
            {
                scriptHook.readoutData["canGrab"] = grabbing && m_Target;
                scriptHook.readoutData["isHolding"] = (m_Joint?.connectedBody != null);
                scriptHook.readoutData["isOpen"] = !on;
            }

            // A grab needs all of these: the signal is on, the axis has risen since the last tick,
            // no joint is held yet, and a target is in the main trigger. A steady or falling axis
            // never grabs.
            if (on && axis > m_LastAxis && m_Joint == null && grabbing)
            {
                // grabby grabby
                if (m_Target is null)
                {
                    m_Joint = m_BasePart.roBit.gameObject.AddComponent<FixedJoint>();
                    m_Joint.connectedBody = null;
                }
                else
                {
                    // The joint is added to the target with the robot body as its connected body,
                    // so the target follows the robot.
                    SetIgnoreImpactCollision(m_Target);
                    m_Joint = m_Target.gameObject.AddComponent<FixedJoint>();
                    m_Joint.connectedBody = m_BasePart.roBit.rigidbody;
                }
                m_ParticlesGrab.Play();
                m_soundAttach.Play();

                // With enableCollision false, the held body stops colliding with the robot body it
                // is welded to.
                m_Joint.autoConfigureConnectedAnchor = true;
                m_Joint.enableCollision = false;

                int triggerCount = m_Triggers.Length;
                for (int i = 0; i < triggerCount; i++)
                {
                    m_Triggers[i].locked = false;
                }

                if (m_Target)
                {
                    // Collects every IClawGrabbable on the target and its parents, including
                    // inactive ones.
                    m_Target.GetComponentsInParent(true, m_GrabHandlers);
                    for (int i = m_GrabHandlers.Count - 1; i >= 0; --i)
                    {
                        m_GrabHandlers[i].OnGrab(this);
                    }
                }
            }
            else if (!(m_Joint is null))
            {
                // The hold is released when the signal goes off or when the held body has been
                // deactivated. While the signal stays on and the target stays active, the joint
                // remains.
                if (!on || (!(m_Target is null) && !m_Target.gameObject.activeInHierarchy))
                {
                    // unnecessary anymore cursed baby grab
                    BreakJoint(ref m_Target);
                }
            }

            int triggersLength = m_Triggers.Length;
            for (int i = 0; i < triggersLength; i++)
            {
                ClawTrigger trigger = m_Triggers[i];
                // A finger that touches the held body locks, so it stops driving further into that
                // body.
                if (!trigger.locked)
                {
                    if (!(m_Joint is null) && trigger.IsColliding(m_Target))
                        trigger.locked = true;
                }

                if (!trigger.locked)
                {
                    ConfigurableJoint connectedJoint = trigger.joint.liveJoint;
                    // While on, a finger moves only to a larger axis; while off, it moves only to
                    // a smaller one. For example, a finger that is on with inputAxis 0.4 stays at
                    // 0.4 when the axis is 0.3.
                    if ((on && trigger.inputAxis < axis) || (!on && trigger.inputAxis > axis))
                    {
                        trigger.inputAxis = axis;
                        // Mathf.Lerp clamps the axis to the range 0 to 1 and maps it linearly onto
                        // 0 to 60 degrees about X, with the sign flipped when swapBodies is false.
                        // An axis of 0.5 gives 30 or -30 degrees.
                        connectedJoint.targetRotation = Quaternion.Euler(Mathf.Lerp(0, connectedJoint.swapBodies ? 60 : -60, axis), 0, 0);
                        var drive = connectedJoint.angularXDrive;
                        // Scales the preset's maximum drive force by the supplied power, so half
                        // power gives half the finger torque.
                        drive.maximumForce = trigger.joint.preset.angularXDrive.maximumForce * inPower;
                        connectedJoint.angularXDrive = drive;
                    }
                }
            }

            if (on && !(m_Joint is null))
            {
                // The force property is squared so it can be compared with squared magnitudes
                // without square roots. For example, force 3 at power 0.5 gives a limit of 4.5, so
                // a joint force of magnitude 2.2 (4.84 squared) breaks the hold.
                float force = m_Force.Value;
                force *= force;
                force *= inPower;

                // check if joint can handle what we want it to hold
                if (m_Joint.currentForce.sqrMagnitude > force || m_Joint.currentTorque.sqrMagnitude > force)
                {
                    BreakJoint(ref m_Target);
                    m_ParticlesBreak.Play();
                    m_soundBreak.Play();
                }
            }

            m_LastAxis = axis;
            // The current drawn grows with the force property and with the absolute axis; an axis
            // of zero draws nothing.
            return m_Force.Value * Mathf.Abs(axis) * m_PowerDraw * Time.fixedDeltaTime;
        }

        protected override void EndPower()
        {
            if (m_Joint)
            {
                // Destroy is deferred, so the field is cleared at once to keep later checks from
                // seeing the old joint.
                UnityEngine.Object.Destroy(m_Joint);
                m_Joint = null;
            }

            // Notifies the handlers of the release, and deactivates the triggers, which clears
            // their contact lists through OnDisable. Then it stops the audio and clears every
            // ignore list this claw touched.
            ReleaseGrabHandlers();
            SetTriggersActive(false);
            StopAudioEvent();
            ClearIgnoredImpactCollision();
        }

        /// <summary>
        /// Takes the target by ref so that the caller's field is cleared together with the joint.
        /// </summary>
        private void BreakJoint(ref Rigidbody target)
        {
            UnityEngine.Object.Destroy(m_Joint);
            m_Joint = null;

            // have a little shove
            if (!(target is null))
            {
                // The ignore lists are restored first, and the body is woken so the small downward
                // impulse is applied even if the body was asleep.
                RemoveIgnoreImpactCollision(target);

                target.WakeUp();
                target.AddForce(0, -0.02f, 0, ForceMode.Impulse);
                target = null;
            }

            int triggersLength = m_Triggers.Length;
            for (int i = 0; i < triggersLength; i++)
            {
                m_Triggers[i].locked = false;
            }

            ReleaseGrabHandlers();
        }

        /// <summary>
        /// Every handler gets OnRelease once before the list is emptied, so a grab never produces
        /// two releases.
        /// </summary>
        private void ReleaseGrabHandlers() 
        {
            for (int i = m_GrabHandlers.Count - 1; i >= 0; --i)
                m_GrabHandlers[i].OnRelease(this);
            m_GrabHandlers.Clear();
        }

        private void StopAudioEvent()
        {
            if (m_AudioObject != null)
            {
                m_AudioHandle.Stop(0.25f);
                // The parameter ID and the 0.25 second fade are passed as given.
                m_AudioObject.Params.SetRealtime(-202991116, 0.0f, 0.25f);
            }
        }

        /// <summary>
        /// Adds the robot body and every subpart body to the ignore lists of the target's collision
        /// and slide impact triggers. It records those triggers so they can be cleared when power
        /// ends.
        /// </summary>
        private void SetIgnoreImpactCollision(Rigidbody inRB)
        {
            if (Playspace.propManager.GetImpactTriggers(inRB, out var triggers))
            {
                if (triggers.collisionTrigger != null)
                {
                    m_ImpactTriggers.Add(triggers.collisionTrigger);
                    triggers.collisionTrigger.AddIgnoredRB(m_BasePart.roBit.rigidbody);
                }
                if (triggers.slideTrigger != null)
                {
                    m_SlideTriggers.Add(triggers.slideTrigger);
                    triggers.slideTrigger.AddIgnoredRB(m_BasePart.roBit.rigidbody);
                }

                foreach (var part in m_BasePart.multiPart.subparts)
                {
                    if (triggers.collisionTrigger != null)
                    {
                        triggers.collisionTrigger.AddIgnoredRB(part.roBit.rigidbody);
                    }
                    if (triggers.slideTrigger != null)
                    {
                        triggers.slideTrigger.AddIgnoredRB(part.roBit.rigidbody);
                    }
                }
            }
        }

        /// <summary>
        /// Undoes SetIgnoreImpactCollision for one body and stops tracking its triggers.
        /// </summary>
        private void RemoveIgnoreImpactCollision(Rigidbody inRB)
        {
            if (Playspace.propManager.GetImpactTriggers(inRB, out var triggers))
            {
                if (triggers.collisionTrigger != null)
                {
                    m_ImpactTriggers.Remove(triggers.collisionTrigger);
                    triggers.collisionTrigger.RemoveIgnoredRB(m_BasePart.roBit.rigidbody);
                }
                if (triggers.slideTrigger != null)
                {
                    m_SlideTriggers.Remove(triggers.slideTrigger);
                    triggers.slideTrigger.RemoveIgnoredRB(m_BasePart.roBit.rigidbody);
                }

                foreach (var part in m_BasePart.multiPart.subparts)
                {
                    if (triggers.collisionTrigger != null)
                    {
                        triggers.collisionTrigger.RemoveIgnoredRB(part.roBit.rigidbody);
                    }
                    if (triggers.slideTrigger != null)
                    {
                        triggers.slideTrigger.RemoveIgnoredRB(part.roBit.rigidbody);
                    }
                }
            }
        }

        /// <summary>
        /// Empties the whole ignore list of each recorded trigger, not only the bodies this claw
        /// added, and then forgets the triggers.
        /// </summary>
        private void ClearIgnoredImpactCollision()
        {
            foreach (var trigger in m_ImpactTriggers)
            {
                trigger.ClearIgnoredRB();
            }
            m_ImpactTriggers.Clear();


            foreach (var trigger in m_SlideTriggers)
            {
                trigger.ClearIgnoredRB();
            }
            m_SlideTriggers.Clear();
        }
        #endregion // Events
    }
}
