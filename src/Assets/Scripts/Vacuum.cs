/*
 * Drives a powered vacuum part that either pulls objects into a cone in front of it or, when
 * flipped, blows them away. Each power tick, OnPower reads the on/off and direction signals,
 * switches particles, colliders and looping sounds between suck and blow modes, and calls
 * ActivateVacuum or DeactivateVacuum when the on state changes. Activation registers
 * OnFixedUpdate. Each fixed step then shortens the cone where environment or glass blocks it, and
 * casts random rays that push hit bodies with distance-ordered fall-off and push the part's own
 * body the opposite way. While flipped, it also periodically asks the VacuumBag to spit out a
 * stored prop. OnInit must run first, because it reads the properties and precomputes the
 * per-power slopes that everything else uses.
 */
using Beaudio;
using BeauCast;
using BeauRoutine;
using Filament.Utils;
using System;
using UnityEngine;
using UpdateDispatching;
using Lorbetor.Scripting;

namespace Lorbetor {
    public class Vacuum : ControllableBase, IFixedUpdateHandler {

        public const int toggleSignal = 0;
        public const int onSignal = 1;
        public const int offSignal = 2;
        public const int holdSignal = 3;
        public const int toggleDirection = 4;

        /// <summary>
        /// Decides whether the vacuum is powered; its Detect call also outputs a length that scales
        /// both the returned power draw and m_CurrentPower in OnPower.
        /// </summary>
        private FourWaySignalDetector m_SignalDetector = new FourWaySignalDetector(0, 1, 2, 3, 0.5f, 0.5f, false);
        /// <summary>
        /// Its Detect result is XORed with the flipped property in OnPower, so an active signal
        /// inverts whatever direction the part was configured with.
        /// </summary>
        private FourWaySignalDetector m_DirectionDetector = new FourWaySignalDetector(4, 5, 6, 7, 0.5f, 0.5f, false);
        [SerializeField]
        private Collider m_SuckZone;
        [SerializeField]
        private Collider m_SuckedZoneCollider;
        [SerializeField]
        private Transform m_RadiusMarker, m_CenterMarker;
        [SerializeField]
        private ParticleSystem m_SuckPS;
        [SerializeField]
        private ParticleSystem m_BlowPS;

        //audio
        [SerializeField]
        public AudioObject m_AudioObject;
        /// <summary>
        /// Signal length times the power property, refreshed on every OnPower call.
        /// </summary>
        [NonSerialized]
        private float m_CurrentPower;

        [SerializeField]
        private VacuumStuckSound m_VacuumStuckSound;
        /// <summary>
        /// Each further object hit by the same ray loses this fraction of the base force: with 0.2,
        /// the third counted hit (fall-off 2) gets 60%, and from fall-off 5 on the clamp in
        /// ApplyForce gives zero.
        /// </summary>
        [SerializeField]
        [Tooltip("Percent that force falls off when ray hits multiple objects")]
        private float m_FallOffPercent = 0.2f;
        [SerializeField]
        private VacuumBag m_Bag;
        [SerializeField]
        [Tooltip("Minimum length of particles. Will be set to this when power bar is all the way left but not 0")]
        private float m_MinLength = 6.5f;
        [SerializeField]
        [Tooltip("Maximum length of the particles. The prefab should have its length set to this value")]
        private float m_MaxLength = 26f;
        [SerializeField]
        [Tooltip("This value should match the min power that the part is able to be set as before being off")]
        private float m_MinPower = 0.1f;
        [SerializeField]
        [Tooltip("This value should match the max power that the part is able to be set as")]
        private float m_MaxPower = 10f;
        [SerializeField, UnityEngine.Serialization.FormerlySerializedAs("m_MinParticleSpeed")]
        private float m_MinSuckSpeed = 10f;
        [SerializeField, UnityEngine.Serialization.FormerlySerializedAs("m_MaxParticleSpeed")]
        private float m_MaxSuckSpeed = 20f;
        [SerializeField]
        private float m_MinBlowSpeed = 10f;
        [SerializeField]
        private float m_MaxBlowSpeed = 20f;
        [SerializeField]
        private float m_MinForce = 10f;
        [SerializeField]
        private float m_MaxForce = 100f;

        /// <summary>
        /// Bounds of the random wait between spit-out attempts while blowing; a new delay is drawn
        /// when the timer fires and whenever blow mode starts.
        /// </summary>
        [SerializeField]
        private float m_MinSpitOutDelay = 0.5f;
        [SerializeField]
        private float m_MaxSpitOutDelay = 1.5f;

