/*
 * Records one joint between two parts: its placement, joint type and relationship, and for each
 * side the part id, runtime id, snap index and bounds. Serialize stores the persistent fields, and
 * IsFunctionallyEquivalent decides whether two joints match in placement and connection.
 */
using System;
using UnityEngine;
using BeauData;

namespace Lorbetor {
    /// <summary>
    /// Joint data.
    /// </summary>
    public struct JointData : IRuntimeData, ISerializedObject, ISerializedVersion {
        /// <summary>
        /// Not written by Serialize, so it only holds a value assigned at runtime.
        /// </summary>
        public uint runtimeId { get; set; }

        public Vector3 position;
        public Quaternion rotation;

        public JointType jointType;
        public JointRelationship relationship;

        public int partA;
        /// <summary>
        /// Like runtimeId, the per-side runtime ids are not serialized.
        /// </summary>
        public uint partARuntime;
        public int snapA;
        public Bounds boundsA;

        public int partB;
        public uint partBRuntime;
        public int snapB;
        public Bounds boundsB;

        public bool isAutoConfigured;

        #region ISerializedObject

        public ushort Version { get { return 3; } }

        /// <summary>
        /// Position and rotation must match within 0.01 through RobotUtil; type, relationship,
        /// parts, snaps and bounds must match under their == operators. Runtime ids and
        /// isAutoConfigured are not compared, so a joint can match one that differs only in those
        /// fields.
        /// </summary>
        public bool IsFunctionallyEquivalent(JointData other) {
            if (!RobotUtil.CheckPositions(position, other.position, 0.01f)) {
                return false;
            }

            if (!RobotUtil.CheckRotations(rotation, other.rotation, 0.01f)) {
                return false;
            }

            if (jointType != other.jointType) {
                return false;
            }

            if (relationship != other.relationship) {
                return false;
            }

            if (snapA != other.snapA) {
                return false;
            }
            if (partA != other.partA) {
                return false;
            }
            if (boundsA != other.boundsA) {
                return false;
            }
            if (snapB != other.snapB) {
                return false;
            }
            if (partB != other.partB) {
                return false;
            }
            if (boundsB != other.boundsB) {
                return false;
            }

            return true;
        }

        public void Serialize(Serializer ioSerializer) {
            ioSerializer.Enum("type", ref jointType);
            ioSerializer.Enum("rel", ref relationship);
            ioSerializer.Serialize("a", ref partA);
            ioSerializer.Serialize("snapA", ref snapA);
            // The bounds, position and rotation upgrade helpers all take 2 as their format
            // threshold.
            SerializedBounds.Upgrade(ioSerializer, 2, "boundsA", ref boundsA);
            ioSerializer.Serialize("b", ref partB);
            ioSerializer.Serialize("snapB", ref snapB);
            SerializedBounds.Upgrade(ioSerializer, 2, "boundsB", ref boundsB);
            SerializedVector3.Upgrade(ioSerializer, 2, "pos", ref position);
            SerializedQuaternion.Upgrade(ioSerializer, 2, "rot", ref rotation);
            // Records older than version 3 lack this key, so isAutoConfigured is left as it was.
            if (ioSerializer.ObjectVersion >= 3) {
                ioSerializer.Serialize("isAutoConfigured", ref isAutoConfigured);
            }
        }

        #endregion // ISerializedObject
    }
}
