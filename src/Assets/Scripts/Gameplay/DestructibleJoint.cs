/*
 * Makes an object's joints breakable during live play and rebuilds them afterwards. In the editor,
 * OnValidate records every fixed, hinge, configurable and spring joint, a data copy of each, and
 * the default local pose; Start applies the data copies. When a joint breaks, the physics engine
 * removes it and OnJointBreak reports damage, plays a sound and raises onBreak. Leaving live mode
 * calls ResetJoints, which restores the pose, recreates each removed joint from its data and
 * passes the new joint to callbacks registered through RegisterJointReset. Entering live mode
 * wakes the body and rebinds the joints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BeauCast;
using Beaudio;
using UnityEngine;

namespace Lorbetor
{
    public class DestructibleJoint : MonoBehaviour
    {
        /// <summary>
        /// Damage broadcast as DestructibleObject.Message.Destroyed on each joint break; a value of
        /// zero or less sends nothing.
        /// </summary>
        public float damageAmount;

        [SerializeField] private bool m_PlaySoundOnBreak = true;

        private Messenger m_Messenger;

        /// <summary>
        /// Parallel arrays: index i of a joint array and index i of its data array describe the
        /// same joint slot, and a slot keeps its index after its joint is destroyed.
        /// </summary>
        [SerializeField, HideInInspector] private FixedJoint[] m_FixedJoints = null;
        [SerializeField, HideInInspector] private HingeJoint[] m_HingeJoints = null;
        [SerializeField, HideInInspector] private ConfigurableJoint[] m_ConfigJoints = null;
        [SerializeField, HideInInspector] private SpringJoint[] m_SpringJoints = null;

        [SerializeField, HideInInspector] private FixedJointData[] m_FixedJointsData;
        [SerializeField, HideInInspector] private HingeJointData[] m_HingeJointsData;
        [SerializeField, HideInInspector] private ConfigurableJointData[] m_ConfigJointsData;
        [SerializeField, HideInInspector] private SpringJointData[] m_SpringJointsData;

        /// <summary>
        /// Kinematic state the body takes when live mode starts; outside live mode, Awake and
        /// ResetJoints keep it kinematic.
        /// </summary>
        [SerializeField] private bool m_StartKinematic = false;
        [SerializeField, HideInInspector] private Rigidbody m_Rigidbody = null;
        [SerializeField, HideInInspector] private Vector3 m_DefaultPosition;
        [SerializeField, HideInInspector] private Quaternion m_DefaultRotation;

        /// <summary>
        /// Callbacks keyed first by joint type and then by slot index; each receives the
        /// replacement joint that ResetJoints creates for that slot.
        /// </summary>
        private Dictionary<JointType, Dictionary<int, List<Action<Joint>>>> m_JointChangeListener = new Dictionary<JointType, Dictionary<int, List<Action<Joint>>>>();

        public Rigidbody rigidbody { get { return m_Rigidbody; } }

        public bool isBroken { get; private set; }

        public event Action onBreak;

        /// <summary>
        /// Runs in the editor, so the pose and joint lists recorded here are what the object
        /// returns to at runtime; joints added later at runtime are not tracked.
        /// </summary>
        private void OnValidate() {
            m_Rigidbody = GetComponent<Rigidbody>();
            m_DefaultPosition = transform.localPosition;
            m_DefaultRotation = transform.localRotation;
            {
                m_FixedJoints = GetComponents<FixedJoint>();
                m_FixedJointsData = new FixedJointData[m_FixedJoints.Length];
                for (int i = 0; i < m_FixedJoints.Length; i++) {
                    m_FixedJointsData[i] = new FixedJointData(m_FixedJoints[i]);
                }
            }
            {
                m_HingeJoints = GetComponents<HingeJoint>();
                m_HingeJointsData = new HingeJointData[m_HingeJoints.Length];
                for (int i = 0; i < m_HingeJoints.Length; i++) {
                    m_HingeJointsData[i] = new HingeJointData(m_HingeJoints[i]);
                }
            }
            {
                m_ConfigJoints = GetComponents<ConfigurableJoint>();
                m_ConfigJointsData = new ConfigurableJointData[m_ConfigJoints.Length];
                for (int i = 0; i < m_ConfigJoints.Length; i++) {
                    m_ConfigJointsData[i] = new ConfigurableJointData(m_ConfigJoints[i]);
                }
            }
            {
                m_SpringJoints = GetComponents<SpringJoint>();
                m_SpringJointsData = new SpringJointData[m_SpringJoints.Length];
                for (int i = 0; i < m_SpringJoints.Length; i++) {
                    m_SpringJointsData[i] = new SpringJointData(m_SpringJoints[i]);
                }
            }
        }

        private void Awake() {
            m_Messenger = Messenger.Require(this);
            m_Messenger.Register<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged);
            // Stays kinematic until live mode starts; the raised solver iteration count makes
            // joints resolve more accurately.
            m_Rigidbody.isKinematic = true;
            m_Rigidbody.solverIterations = 10;
            InitCallbackTable();
        }

        private void Start() {
            InitJoints();
        }

        /// <summary>
        /// Runs in Start, after every Awake, and reapplies the recorded settings to the joints that
        /// still exist.
        /// </summary>
        private void InitJoints() {
            for (int i = 0; i < m_FixedJoints.Length; i++) {
                if (m_FixedJoints[i]) {
                    m_FixedJointsData[i].Apply(m_FixedJoints[i]);
                }
            }
            for (int i = 0; i < m_HingeJoints.Length; i++) {
                if (m_HingeJoints[i]) {
                    m_HingeJointsData[i].Apply(m_HingeJoints[i]);
                }
            }
            for (int i = 0; i < m_ConfigJoints.Length; i++) {
                if (m_ConfigJoints[i]) {
                    m_ConfigJointsData[i].Apply(m_ConfigJoints[i]);
                }
            }
            for (int i = 0; i < m_SpringJoints.Length; i++) {
                if (m_SpringJoints[i]) {
                    m_SpringJointsData[i].Apply(m_SpringJoints[i]);
                }
            }
            // isBroken is cleared here and in ResetJoints, and any single joint break sets it.
            isBroken = false;
        }

        private void InitCallbackTable() {
            // Rebuilds the four inner tables only when some are missing, so later calls keep the
            // callbacks already registered.
            if (m_JointChangeListener.Keys.Count < 4) {
                m_JointChangeListener[JointType.config] = new Dictionary<int,List<Action<Joint>>>();
                m_JointChangeListener[JointType.fix] = new Dictionary<int,List<Action<Joint>>>();
                m_JointChangeListener[JointType.hinge] = new Dictionary<int,List<Action<Joint>>>();
                m_JointChangeListener[JointType.spring] = new Dictionary<int,List<Action<Joint>>>();
            }
        }

        /// <summary>
        /// Unity calls this when a joint on this object breaks and then removes that joint, leaving
        /// the null slot that ResetJoints later refills. It fires once per broken joint, so damage
        /// and onBreak can repeat.
        /// </summary>
        private void OnJointBreak(float breakForce) {
            isBroken = true;

            if(damageAmount > 0) m_Messenger.Broadcast(DestructibleObject.Message.Destroyed, damageAmount);
            if (m_PlaySoundOnBreak) {
                // Posted without an audio object and placed at the object's current position.
                AudioEngine.PostEvent(GameAudio.Local.Gameplay.Destructible, null).OverridePosition(transform.position);
            }
            onBreak?.Invoke();
        }

        /// <summary>
        /// Registers a Joint to be reset when ResetJoints (or OnLiveModeChanged) is called
        /// Only used when broken joints were previously destroyed and need to be re-initialized
        /// </summary>
        public void RegisterJointReset(Joint inJoint, Action<Joint> outNewJoint) {
            // Makes sure the tables exist, because another component may register before this
            // one's Awake runs.
            InitCallbackTable();

            // Slots are searched in the order fixed, hinge, configurable, spring, and the first
            // match wins; a joint that is on no list only logs a warning.
            for (int i = 0; i < m_FixedJoints.Length; i++) {
                if (m_FixedJoints[i] == inJoint) {
                    if (!m_JointChangeListener[JointType.fix].ContainsKey(i)) {
                        m_JointChangeListener[JointType.fix][i] = new List<Action<Joint>>();
                    }
                    m_JointChangeListener[JointType.fix][i].Add(outNewJoint);
                    return;
                }
            }

            for (int i = 0; i < m_HingeJoints.Length; i++) {
                if (m_HingeJoints[i] == inJoint) {
                    if (!m_JointChangeListener[JointType.hinge].ContainsKey(i)) {
                        m_JointChangeListener[JointType.hinge][i] = new List<Action<Joint>>();
                    }
                    m_JointChangeListener[JointType.hinge][i].Add(outNewJoint);
                    return;
                }
            }

            for (int i = 0; i < m_ConfigJoints.Length; i++) {
                if (m_ConfigJoints[i] == inJoint) {
                    if (!m_JointChangeListener[JointType.config].ContainsKey(i)) {
                        m_JointChangeListener[JointType.config][i] = new List<Action<Joint>>();
                    }
                    m_JointChangeListener[JointType.config][i].Add(outNewJoint);
                    return;
                }
            }

            for (int i = 0; i < m_SpringJoints.Length; i++) {
                if (m_SpringJoints[i] == inJoint) {
                    if (!m_JointChangeListener[JointType.spring].ContainsKey(i)) {
                        m_JointChangeListener[JointType.spring][i] = new List<Action<Joint>>();
                    }
                    m_JointChangeListener[JointType.spring][i].Add(outNewJoint);
                    return;
                }
            }
            Debug.LogWarning(string.Format("[{0}] Trying to register Joint that is not attatched.", GetType()));
        }

        public void ResetJoints() {
            // The pose is restored first, so recreated joints are added with the body back at its
            // recorded local position and rotation.
            m_Rigidbody.isKinematic = true;
            transform.localPosition = m_DefaultPosition;
            transform.localRotation = m_DefaultRotation;
            for (int i = 0; i < m_FixedJoints.Length; i++) {
                // Only slots whose joint was destroyed are recreated; joints that survived keep
                // their current settings.
                if (!m_FixedJoints[i]) {
                    m_FixedJoints[i] = gameObject.AddComponent<FixedJoint>();
                    m_FixedJointsData[i].Apply(m_FixedJoints[i]);
                    // Each registered callback gets the new component, so holders of the old
                    // reference can swap it.
                    if (m_JointChangeListener[JointType.fix].TryGetValue(i, out List<Action<Joint>> ActionList)) {
                        foreach (var Action in ActionList) {
                            Action(m_FixedJoints[i]);
                        }
                    }
                }

            }
            for (int i = 0; i < m_HingeJoints.Length; i++) {
                if (!m_HingeJoints[i]) {
                    m_HingeJoints[i] = gameObject.AddComponent<HingeJoint>();
                    m_HingeJointsData[i].Apply(m_HingeJoints[i]);
                    if (m_JointChangeListener[JointType.hinge].TryGetValue(i, out List<Action<Joint>> ActionList)) {
                        foreach (var Action in ActionList) {
                            Action(m_HingeJoints[i]);
                        }
                    }

                }
            }
            for (int i = 0; i < m_ConfigJoints.Length; i++) {
                if (!m_ConfigJoints[i]) {
                    m_ConfigJoints[i] = gameObject.AddComponent<ConfigurableJoint>();
                    m_ConfigJointsData[i].Apply(m_ConfigJoints[i]);
                    if (m_JointChangeListener[JointType.config].TryGetValue(i, out List<Action<Joint>> ActionList)) {
                        foreach (var Action in ActionList) {
                            Action(m_ConfigJoints[i]);
                        }
                    }
                }
            }
            for (int i = 0; i < m_SpringJoints.Length; i++) {
                if (!m_SpringJoints[i]) {
                    m_SpringJoints[i] = gameObject.AddComponent<SpringJoint>();
                    m_SpringJointsData[i].Apply(m_SpringJoints[i]);
                    if (m_JointChangeListener[JointType.spring].TryGetValue(i, out List<Action<Joint>> ActionList)) {
                        foreach (var Action in ActionList) {
                            Action(m_SpringJoints[i]);
                        }
                    }
                }
            }
            isBroken = false;
        }

        private void OnLiveModeChanged(bool inMode) {
            if (inMode) {
                // Clears any leftover velocity so the body starts live mode at rest.
                m_Rigidbody.isKinematic = m_StartKinematic;

                m_Rigidbody.Sleep();
                m_Rigidbody.velocity = Vector3.zero;
                m_Rigidbody.angularVelocity = Vector3.zero;

                // Array covariance lets each typed joint array be passed as Joint[].
                ReconnectJoints(m_FixedJoints);
                ReconnectJoints(m_HingeJoints);
                ReconnectJoints(m_ConfigJoints);
                ReconnectJoints(m_SpringJoints);
            }
            else {
                // Leaving live mode rebuilds broken joints and puts the object back at its
                // recorded pose.
                ResetJoints();
            }
        }

        private void ReconnectJoints(Joint[] inJoints) {
            for (int i = 0; i < inJoints.Length; i++) {
                if (inJoints[i]) {
                    // Clearing and reassigning connectedBody makes the physics engine rebuild the
                    // joint against the bodies' current poses.
                    var connectedBody = inJoints[i].connectedBody;
                    inJoints[i].connectedBody = null;
                    inJoints[i].connectedBody = connectedBody;
                }
            }
        }

        /// <summary>
        /// Used mostly for game over. Resultant behavior may not be obvious.
        /// This will break all loose joints as if the robot did it.
        /// </summary>
        public void BreakJoints() {
            for (int i = 0; i < m_FixedJoints.Length; i++) {
                if (m_FixedJoints[i]) {
                    // With zero break force and torque, any load breaks the joint on the next
                    // physics step, which fires OnJointBreak for each one.
                    m_FixedJoints[i].breakForce = m_FixedJoints[i].breakTorque = 0;
                }
            }
            for (int i = 0; i < m_HingeJoints.Length; i++) {
                if (m_HingeJoints[i]) {
                    m_HingeJoints[i].breakForce = m_HingeJoints[i].breakTorque = 0;
                }
            }
            for (int i = 0; i < m_ConfigJoints.Length; i++) {
                if (m_ConfigJoints[i]) {
                    m_ConfigJoints[i].breakForce = m_ConfigJoints[i].breakTorque = 0;
                }
            }
            for (int i = 0; i < m_SpringJoints.Length; i++) {
                if (m_SpringJoints[i]) {
                    m_SpringJoints[i].breakForce = m_SpringJoints[i].breakTorque = 0;
                }
            }
        }

        /// <summary>
        /// Iterates through all joints in this object without null check.
        /// </summary>
        public IEnumerable<Joint> Joints() {
            // The order is configurable, fixed, hinge, spring; destroyed slots still appear as
            // Unity-null entries.
            return m_ConfigJoints.Concat<Joint>(m_FixedJoints).Concat<Joint>(m_HingeJoints).Concat<Joint>(m_SpringJoints);
        }

        /// <summary>
        /// Keys of the callback table, one for each tracked joint kind.
        /// </summary>
        private enum JointType
        {
            fix,
            hinge,
            config,
            spring,
        }
    }
}