        /// <summary>
        /// Rays cast per fixed step in CheckApplyForce; each ray calls ApplyForce on its own, so
        /// more rays apply more total force.
        /// </summary>
        [SerializeField]
        private int m_NumRays = 10;
        [SerializeField]
        [Tooltip("Make sure Gizmos are turned on in the game tab to see rays")]
        private bool m_DebugShowRays = true;

        private Property<float> m_Power;
        private Property<bool> m_StartsOn;
        private Property<bool> m_FlippedProperty;
        private bool m_IsOn;
        private bool m_IsFlipped;
        /// <summary>
        /// Measured once in OnInit from the markers: the distance from the intake to the center
        /// marker, and the cone radius at that marker, both used only by the cutoff rays.
        /// </summary>
        private float m_MaxDist, m_MaxRadius;
        /// <summary>
        /// True while an obstacle has shortened the cone, so the power-based shape is restored only
        /// once, on the first step without enough blocking hits.
        /// </summary>
        private bool m_WasCutOff;
        private const string FlippedPropertyKey = "isFlipped";

        /// <summary>
        /// Reused buffer for RaycastNonAlloc; a ray reports at most 32 hits and any beyond that are
        /// dropped.
        /// </summary>
        private readonly RaycastHit[] m_HitArray = new RaycastHit[32];

        /// <summary>
        /// m_Player loops the suction sound and m_PlayerFlipped the blow sound; both are created in
        /// OnInit and are played, stopped or killed as the mode changes.
        /// </summary>
        private BeaudioASRPlayer m_Player;
        private BeaudioASRPlayer m_PlayerFlipped;

        [NonSerialized]
        private UpdateContract m_UpdateContract;
        /// <summary>
        /// Suck-zone scale at full particle length; the zone is scaled by length / m_MaxLength from
        /// this base.
        /// </summary>
        private Vector3 m_MaxColliderScale;

        /// <summary>
        /// Linear slopes from OnInit: each value is min + slope × (power − m_MinPower). With the
        /// defaults, length at power 5 is 6.5 + (19.5 / 9.9) × 4.9 ≈ 16.15. m_Range is the
        /// half-width used for the random ray offsets.
        /// </summary>
        private float m_LengthPerPower, m_SpeedPerPowerSuck, m_SpeedPerPowerBlow, m_Range, m_ForcePerPower;

        /// <summary>
        /// m_Timer accumulates fixed steps toward m_Delay while blowing.
        /// </summary>
        private float m_Timer, m_Delay;
        private Messenger m_Messenger;
        public override ControllableBase.Class type {
            get { return ControllableBase.Class.Vacuum; }
        }

        public BeaudioASRPlayer audioPlayer {
            get { return m_Player; }
        }

        /// <summary>
        /// Falls back to the suck particles when no blow particles are set, so both references can
        /// be used without null checks afterwards.
        /// </summary>
        protected override void OnInit() {
            if (m_BlowPS == null) {
                m_BlowPS = m_SuckPS;
            }

            SetVacuumInactive();
            m_Power = part.properties.Get<float>("power");
            m_StartsOn = part.properties.Get<bool>("startOn");
            m_FlippedProperty = part.properties.Get<bool>(FlippedPropertyKey);
            // Taken from the markers once at init; m_Range, by contrast, is re-measured every time
            // the cone is resized.
            m_MaxDist = (m_CenterMarker.position - m_SuckedZoneCollider.transform.position).magnitude;
            m_MaxRadius = (m_RadiusMarker.position - m_CenterMarker.position).magnitude;
            
            m_Player = BeaudioASRPlayer.Create(AudioEventID.sfx_shared_motor_stall_long_middle_end, AudioEventID.Play_sfx_toys_vacuum_run, AudioEventID.sfx_shared_motor_stall_long_start, new BeaudioASRPlayer.FadeSettings() { attackTime = 0.85f, releaseTime = 0.5f }, m_AudioObject);
            m_PlayerFlipped = BeaudioASRPlayer.Create(AudioEventID.sfx_shared_servo_mtr_flip_end, AudioEventID.sfx_shared_servo_mtr_flip_loop_long, AudioEventID.sfx_shared_servo_mtr_flip_start, new BeaudioASRPlayer.FadeSettings() { attackTime = 0.15f, releaseTime = 0.5f }, m_AudioObject);
            m_MaxColliderScale = m_SuckZone.transform.localScale;
            // Each slope assumes power lies between m_MinPower and m_MaxPower; values outside that
            // range extrapolate past the min and max results.
            m_LengthPerPower = (m_MaxLength - m_MinLength) / (m_MaxPower - m_MinPower);
            m_SpeedPerPowerSuck = (m_MaxSuckSpeed - m_MinSuckSpeed) / (m_MaxPower - m_MinPower);
            m_SpeedPerPowerBlow = (m_MaxBlowSpeed - m_MinBlowSpeed) / (m_MaxPower - m_MinPower);
            m_ForcePerPower = (m_MaxForce - m_MinForce) / (m_MaxPower - m_MinPower);
        }

