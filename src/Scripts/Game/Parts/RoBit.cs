/*
 * Turns a group of parts into one physics body and links it to neighbouring bodies with live
 * joints. Init reparents the parts under this object, adds up their densities into the rigidbody,
 * measures the parts' bounds and makes the body dynamic. It then saves the resulting mass so
 * ResetMass can put it back later. AddJoint is then called once per build joint; it creates a
 * ConfigurableJoint to whichever body holds the joint's other part. A static set records which
 * rigidbodies belong to initialised bodies: Init adds to it and OnFree removes from it. OnFree
 * undoes Init and every AddJoint, returning the object to a floating pooled state.
 */
using System;
using System.Collections.Generic;
using BeauPools;
using MassProperties;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// One rigid body of a live robot: the parts held together by fixed joints, simulated as a single body.
    /// Moving joints between RoBits become live ConfigurableJoints. In the pool it floats (kinematic); Init makes it dynamic.
    /// </summary>
    [RequireComponent(typeof(Throwable), typeof(RigidbodyMass))]
    public class RoBit : MonoBehaviour, IPooledObject<RoBit>
    {
        /// <summary>
        /// Shared by every instance; a rigidbody is in it from the end of Init until OnFree, so a
        /// pooled body that is waiting for reuse answers false.
        /// </summary>
        static private readonly HashSet<Rigidbody> s_RoBitBodies = new HashSet<Rigidbody>();

        /// <summary>
        /// If the rigidbody is the body of a live RoBit.
        /// </summary>
        static public bool IsRobitRigidbody(Rigidbody inRigidbody)
        {
            // ReferenceEquals skips Unity's overloaded null test, so a destroyed rigidbody that is
            // still referenced is looked up instead of being rejected.
            return !ReferenceEquals(inRigidbody, null) && s_RoBitBodies.Contains(inRigidbody);
        }

        /// <summary>
        /// Serialized caches filled on first use by the getters below; their ReferenceEquals test
        /// calls GetComponent only when the field is truly null.
        /// </summary>
        [SerializeField, HideInInspector] private Throwable m_Throwable = null;
        [SerializeField, HideInInspector] private RigidbodyMass m_MassProperties = null;

        private readonly List<Part> m_Parts = new List<Part>();
        /// <summary>
        /// Holds every build joint passed to AddJoint, including those whose two parts share this
        /// body, while m_CreatedJoints holds only the components this body added.
        /// </summary>
        private readonly List<IBuildJoint> m_Joints = new List<IBuildJoint>();
        private readonly List<ConfigurableJoint> m_CreatedJoints = new List<ConfigurableJoint>();

        private float m_Mass;
        private Vector3 m_CenterOfMass;
        private Vector3 m_InertiaTensor;
        private Quaternion m_InertiaTensorRotation;

        #region Properties

        public Throwable throwable
        {
            get
            {
                if (ReferenceEquals(m_Throwable, null))
                    m_Throwable = GetComponent<Throwable>();
                return m_Throwable;
            }
        }

        public RigidbodyMass massProperties
        {
            get
            {
                if (ReferenceEquals(m_MassProperties, null))
                    m_MassProperties = GetComponent<RigidbodyMass>();
                return m_MassProperties;
            }
        }

        public Rigidbody rigidbody { get { return throwable.rigidbody; } }

        public Transform cachedTransform { get { return transform; } }

        /// <summary>
        /// Robot this body belongs to.
        /// </summary>
        public Robot robot { get; private set; }

        /// <summary>
        /// Parts of this body.
        /// </summary>
        public IList<Part> parts { get { return m_Parts; } }

        /// <summary>
        /// Joints this body drives.
        /// </summary>
        public IList<IBuildJoint> joints { get { return m_Joints; } }

        public int jointCount { get { return m_Joints.Count; } }

        /// <summary>
        /// Number of colliders of its parts.
        /// </summary>
        public int colliderCount { get; private set; }

        /// <summary>
        /// Bounds of its parts, in its own space.
        /// </summary>
        public Bounds bounds { get; private set; }

        /// <summary>
        /// Volume of its bounds.
        /// </summary>
        public float volume { get; private set; }

        /// <summary>
        /// Starts true, so an object that has never been initialised reads as recycled; OnConstruct
        /// and OnFree set it back to true.
        /// </summary>
        public bool isRecycled { get; private set; } = true;

        #endregion // Properties

        /// <summary>
        /// Gathers the parts into this body, placed at the given pose.
        /// </summary>
        public void Init(Robot inRobot, List<Part> inParts, Vector3 inPosition, Quaternion inRotation)
        {
            robot = inRobot;
            isRecycled = false;
            // Points this object's scripting proxy at the robot's entity.
            GetComponent<Scripting.RSEntityProxy>().Entity = inRobot.robotEntity;

            Transform t = cachedTransform;
            // Made a sibling of the robot under the same parent and given the robot's local scale,
            // so it has the robot's world scale.
            t.SetParent(inRobot.cachedTransform.parent, false);
            t.SetPositionAndRotation(inPosition, inRotation);
            t.localScale = inRobot.cachedTransform.localScale;

            // Emptied here as well as in OnFree, so a second Init on the same object starts from
            // nothing; colliderCount is recounted in the loop.
            m_Parts.Clear();
            m_Joints.Clear();
            colliderCount = 0;

            RigidbodyMass mass = massProperties;
            for (int i = 0; i < inParts.Count; ++i)
            {
                Part part = inParts[i];
                m_Parts.Add(part);
                part.roBit = this;
                // The true argument keeps each part's world pose, so the part does not move
                // visibly when it is reparented.
                part.cachedTransform.SetParent(t, true);
                part.attachThrowable.grabbable = throwable;
                colliderCount += part.colliders.Length;

                // Densities from all parts go into the one RigidbodyMass; mass and inertia are
                // computed once, after the loop, by UpdateMassProperties.
                for (int d = 0; d < part.densities.Length; ++d)
                    mass.AddDensity(part.densities[d], false);
            }

            if (m_Parts.Count > 0)
            {
                bounds = RobotUtil.CalculateBounds(m_Parts, t);
                Vector3 size = bounds.size;
                // Example: bounds of size 2 by 1 by 0.5 give a volume of 1.
                volume = Mathf.Abs(size.x * size.y * size.z);
            }
            else
            {
                // With no parts, CalculateBounds is not called; bounds are empty and the volume is
                // 0.
                bounds = new Bounds();
                volume = 0;
            }

            Throwable body = throwable;
            body.isFloating = false;
            body.enabled = true;
            body.interactable.enabled = true;

            Rigidbody rb = rigidbody;
            rb.detectCollisions = true;
            rb.useGravity = true;
            mass.UpdateMassProperties();
            // The tensor is clamped before it is saved below, so ResetMass restores the clamped
            // values, not the raw ones.
            rb.inertiaTensor = RobotUtil.ClampInertiaTensorRatios(rb.inertiaTensor);
            m_Mass = rb.mass;
            m_CenterOfMass = rb.centerOfMass;
            m_InertiaTensor = rb.inertiaTensor;
            m_InertiaTensorRotation = rb.inertiaTensorRotation;

            // The body is registered last, only after it is fully set up.
            s_RoBitBodies.Add(rb);
        }

        /// <summary>
        /// Creates the live joint of a build joint whose first part is in this body.
        /// </summary>
        public void AddJoint(IBuildJoint inJoint)
        {
            // The joint is listed before the early return, so a joint inside this body still
            // counts in jointCount but gets no live joint.
            m_Joints.Add(inJoint);

            Part partB = inJoint.GetPartB(true);
            RoBit other = partB ? partB.roBit : null;
            // If part B has no body, or its body is this one, the two sides are already one rigid
            // body and nothing is created.
            if (!other || other == this)
                return;

            Transform jointTransform = inJoint.transform;
            ConfigurableJoint joint = gameObject.AddComponent<ConfigurableJoint>();
            // Both anchors are set by hand from the build joint's world position, each in its own
            // body's local space, so they start at the same world point.
            joint.autoConfigureConnectedAnchor = false;
            joint.connectedBody = other.rigidbody;
            joint.anchor = cachedTransform.InverseTransformPoint(jointTransform.position);
            joint.connectedAnchor = other.cachedTransform.InverseTransformPoint(jointTransform.position);
            // a multi-part's own joints keep a joint's frame (x along the axis, as their sensors read it); build joints face along their axis
            joint.axis = cachedTransform.InverseTransformDirection(inJoint is MultiPartJointBase ? jointTransform.right : jointTransform.forward);
            // The secondary axis comes from the joint transform's up in both cases; only the
            // primary axis depends on the joint's kind.
            joint.secondaryAxis = cachedTransform.InverseTransformDirection(jointTransform.up);
            joint.enableCollision = false;

            JointPreset preset = inJoint.preset;
            // A preset replaces the type defaults completely, including enableCollision, which the
            // preset sets again.
            if (preset != null)
                ApplyPreset(joint, preset);
            else
                ConfigureForType(joint, inJoint.jointType);

            inJoint.liveJoint = joint;
            // Collisions between the joined parts are switched off through the build joint; OnFree
            // switches them back on.
            inJoint.SetIgnoreCollisions(true);
            m_CreatedJoints.Add(joint);

            if (inJoint.jointType == JointType.Motor)
            {
                Part partA = inJoint.GetPartA(true);
                // The motor side is part A if A's controllable is a MotorBase, otherwise part B,
                // and the rod is the other part. If neither side holds a motor, motor is null and
                // no drive is configured.
                Part motorPart = (partA && partA.controllable is MotorBase) ? partA : partB;
                Part rodPart = ReferenceEquals(motorPart, partA) ? partB : partA;
                MotorBase motor = motorPart ? motorPart.controllable as MotorBase : null;
                if (motor != null && rodPart && rodPart.roBit)
                    motor.ConfigureJoint(joint, motorPart.cachedTransform, rodPart.cachedTransform, rodPart.roBit.rigidbody);
            }
        }

        /// <summary>
        /// Restores the mass this body had when it was made.
        /// </summary>
        public void ResetMass()
        {
            Rigidbody rb = rigidbody;
            rb.mass = m_Mass;
            rb.centerOfMass = m_CenterOfMass;
            rb.inertiaTensor = m_InertiaTensor;
            rb.inertiaTensorRotation = m_InertiaTensorRotation;
        }

        /// <summary>
        /// Puts the colliders of its parts on the given layer (2, Ignore Raycast, hides the body from raycasts).
        /// </summary>
        public void SetColliderLayer(int inLayer)
        {
            for (int i = 0; i < m_Parts.Count; ++i)
            {
                Part part = m_Parts[i];
                if (!part)
                    continue;
                Collider[] colliders = part.colliders;
                for (int c = 0; c < colliders.Length; ++c)
                {
                    if (colliders[c])
                        colliders[c].gameObject.layer = inLayer;
                }
            }
        }

        /// <summary>
        /// All six axes start locked, then at most one is opened: Wheel and Motor spin freely about
        /// x, Slider moves freely along x, and Hatch turns about x between -90 and 90 degrees. Any
        /// other type stays fully locked, so it behaves like a fixed joint.
        /// </summary>
        static private void ConfigureForType(ConfigurableJoint inJoint, JointType inType)
        {
            inJoint.xMotion = ConfigurableJointMotion.Locked;
            inJoint.yMotion = ConfigurableJointMotion.Locked;
            inJoint.zMotion = ConfigurableJointMotion.Locked;
            inJoint.angularXMotion = ConfigurableJointMotion.Locked;
            inJoint.angularYMotion = ConfigurableJointMotion.Locked;
            inJoint.angularZMotion = ConfigurableJointMotion.Locked;

            switch (inType)
            {
                case JointType.Wheel:
                case JointType.Motor:
                    inJoint.angularXMotion = ConfigurableJointMotion.Free;
                    break;

                case JointType.Slider:
                    inJoint.xMotion = ConfigurableJointMotion.Free;
                    break;

                case JointType.Hatch:
                    inJoint.angularXMotion = ConfigurableJointMotion.Limited;
                    inJoint.lowAngularXLimit = new SoftJointLimit() { limit = -90f };
                    inJoint.highAngularXLimit = new SoftJointLimit() { limit = 90f };
                    break;
            }
        }

        /// <summary>
        /// Copies every motion, limit, drive, projection and collision setting from the preset,
        /// leaving none of the joint's own values in place.
        /// </summary>
        static private void ApplyPreset(ConfigurableJoint inJoint, JointPreset inPreset)
        {
            inJoint.xMotion = inPreset.xMotion;
            inJoint.yMotion = inPreset.yMotion;
            inJoint.zMotion = inPreset.zMotion;
            inJoint.angularXMotion = inPreset.angularXMotion;
            inJoint.angularYMotion = inPreset.angularYMotion;
            inJoint.angularZMotion = inPreset.angularZMotion;
            inJoint.linearLimitSpring = inPreset.linearLimitSpring;
            inJoint.linearLimit = inPreset.linearLimit;
            inJoint.angularXLimitSpring = inPreset.angularXLimitSpring;
            inJoint.lowAngularXLimit = inPreset.lowAngularXLimit;
            inJoint.highAngularXLimit = inPreset.highAngularXLimit;
            inJoint.angularYZLimitSpring = inPreset.angularYZLimitSpring;
            inJoint.angularYLimit = inPreset.angularYLimit;
            inJoint.angularZLimit = inPreset.angularZLimit;
            inJoint.targetPosition = inPreset.targetPosition;
            inJoint.targetVelocity = inPreset.targetVelocity;
            inJoint.xDrive = inPreset.xDrive;
            inJoint.yDrive = inPreset.yDrive;
            inJoint.zDrive = inPreset.zDrive;
            inJoint.targetRotation = inPreset.targetRotation;
            inJoint.targetAngularVelocity = inPreset.targetAngularVelocity;
            inJoint.rotationDriveMode = inPreset.rotationDriveMode;
            inJoint.angularXDrive = inPreset.angularXDrive;
            inJoint.angularYZDrive = inPreset.angularYZDrive;
            inJoint.slerpDrive = inPreset.slerpDrive;
            inJoint.swapBodies = inPreset.swapBodies;
            inJoint.enableCollision = inPreset.enableCollisions;
            inJoint.projectionMode = inPreset.projectionMode;
            inJoint.projectionDistance = inPreset.projectionDistance;
            inJoint.projectionAngle = inPreset.projectionAngle;
        }

        #region IPooledObject<RoBit>

        /// <summary>
        /// A newly pooled object floats and counts as recycled until Init runs.
        /// </summary>
        void IPooledObject<RoBit>.OnConstruct(IPool<RoBit> inPool)
        {
            isRecycled = true;
            throwable.isFloating = true;
        }

        void IPooledObject<RoBit>.OnDestruct()
        {
        }

        /// <summary>
        /// Only activates the object; it stays floating until Init makes it dynamic.
        /// </summary>
        void IPooledObject<RoBit>.OnAlloc()
        {
            isRecycled = false;
            gameObject.SetActive(true);
        }

        void IPooledObject<RoBit>.OnFree()
        {
            // The rigidbody is removed from the set first, so IsRobitRigidbody already answers
            // false during the teardown below.
            Rigidbody rb = rigidbody;
            if (!ReferenceEquals(rb, null))
                s_RoBitBodies.Remove(rb);

            for (int i = 0; i < m_Joints.Count; ++i)
            {
                IBuildJoint joint = m_Joints[i];
                // Only live joints that this body created are released, and collisions are
                // re-enabled before each link is cleared. Build joints whose two parts share this
                // body never received a live joint and are skipped.
                if (!ReferenceEquals(joint.liveJoint, null) && m_CreatedJoints.Contains(joint.liveJoint))
                {
                    joint.SetIgnoreCollisions(false);
                    joint.ClearLiveJoint();
                }
            }

            for (int i = 0; i < m_CreatedJoints.Count; ++i)
            {
                // Each created joint is destroyed if it still exists, and the list is emptied
                // either way.
                if (m_CreatedJoints[i])
                    Destroy(m_CreatedJoints[i]);
            }
            m_CreatedJoints.Clear();

            for (int i = 0; i < m_Parts.Count; ++i)
            {
                // The link is cleared only if it still points here, so a part that another body
                // has already taken keeps its new owner.
                if (m_Parts[i] && ReferenceEquals(m_Parts[i].roBit, this))
                    m_Parts[i].roBit = null;
            }

            m_Parts.Clear();
            m_Joints.Clear();
            // Reset so that the next Init adds densities to an empty mass.
            massProperties.Clear(false);
            colliderCount = 0;
            robot = null;
            isRecycled = true;
            // Returns the object to the same floating state that OnConstruct gives it.
            throwable.isFloating = true;
        }

        #endregion // IPooledObject<RoBit>
    }
}
