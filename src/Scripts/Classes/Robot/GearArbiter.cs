/*
 * Meshes touching gears by joining each pair with a ConfigurableJoint and keeping their contact
 * points a whole number of teeth apart. Trigger enter events arrive one gear at a time: the first
 * opens a pair holding only a, and the second fills b and builds the joint. Exits are matched the
 * same way, with the first remembered and the second used to find and remove the pair. On each
 * fixed step every pair re-aims its joint, plays a loop sound while the gears counter-rotate, and
 * shifts both anchors when gear a has turned past its threshold.
 */
using BeauUtil;
using UnityEngine;
using UpdateDispatching;

namespace Lorbetor
{
    /// <summary>
    /// Interaction arbiter for gears.
    /// </summary>
    [LoadableSoloPrefab]
    public class GearArbiter : Singleton<GearArbiter>, IFixedUpdateHandler
    {
        #region Pairing

        /// <summary>
        /// Connection pair.
        /// </summary>
        public struct Pair
        {
            public GearBase a;
            public GearBase b;

            public ConfigurableJoint joint;

            public Throwable throwableA { get; private set; }
            public Throwable throwableB { get; private set; }

            /// <summary>
            /// m_rotating and handle hold the sound state between fixed steps. Because Pair is a
            /// struct, they persist only because callers reach each pair by reference into m_Pairs.
            /// </summary>
            private bool m_rotating;
            /// <summary>
            /// Reference vector from the last anchor snap, compared with a fresh one each step to
            /// decide when to move the anchors.
            /// </summary>
            private Vector3 thresholdVector;

            public Beaudio.AudioObject audioObject;
            private Beaudio.AudioHandle handle;

            public void CreateJoint()
            {
                var oldA = a;
                var oldB = b;
                // A SHOULD ALWAYS be the GearBase that is host to the joint.
                // A SHOULD ALWAYS be the linear GearBase if one of the GearBases is linear.
                // Otherwise, the GearBase with the smaller radius should be A.
                if (oldA.isLinear || (!oldB.isLinear && oldA.radius < oldB.radius))
                {
                    // For example, a rack meshing with a gear, or a radius 0.5 gear meshing with a
                    // radius 1 gear, keeps those as a. Two racks keep their order, and two gears
                    // of equal radius are swapped.
                    this.a = oldA;
                    this.b = oldB;
                }
                else
                {
                    this.a = oldB;
                    this.b = oldA;
                }

                audioObject = Beaudio.AudioObject.Require(a);

                throwableA = a.GetAssociatedThrowable();
                throwableB = b.GetAssociatedThrowable();
                
                // The joint lives on a's Throwable and connects to b's rigidbody, so ClearJoint
                // must destroy this component to undo the link.
                joint = throwableA.gameObject.AddComponent<ConfigurableJoint>();

                joint.configuredInWorldSpace = true;

                joint.autoConfigureConnectedAnchor = false;

                joint.enablePreprocessing = true;
                joint.enableCollision = true;

                // With the axes in world space and the primary axis set to the tangent below,
                // locking x stops the anchors sliding apart along the tangent, so the contact
                // points move together like meshed teeth. y and z stay free, so the gears can
                // still separate.
                joint.xMotion = ConfigurableJointMotion.Locked;
                joint.yMotion = ConfigurableJointMotion.Free;
                joint.zMotion = ConfigurableJointMotion.Free;

                joint.angularXMotion = ConfigurableJointMotion.Free;
                joint.angularYMotion = ConfigurableJointMotion.Free;
                joint.angularZMotion = ConfigurableJointMotion.Free;

                joint.connectedBody = throwableB.rigidbody;

                joint.linearLimit = new SoftJointLimit() { limit = 0.001f, bounciness = 0, contactDistance = 0 };

                a.GetNormal(b, out var linkNormal, out var tangent);

                thresholdVector = a.GetThreshold(b, linkNormal);

                // a's anchor is snapped to a tooth step, and b's anchor is b's tooth position
                // nearest to it. Both are converted into each body's local space because joint
                // anchors are stored that way.
                var aAnchor = a.GetAnchorFromThresholdVector(thresholdVector);
                var bAnchor = b.GetClosestAnchor(aAnchor);

                joint.axis = tangent;
                joint.secondaryAxis = linkNormal;
                joint.anchor = throwableA.cachedTransform.InverseTransformPoint(aAnchor);
                joint.connectedAnchor = throwableB.cachedTransform.InverseTransformPoint(bAnchor);
            }

            public void ClearJoint()
            {
                // Stops the loop sound as well as destroying the joint, so removing a pair also
                // silences it.
                handle.Stop();

                if (joint != null)
                    Destroy(joint);

                joint = null;
            }