        /// <summary>
        /// Answers VacuumableParticles' request for colliders by handing over the suck zone; it is
        /// registered in StartPower and removed in OnEnd and OnDisable.
        /// </summary>
        private void GiveVacuumCollider(VacuumableParticles inParticles) {
            inParticles.AddCollider(m_SuckZone);
        }

        /// <summary>
        /// Stops both loops and the stuck sound, but leaves colliders, particles and the bag
        /// untouched.
        /// </summary>
        protected override void OnShutdown() {
            m_Player.Stop();
            m_PlayerFlipped.Stop();
            m_VacuumStuckSound.VacuumIsOn = false;
        }

        /// <summary>
        /// The IsRegistered check keeps a repeated StartPower from adding a duplicate handler.
        /// </summary>
        protected override void StartPower() {
            if (m_Messenger == null) m_Messenger = Messenger.Require(this);
            if (!m_Messenger.IsRegistered(VacuumableParticles.Message.AskForVacuumColliders))
                m_Messenger.Register<VacuumableParticles>(VacuumableParticles.Message.AskForVacuumColliders, GiveVacuumCollider);
            // Seeds the on detector with startOn and the direction detector with off, matching the
            // state set up below.
            m_SignalDetector.Reset(m_StartsOn.Value);
            m_DirectionDetector.Reset(false);
            m_IsFlipped = m_FlippedProperty.Value;
            if (scriptHook.isReferenced) {
                scriptHook.readoutData[FlippedPropertyKey] = m_IsFlipped;
            }
            // Sizes the cone from power before activation, so the particles appear at the right
            // length.
            ModifySuctionConeBasedOnPower();
            if (m_StartsOn.Value) {
                ActivateVacuum();
            }
            else {
                SetVacuumInactive();
            }
        }
        /// <summary>
        /// Does nothing at zero or negative power and leaves m_IsOn false, so OnPower calls this
        /// again on every later tick while the signal stays on.
        /// </summary>
        private void ActivateVacuum() {
            if (m_Power.Value > 0) {
                m_IsOn = true;
                m_UpdateContract.TryRegisterFixedUpdate(this);
                scriptHook.readoutData["isOn"] = true;
                // The intake collider and suck particles exist only in suck mode and the blow
                // particles only in blow mode; the suck zone collider is enabled in both.
                m_SuckedZoneCollider.gameObject.SetActive(!m_IsFlipped);
                m_SuckZone.enabled = true;
                m_SuckPS.gameObject.SetActive(!m_IsFlipped);
                m_BlowPS.gameObject.SetActive(m_IsFlipped);
                m_VacuumStuckSound.VacuumIsOn = true;
                // Blow mode restarts the spit-out timer with a fresh random delay.
                if (m_IsFlipped) {
                    m_Timer = 0;
                    m_Delay = UnityEngine.Random.Range(m_MinSpitOutDelay, m_MaxSpitOutDelay);
                    m_PlayerFlipped.Play();
                }
                else {
                    m_Player.Play();
                }
            }
        }
        /// <summary>
        /// Unlike SetVacuumInactive, this keeps the bag's contents and stops the sounds with their
        /// release instead of killing them.
        /// </summary>
        private void DeactivateVacuum() {
            m_IsOn = false;
            m_UpdateContract.TryDeregisterFixedUpdate(this);
            scriptHook.readoutData["isOn"] = false;
            m_SuckedZoneCollider.gameObject.SetActive(false);
            m_SuckZone.enabled = false;
            m_SuckPS.gameObject.SetActive(false);
            m_BlowPS.gameObject.SetActive(false);
            m_Player.Stop();
            m_PlayerFlipped.Stop();
            m_VacuumStuckSound.VacuumIsOn = false;
        }
        /// <summary>
        /// Full reset used at init and at the end of power. It empties the bag, putting props back
        /// at their original positions, and kills audio only when the audio engine is initialized.
        /// </summary>
        private void SetVacuumInactive() {
            m_IsOn = false;
            m_SuckedZoneCollider.gameObject.SetActive(false);
            m_SuckZone.enabled = false;
            m_SuckPS.gameObject.SetActive(false);
            m_BlowPS.gameObject.SetActive(false);
            m_UpdateContract.TryDeregisterFixedUpdate(this);
            if (m_Bag != null) {
                m_Bag.EmptyBag();
            }
            if (Beaudio.AudioEngine.IsInitialized()) {
                m_Player.Kill();
                m_PlayerFlipped.Kill();
                m_VacuumStuckSound.VacuumIsOn = false;
            }
        }
        /// <summary>
        /// Recomputes cone length from power, scales the suck zone by length / m_MaxLength, and
        /// sets both particle speeds. With the defaults at power 10, length is 26, the zone is at
        /// full scale and suck speed is 20.
        /// </summary>
        private void ModifySuctionConeBasedOnPower() {
            var shapeModule = m_SuckPS.shape;
            float length = m_LengthPerPower * (m_Power.Value - m_MinPower) + m_MinLength;
            shapeModule.length = length;
            var percent = length / m_MaxLength;
            m_SuckZone.transform.localScale = m_MaxColliderScale * percent;
            var vel = m_SuckPS.velocityOverLifetime;
            var newSpeed = (m_SpeedPerPowerSuck * (m_Power.Value - m_MinPower) + m_MinSuckSpeed);
            vel.speedModifier = newSpeed;
            vel = m_BlowPS.velocityOverLifetime;
            newSpeed = (m_SpeedPerPowerBlow * (m_Power.Value - m_MinPower) + m_MinBlowSpeed);
            vel.speedModifier = newSpeed;

            m_Range = (m_RadiusMarker.position - m_CenterMarker.position).magnitude;
        }

