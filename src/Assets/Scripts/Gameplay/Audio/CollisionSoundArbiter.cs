/*
 * Batches collision reports per rigidbody into short windows so each window plays one collision
 * sound instead of one per contact. OnCollision finds or adds a CollisionPair and folds in the
 * peak impulse, peak relative speed and contact points. OnLateUpdate runs while the component is
 * enabled and flushes each pair whose window has passed: it posts a sound at the average contact
 * point and drops pairs that stay idle. Pairs are only changed through refs, so updates land in
 * the stored entries.
 */
using BeauRoutine;
using UnityEngine;
using UpdateDispatching;
using Beaudio;
using BeauUtil;

namespace Lorbetor
{
    /// <summary>
    /// Plays collision sounds.
    /// Required for sound cooldown.
    /// </summary>
    [LoadableSoloPrefab]
    public class CollisionSoundArbiter : Singleton<CollisionSoundArbiter>, ILateUpdateHandler
    {
        /// <summary>
        /// Divisors that scale peak relative speed and impulse into the sound parameters; for
        /// example, a speed of 10 gives 10 / 50 = 0.2.
        /// </summary>
        public const float MaxVel = 50;
        public const float MaxImpulse = 200;

        private AudioObject m_AudioObject;

        /// <summary>
        /// List of all collision pairs.
        /// </summary>
        private MutableArray<CollisionPair> m_Pairs = new MutableArray<CollisionPair>(128);
        
        protected override bool IsLocalToScene { get { return true; } }
        
        protected override void Awake() {
            base.Awake();
            m_AudioObject = AudioObject.Require(this);
        }

        private void OnEnable() {
            UpdateContract.RegisterLateUpdate(this);

            // Reset pairs.
            m_Pairs.Clear();
        }

        private void OnDisable() {
            UpdateContract.DeregisterLateUpdate(this);
        }

        /// <summary>
        /// Iterates through all tracked collision pairs.
        /// Triggers a collision sound with the desired parameters.
        /// Then, purges old or unused collision pairs.
        /// </summary>
        public void OnLateUpdate() {
            float ts = Time.time;
            // Walks backwards so RemoveAt does not shift entries that have not been visited yet.
            for (int i = m_Pairs.Count - 1; i >= 0; i--) {
                ref CollisionPair pair = ref m_Pairs[i];
                float timeDelta = ts - pair.time;
                const float TargetTimeDelta = 0.1f;
                const float CutoffTimeDelta = 0.3f;

                // A pair plays at most once per 0.1 s window measured from pair.time, and once it
                // has had no collisions for 0.3 s it is removed. Example: hits at t=1.00 and
                // t=1.05 with peak speed 10 flush at the first late update after 1.10 with
                // velocity 0.2.
                if (pair.collisionCount > 0 && timeDelta > TargetTimeDelta) {
                    float velDecimal = pair.maxVelocity / MaxVel;
                    // Windows whose peak speed is at most 3% of MaxVel (1.5) are cleared without a
                    // sound.
                    if (velDecimal > 0.03f) {
                        Vector3 avgContactPos = pair.contactPosSum / pair.contactPosCount;
                        pair.time = ts;
                        m_AudioObject.Params.SetRealtime(SoundParams.Impulse, pair.maxImpulse / MaxImpulse);
                        m_AudioObject.Params.SetRealtime(SoundParams.Velocity, velDecimal);
                        AudioEngine.PostEvent(GameAudio.Local.Gameplay.ObjectCollision, m_AudioObject).OverridePosition(avgContactPos);
                    }
                    // Clearing and restamping the time starts a new window, so a pair that keeps
                    // colliding stays listed.
                    pair.Clear();
                    pair.time = ts;
                }
                else if (timeDelta > CutoffTimeDelta) {
                    m_Pairs.RemoveAt(i);
                }
            }
        }

        public void OnCollision(Collision collision, Rigidbody sourceBody) {
            if (!isActiveAndEnabled) {
                return;
            }
            bool foundPair = false;
            // Binds the ref to the shared static placeholder until a real entry is found or added.
            ref CollisionPair pair = ref CollisionPair.Null;
            for (int i = 0; i < m_Pairs.Count; i++) {
                ref CollisionPair other = ref m_Pairs[i];
                // Matches on either side no matter what the other body is, so all of one body's
                // contacts in a window merge into one pair.
                if (other.a == sourceBody || other.b == sourceBody) {
                    pair = ref other;
                    foundPair = true;
                    break;
                }
            }
            if (!foundPair) {
                CollisionPair newPair = new CollisionPair
                {
                    a = sourceBody,
                    b = collision.rigidbody,
                    time = Time.time
                };
                m_Pairs.Add(newPair);
                // Rebinds to the stored element, because newPair is a copy and changes to it would
                // not reach the list.
                pair = ref m_Pairs[m_Pairs.Count - 1];
            }
            // Only the peaks of impulse and relative speed are kept, while contact points are
            // summed so OnLateUpdate can average them.
            pair.maxImpulse = Mathf.Max(pair.maxImpulse, collision.impulse.magnitude);
            pair.maxVelocity = Mathf.Max(pair.maxVelocity, collision.relativeVelocity.magnitude);
            pair.collisionCount++;
            {
                int contactCount = collision.contactCount;
                for (int i = 0; i < contactCount; i++) {
                    pair.contactPosSum += collision.GetContact(i).point;
                    pair.contactPosCount++;
                }
            }
        }
        public struct CollisionPair
        {
            public Rigidbody a;
            public Rigidbody b;
            public float time;
            public float maxImpulse;
            public float maxVelocity;
            public int collisionCount;
            public Vector3 contactPosSum;
            public int contactPosCount;

            public void Clear() {
                maxImpulse = 0;
                maxVelocity = 0;
                collisionCount = 0;
                contactPosSum = Vector3.zero;
                contactPosCount = 0;
            }

            static public CollisionPair Null;
        }
    }
}