            public void Update()
            {
                // A pair waiting for its second gear has no joint yet, and a destroyed gear
                // compares equal to null, so both cases are skipped here.
                if (a == null || b == null)
                    return;

                a.GetNormal(b, out var linkNormal, out var tangent);

                joint.axis = tangent;
                joint.secondaryAxis = linkNormal;

                var thresholdVector = a.GetThreshold(b, linkNormal);

                var angularVelocityNormA = a.currentRigidbody.angularVelocity.normalized;
                var angularVelocityNormB = b.currentRigidbody.angularVelocity.normalized;
                // Meshed gears spin in opposite directions, so their normalized angular velocities
                // point nearly opposite; a still gear has a zero vector and gives a dot of 0.
                float dot = Vector3.Dot(angularVelocityNormA, angularVelocityNormB);

                // Two thresholds give hysteresis: the sound starts only when the dot drops below
                // -0.999995 and stops only once it rises above -0.975, so small wobbles don't
                // toggle it.
                if (!m_rotating && dot < -0.999995f)
                    m_rotating = true;
                else if (m_rotating && dot > -0.975f)
                    m_rotating = false;

                if (m_rotating)
                {
                    audioObject.transform.position = a.transform.position;
                    if(!handle.IsPlaying())
                        handle = Beaudio.AudioEngine.PostEvent(Beaudio.SoundEvent.SFX_Gear_Loop, audioObject);
                }
                else
                {
                    handle.Stop();
                }

                // Compares the current reference with the one stored at the last snap; only a move
                // past two teeth triggers a re-anchor.
                if (a.CheckThreshold(thresholdVector, this.thresholdVector))
                {
                    var aAnchor = a.GetAnchorFromThresholdVector(thresholdVector);

                    // Counts the teeth between the joint's current anchor and the new snapped one,
                    // both in world space.
                    int deltaTeeth = a.GetToothDelta(throwableA.cachedTransform.TransformPoint(joint.anchor), aAnchor);

                    // b's anchor moves the same number of teeth toward the new contact, so the
                    // link stays tooth-aligned instead of b snapping freely.
                    var bAnchor = b.GetAdjustedClosestAnchor(aAnchor, throwableB.cachedTransform.TransformPoint(joint.connectedAnchor), deltaTeeth);

                    joint.anchor = throwableA.cachedTransform.InverseTransformPoint(aAnchor);
                    joint.connectedAnchor = throwableB.cachedTransform.InverseTransformPoint(bAnchor);

                    // Stored only after re-anchoring, so small movements accumulate until they
                    // cross the threshold.
                    this.thresholdVector = thresholdVector;
                }
            }
        }

        /// <summary>
        /// Pairs are reached by reference through the indexer so that Update's writes to each
        /// struct stay in the array; the initial capacity is 64.
        /// </summary>
        private MutableArray<Pair> m_Pairs = new MutableArray<Pair>(64);
        /// <summary>
        /// Holds the first gear of an exit event until the second one arrives.
        /// </summary>
        private GearBase m_LastExitedGear;

        #endregion // Pairing

        protected override bool IsLocalToScene
        {
            get { return true; }
        }

        #region Lifecycle

        private void OnEnable()
        {
            // Start off with a FixedUpdate registration.
            UpdateContract.RegisterFixedUpdate(this);
        }

        private void OnDisable()
        {
            UpdateContract.DeregisterFixedUpdate(this);
            // Disabling drops every pair, stopping their sounds and destroying their joints.
            ClearPairs();
        }

        #endregion // Lifecycle

        #region Interactions

        public void OnGearTriggerEnter(GearBase inGear)
        {
            // do i add this gear to an existing pair?
            if (m_Pairs.Count != 0 && m_Pairs[m_Pairs.Count - 1].b == null)
            {
                // An unfinished pair can only be the last entry, because a new pair is added only
                // when the last one is complete.
                m_Pairs[m_Pairs.Count - 1].b = inGear;
                m_Pairs[m_Pairs.Count - 1].CreateJoint();
            }
            else
            {
                {
                    var newPair = new Pair();
                    newPair.a = inGear;
                    m_Pairs.Add(newPair);
                }
            }
        }

        public void OnGearTriggerExit(GearBase inGear)
        {
            // Exit events come from both gears' triggers: the first is parked here, and the
            // second, from the partner, completes the lookup.
            if (m_LastExitedGear == null)
            {
                m_LastExitedGear = inGear;
                return;
            }

            {
                int pairIndex = FindPairIndex(m_LastExitedGear, inGear);
                // If no pair matches, nothing is removed, but the parked gear is still cleared
                // below.
                if (pairIndex != -1)
                {
                    m_Pairs[pairIndex].ClearJoint();
                    m_Pairs.RemoveAt(pairIndex);
                }
            }

            m_LastExitedGear = null;
        }

        public void RemoveGear(GearBase inGear)
        {
            // Walks backwards so RemoveAt does not shift unvisited entries; a gear in several
            // pairs is removed from all of them.
            for (int i = m_Pairs.Count - 1; i >= 0; i--)
            {
                ref Pair pair = ref m_Pairs[i];
                if (pair.a == inGear || pair.b == inGear)
                {
                    pair.ClearJoint();
                    m_Pairs.RemoveAt(i);
                }
            }
        }

        private void ClearPairs() {
            for(int i = m_Pairs.Count - 1; i >= 0; i--)
                m_Pairs[i].ClearJoint();
            m_Pairs.Clear();
        }

        private int FindPairIndex(GearBase a, GearBase b)
        {
            for (int i = 0; i < m_Pairs.Count; i++)
            {
                ref Pair pair = ref m_Pairs[i];
                // The match ignores order, since CreateJoint may have swapped a and b.
                if ((pair.a == a && pair.b == b) || (pair.b == a && pair.a == b))
                    return i;
            }
            return -1;
        }

        #endregion // Interactions

        public void OnFixedUpdate()
        {
            // Runs on fixed steps so the joint axes and anchors follow the physics bodies.
            for (int i = 0; i < m_Pairs.Count; i++)
            {
                m_Pairs[i].Update();
            }
        }
    }
}