        /// <summary>
        /// Shortens the cone so it stops at an obstacle. The length is the hit distance plus
        /// inOffset, multiplied by the cosine between the hit direction and the intake's right
        /// axis, and capped at the power-based length. For example, a hit 4 units straight ahead
        /// with offset 0.25 gives 4.25, so the zone scales to 4.25 / 26 of full size with default
        /// lengths. Particle speeds keep their power-based values.
        /// </summary>
        private void ModifyConeBasedOnPoint(Vector3 inPoint, float inOffset) {
            var shapeModule = m_SuckPS.shape;
            var dist = inPoint - m_SuckedZoneCollider.transform.position;
            float length = m_LengthPerPower * (m_Power.Value - m_MinPower) + m_MinLength;
            float ColliderLength = Mathf.Min((dist.magnitude + inOffset) * Vector3.Dot(dist.normalized, m_SuckedZoneCollider.transform.right), length);
            
            shapeModule.length = ColliderLength;
            var percent = ColliderLength / m_MaxLength;
            
            m_SuckZone.transform.localScale = m_MaxColliderScale * percent;

             m_Range = (m_RadiusMarker.position - m_CenterMarker.position).magnitude;
        }
        /// <summary>
        /// Settles direction first and then the on state, and returns the energy used this step as
        /// m_PowerDraw × signal length × fixed delta time.
        /// </summary>
        protected override float OnPower(float inPower) {
            // Inverts the configured direction when the signal is active: a part configured as
            // flipped, with an active signal, runs in suck mode.
            bool flip = m_DirectionDetector.Detect(signalListener, out _) ^ m_FlippedProperty.Value;
            bool powerOn = m_SignalDetector.Detect(signalListener, out float length);

            // Direction switches even while off; when unpowered, only colliders and particles
            // change, the blow particles stay hidden and no sound starts.
            if (flip && !m_IsFlipped) {
                m_Timer = 0;
                m_Delay = UnityEngine.Random.Range(m_MinSpitOutDelay, m_MaxSpitOutDelay);
                m_IsFlipped = true;
                m_SuckedZoneCollider.gameObject.SetActive(false);
                m_SuckPS.gameObject.SetActive(false);
                m_BlowPS.gameObject.SetActive(powerOn);
                if (powerOn) {
                    m_Player.Stop();
                    m_PlayerFlipped.Play();
                }
                if (scriptHook.isReferenced) {
                    scriptHook.readoutData[FlippedPropertyKey] = true;
                }
            }
            else if (!flip && m_IsFlipped) {
                m_IsFlipped = false;
                m_SuckedZoneCollider.gameObject.SetActive(powerOn);
                m_SuckPS.gameObject.SetActive(powerOn);
                m_BlowPS.gameObject.SetActive(false);
                if (powerOn) {
                    m_Player.Play();
                    m_PlayerFlipped.Stop();
                }
                if (scriptHook.isReferenced) {
                    scriptHook.readoutData[FlippedPropertyKey] = false;
                }
            }
            // Runs after the direction is settled, so activation picks the matching particles and
            // loop.
            if (powerOn != m_IsOn) {
                if (powerOn) {
                    ActivateVacuum();
                }
                else {
                    DeactivateVacuum();
                }
            }
            m_CurrentPower = length * m_Power.Value;
            return m_PowerDraw * length * Time.fixedDeltaTime;
        }
        protected override void EndPower() {
            OnEnd();
        }
        /// <summary>
        /// Removes the collider handler, then does the full inactive reset, which also empties the
        /// bag.
        /// </summary>
        private void OnEnd() {
            if ((m_Messenger != null && m_Messenger.IsRegistered(VacuumableParticles.Message.AskForVacuumColliders)))
                m_Messenger.Deregister<VacuumableParticles>(VacuumableParticles.Message.AskForVacuumColliders, GiveVacuumCollider);
            SetVacuumInactive();
        }

