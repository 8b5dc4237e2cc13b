/*
 * Defines an editor-created asset that holds a full set of ConfigurableJoint settings (anchors,
 * motions, limits, springs, drives and projection) plus a localized title. It also defines
 * serializable mirrors of Unity's joint structs. Each mirror converts implicitly to and from its
 * Unity counterpart, so a preset field can be assigned straight to a joint property and a joint's
 * values can be captured back. Each conversion copies only the fields that the mirror declares.
 */
using System;
using I2.Loc;
using UnityEngine;

namespace Lorbetor {
    /// <summary>
    /// One asset per joint setup; the fields are read by whatever applies the preset to a joint.
    /// </summary>
    [CreateAssetMenu(menuName = "Lorbetor/Joint Preset", fileName = "JointPreset")]
    public class JointPreset : ScriptableObject {
        [Header("Anchors")]
        [Tooltip("Anchor is in joint space")]
        public Vector3 anchorA = Vector3.zero;
        [Tooltip("Anchor is in joint space")]
        public Vector3 anchorB = Vector3.zero;

        [Header("Motion")]
        public ConfigurableJointMotion xMotion = ConfigurableJointMotion.Locked;
        public ConfigurableJointMotion yMotion = ConfigurableJointMotion.Locked;
        public ConfigurableJointMotion zMotion = ConfigurableJointMotion.Locked;
        public ConfigurableJointMotion angularXMotion = ConfigurableJointMotion.Locked;
        public ConfigurableJointMotion angularYMotion = ConfigurableJointMotion.Locked;
        public ConfigurableJointMotion angularZMotion = ConfigurableJointMotion.Locked;

        /// <summary>
        /// These mirror structs start zeroed unless they are set in the inspector.
        /// </summary>
        [Header("Linear Spring and Limit")]
        public SerializedSoftJointLimitSpring linearLimitSpring;
        public SerializedSoftJointLimit linearLimit;

        [Header("Angular Springs and Limits")]
        public SerializedSoftJointLimitSpring angularXLimitSpring;
        public SerializedSoftJointLimit lowAngularXLimit;
        public SerializedSoftJointLimit highAngularXLimit;
        public SerializedSoftJointLimitSpring angularYZLimitSpring;
        public SerializedSoftJointLimit angularYLimit;
        public SerializedSoftJointLimit angularZLimit;

        /// <summary>
        /// Targets act only through the x, y and z drives that follow.
        /// </summary>
        [Header("Linear Drive")]
        public Vector3 targetPosition;
        public Vector3 targetVelocity;
        public SerializedJointDrive xDrive;
        public SerializedJointDrive yDrive;
        public SerializedJointDrive zDrive;

        /// <summary>
        /// targetRotation defaults to identity, so an enabled angular drive holds the joint's
        /// starting orientation.
        /// </summary>
        [Header("Angular Drive")]
        public Quaternion targetRotation = Quaternion.identity;
        public Vector3 targetAngularVelocity = Vector3.zero;
        public RotationDriveMode rotationDriveMode;
        public SerializedJointDrive angularXDrive;
        public SerializedJointDrive angularYZDrive;
        public SerializedJointDrive slerpDrive;

        [Header("Options")]
        public bool swapBodies;
        public bool enableCollisions;
        public JointProjectionMode projectionMode;
        /// <summary>
        /// Used only when projectionMode turns projection on.
        /// </summary>
        public float projectionDistance = 0.1f;
        public float projectionAngle = 180f;

        /// <summary>
        /// title returns the localized text through LocalizedString's implicit conversion to
        /// string.
        /// </summary>
        [SerializeField]
        private LocalizedString m_LocTitle;

        public string title {
            get { return m_LocTitle; }
        }
    }

    /// <summary>
    /// Mirror of SoftJointLimitSpring; spring and damper round-trip unchanged in both directions.
    /// </summary>
    [Serializable]
    public struct SerializedSoftJointLimitSpring {
        public float spring;
        public float damper;

        static public implicit operator SoftJointLimitSpring(SerializedSoftJointLimitSpring inLimit) {
            return new SoftJointLimitSpring() {
                spring = inLimit.spring,
                damper = inLimit.damper
            };
        }

        static public implicit operator SerializedSoftJointLimitSpring(SoftJointLimitSpring inLimit) {
            return new SerializedSoftJointLimitSpring() {
                spring = inLimit.spring,
                damper = inLimit.damper
            };
        }
    }

