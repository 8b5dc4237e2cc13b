/*
 * A part made of subparts joined by its own joints. Init, collision freezing, Restore and the
 * robot assignment run on the part itself and then go to every subpart. Mass is only handed down.
 * Subparts are set up with the parent's runtime id and metadata and marked as subparts.
 */
using System;
using UnityEngine;

namespace Lorbetor {
    /// <summary>
    /// A part made of subparts held together by its own internal joints (a claw, a piston).
    /// </summary>
    public class MultiPart : Part {
        [SerializeField] private Part[] m_Subparts = Array.Empty<Part>();
        [SerializeField] private MultiPartJointBase[] m_Joints = Array.Empty<MultiPartJointBase>();

        /// <summary>
        /// Subparts of this part.
        /// </summary>
        public Part[] subparts {
            get { return m_Subparts; }
        }

        /// <summary>
        /// Joints between the subparts.
        /// </summary>
        public MultiPartJointBase[] joints {
            get { return m_Joints; }
        }

        /// <summary>
        /// Each subpart gets the parent's runtime id and asSubPart true, so the whole group shares
        /// one id.
        /// </summary>
        public override void Init(uint inRuntimeId, PartMetadata inMetadata, bool asSubPart = false) {
            base.Init(inRuntimeId, inMetadata, asSubPart);
            for (int i = 0; i < m_Subparts.Length; ++i) {
                m_Subparts[i].Init(inRuntimeId, inMetadata, true);
            }
        }

        /// <summary>
        /// Mass goes only to the subparts; base.DistributeMass is not called here.
        /// </summary>
        public override void DistributeMass(float inDensityScale) {
            for (int i = 0; i < m_Subparts.Length; ++i) {
                m_Subparts[i].DistributeMass(inDensityScale);
            }
        }

        public override void SetFrozenCollisions(bool inFrozen) {
            base.SetFrozenCollisions(inFrozen);
            for (int i = 0; i < m_Subparts.Length; ++i) {
                m_Subparts[i].SetFrozenCollisions(inFrozen);
            }
        }

        public override void Restore(IPartData inData) {
            base.Restore(inData);
            for (int i = 0; i < m_Subparts.Length; ++i) {
                m_Subparts[i].Restore(inData);
            }
        }

        public override Robot robot {
            get { return base.robot; }
            // The internal setter keeps every subpart's robot the same as the parent's.
            internal set {
                base.robot = value;
                for (int i = 0; i < m_Subparts.Length; ++i) {
                    m_Subparts[i].robot = value;
                }
            }
        }
    }
}