        /// <summary>
        /// Only drops the handler; colliders, audio and the bag are left as they are.
        /// </summary>
        void OnDisable() {
            if ((m_Messenger != null && m_Messenger.IsRegistered(VacuumableParticles.Message.AskForVacuumColliders)))
                m_Messenger.Deregister<VacuumableParticles>(VacuumableParticles.Message.AskForVacuumColliders, GiveVacuumCollider);
        }

        /// <summary>
        /// Counts fixed steps toward a random delay. When it elapses, a new delay is drawn and one
        /// prop is spat out, but only if the bag holds some and no collider lies within 2.5 units
        /// of the intake toward the center marker. A blocked or empty attempt still uses up the
        /// delay.
        /// </summary>
        private void CheckSpitOutProp() {
            if (m_Timer >= m_Delay) {
                m_Timer = 0;
                m_Delay = UnityEngine.Random.Range(m_MinSpitOutDelay, m_MaxSpitOutDelay);
                if (m_Bag != null && m_Bag.HasPropsInside()) {
                    if (!Physics.Raycast(m_SuckedZoneCollider.transform.position, m_CenterMarker.position - m_SuckedZoneCollider.transform.position, 2.5f)) {
                        m_Bag.SpitOutProp();
                    }
                }
            }
            else {
                m_Timer += Time.fixedDeltaTime;
            }
        }

        /// <summary>
        /// Runs only while on, because activation registers it. Cutoff runs before force, so the
        /// rays use this step's m_Range.
        /// </summary>
        public void OnFixedUpdate() {
            if (m_IsFlipped) {
                CheckSpitOutProp();
            }

            CheckForCutoff();
            CheckApplyForce();
        }