    /// <summary>
    /// Mirror of SoftJointLimit; limit, bounciness and contact distance round-trip unchanged.
    /// </summary>
    [Serializable]
    public struct SerializedSoftJointLimit {
        public float limit;
        public float bounciness;
        public float contactDistance;

        static public implicit operator SoftJointLimit(SerializedSoftJointLimit inLimit) {
            return new SoftJointLimit() {
                limit = inLimit.limit,
                bounciness = inLimit.bounciness,
                contactDistance = inLimit.contactDistance
            };
        }

        static public implicit operator SerializedSoftJointLimit(SoftJointLimit inLimit) {
            return new SerializedSoftJointLimit() {
                limit = inLimit.limit,
                bounciness = inLimit.bounciness,
                contactDistance = inLimit.contactDistance
            };
        }
    }

    /// <summary>
    /// Mirror of JointDrive carrying spring, damper and maximum force. A drive left at its zero
    /// defaults converts to a maximum force of 0, which lets the drive exert no force.
    /// </summary>
    [Serializable]
    public struct SerializedJointDrive {
        public float positionSpring;
        public float positionDamper;
        public float maximumForce;

        static public implicit operator JointDrive(SerializedJointDrive inLimit) {
            return new JointDrive() {
                positionSpring = inLimit.positionSpring,
                positionDamper = inLimit.positionDamper,
                maximumForce = inLimit.maximumForce
            };
        }

        static public implicit operator SerializedJointDrive(JointDrive inLimit) {
            return new SerializedJointDrive() {
                positionSpring = inLimit.positionSpring,
                positionDamper = inLimit.positionDamper,
                maximumForce = inLimit.maximumForce
            };
        }
    }

    /// <summary>
    /// Mirror of JointMotor with target velocity, force and free-spin, converted implicitly both
    /// ways.
    /// </summary>
    [Serializable]
    public struct SerializedJointMotor {
        public float targetVelocity;
        public float force;
        public bool freeSpin;

        static public implicit operator JointMotor(SerializedJointMotor inLimit) {
            return new JointMotor() {
                targetVelocity = inLimit.targetVelocity,
                force = inLimit.force,
                freeSpin = inLimit.freeSpin
            };
        }

        static public implicit operator SerializedJointMotor(JointMotor inLimit) {
            return new SerializedJointMotor() {
                targetVelocity = inLimit.targetVelocity,
                force = inLimit.force,
                freeSpin = inLimit.freeSpin
            };
        }
    }

    /// <summary>
    /// Mirror of JointLimits; all five fields, including bounce minimum velocity, round-trip
    /// unchanged.
    /// </summary>
    [Serializable]
    public struct SerializedJointLimits {
        public float min;
        public float max;
        public float bounciness;
        public float bounceMinVelocity;
        public float contactDistance;

        static public implicit operator JointLimits(SerializedJointLimits inLimit) {
            return new JointLimits() {
                min = inLimit.min,
                max = inLimit.max,
                bounciness = inLimit.bounciness,
                bounceMinVelocity = inLimit.bounceMinVelocity,
                contactDistance = inLimit.contactDistance
            };
        }

        static public implicit operator SerializedJointLimits(JointLimits inLimit) {
            return new SerializedJointLimits() {
                min = inLimit.min,
                max = inLimit.max,
                bounciness = inLimit.bounciness,
                bounceMinVelocity = inLimit.bounceMinVelocity,
                contactDistance = inLimit.contactDistance
            };
        }
    }

    /// <summary>
    /// Mirror of JointSpring with spring, damper and target position, converted implicitly both
    /// ways.
    /// </summary>
    [Serializable]
    public struct SerializedJointSpring {
        public float spring;
        public float damper;
        public float targetPosition;

        static public implicit operator JointSpring(SerializedJointSpring inLimit) {
            return new JointSpring() {
                spring = inLimit.spring,
                damper = inLimit.damper,
                targetPosition = inLimit.targetPosition
            };
        }

        static public implicit operator SerializedJointSpring(JointSpring inLimit) {
            return new SerializedJointSpring() {
                spring = inLimit.spring,
                damper = inLimit.damper,
                targetPosition = inLimit.targetPosition
            };
        }
    }
}