        /// <summary>
        /// Casts m_NumRays rays from the intake toward random points in a square of half-width
        /// m_Range around the center marker, in the marker's local y–z plane.
        /// </summary>
        private void CheckApplyForce() {
            int environmentLayer = LayerMask.NameToLayer("Environment");
            int glassLayer = LayerMask.NameToLayer("Glass");
            Vector3 startPos = m_SuckedZoneCollider.transform.position;
            for (int i = 0; i < m_NumRays; ++i) {
                Vector3 offset = new Vector3(0, UnityEngine.Random.Range(-m_Range, m_Range), UnityEngine.Random.Range(-m_Range, m_Range));
                Vector3 dir = (m_CenterMarker.position + m_CenterMarker.transform.TransformDirection(offset)) - startPos;


                int hits = Physics.RaycastNonAlloc(startPos, dir, m_HitArray, dir.magnitude, PhysicsUtil.diageticPhysicsLayerMask, QueryTriggerInteraction.Ignore);
                if (m_DebugShowRays) {
                    Debug.DrawRay(startPos, dir, Color.red);
                }
                // Sorts hits from near to far, so fall-off counts objects in front-to-back order.
                UnityHelper.SortRayCastHitsByDistance(m_HitArray, hits);
                int fallOff = 0;
                for (int j = 0; j < hits; ++j) {
                    var hitInfo = m_HitArray[j];
                    var rb = hitInfo.rigidbody;
                    // A hit counts if it has a rigidbody other than the part's own, or has none
                    // but is static or on the environment or glass layer; bodiless hits only
                    // produce the reaction force on the part in ApplyForce.
                    if (((rb && (!part || rb != part.currentRigidbody))
                        || (!rb && (hitInfo.collider.gameObject.isStatic
                        || hitInfo.collider.gameObject.layer == environmentLayer
                        || hitInfo.collider.gameObject.layer == glassLayer))))
                    {
                        ApplyForce(hitInfo.collider, hitInfo.point, fallOff);
                        // Environment and glass end the ray; any other counted hit lets the ray
                        // continue and raises the fall-off for objects behind it.
                        if (hitInfo.collider.gameObject.layer == environmentLayer || hitInfo.collider.gameObject.layer == glassLayer) {
                            break;
                        }
                        else {
                            ++fallOff;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Casts five rays, toward four corner offsets of half the radius and toward the center, at
        /// m_MaxDist along the intake's right axis, against environment and glass only. Three or
        /// more hits shorten the cone to the nearest hit plus 0.25; otherwise the power-based cone
        /// is restored once.
        /// </summary>
        private void CheckForCutoff() {
            Vector3 minPoint = Vector3.zero;
            // Starts at m_MaxLength, so only hits nearer than that can set minPoint.
            float minDist = m_MaxLength;
            int hits = 0;
            Vector3 start = m_SuckedZoneCollider.transform.position;
            Vector3 end = start + m_SuckedZoneCollider.transform.right * m_MaxDist;
            int mask = 1 << LayerMask.NameToLayer("Environment") | 1 << LayerMask.NameToLayer("Glass");
            // For i from 0 to 3, its two bits pick the signs of y and z (0: +,+; 1: −,+; 2: +,−;
            // 3: −,−); i = 4 is the center ray.
            for (int i = 0; i <= 4; i++) {
                Vector3 offset = new Vector3(0, m_MaxRadius / 2, m_MaxRadius / 2);
                if (i == 4) {
                    offset *= 0;
                }
                else {
                    if ((i & 1) > 0) {
                        offset.y *= -1;
                    }
                    if ((i & 2) > 0) {
                        offset.z *= -1;
                    }
                }
                Vector3 dir = (end + m_CenterMarker.transform.TransformDirection(offset)) - start;
                if (m_DebugShowRays) {
                    Debug.DrawRay(start, dir, Color.blue);
                }
                if (Physics.Raycast(start, dir, out RaycastHit hit, dir.magnitude, mask, QueryTriggerInteraction.Ignore)) {
                    ++hits;
                    if (hit.distance < minDist) {
                        minDist = hit.distance;
                        minPoint = hit.point;
                    }
                }
            }
            if (hits > 2) {
                ModifyConeBasedOnPoint(minPoint, 0.25f);
                m_WasCutOff = true;
            }
            else if (m_WasCutOff) {
                m_WasCutOff = false;
                ModifySuctionConeBasedOnPower();
            }
        }

        /// <summary>
        /// Direction runs from the hit point toward the intake: suck mode pulls along it and blow
        /// mode reverses it. Force is min + slope × (power − m_MinPower), reduced by fall-off; at
        /// power 5 with defaults it is about 54.5 before fall-off. The equal and opposite force
        /// goes to the part's own body.
        /// </summary>
        private void ApplyForce(Collider inCollider, Vector3 inPoint, int inFallOff) {
            Vector3 dir = m_SuckedZoneCollider.transform.position - inPoint;
            dir.Normalize();
            float force = m_ForcePerPower * (m_Power.Value - m_MinPower) + m_MinForce;
            float appliedForce = force - (inFallOff * (m_FallOffPercent * force));
            // The clamp keeps heavy fall-off from flipping a pull into a push or the reverse; it
            // yields zero instead.
            Vector3 forceVec = m_IsFlipped ? dir * Mathf.Min(-appliedForce, 0) : dir * Mathf.Max(appliedForce, 0f);
            
            Rigidbody rb = inCollider.attachedRigidbody;
            if (rb) {
                // Applied at the hit point, so off-center hits also add torque.
                rb.AddForceAtPosition(forceVec, inPoint, ForceMode.Force);
            }
            if (part.currentRigidbody) {
                part.currentRigidbody.AddForce(-forceVec, ForceMode.Force);
            }
        }
    }
}
