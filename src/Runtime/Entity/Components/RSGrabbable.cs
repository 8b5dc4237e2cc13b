/*
 * Tracks how many claw grabs currently hold this entity and turns changes in that count into
 * RuleScript triggers. Grabs and releases arrive through IClawGrabbable and are counted only while
 * executing. AdjustGrabCount fires a trigger only when the count crosses from zero to positive or
 * back. StopExecuting drains the count so a held entity reports a release before it stops.
 */
using System;
using BeauRoutine;
using BeauUtil;
using RuleScript;
using RuleScript.Data;
using RuleScript.Runtime;
using UnityEngine;

namespace Lorbetor.Scripting
{
    [RSComponent("grabbable")]
    [DisallowMultipleComponent, AddComponentMenu("Scripting/Environment/RS Grabbable")]
    public sealed class RSGrabbable : RSComponent, IClawGrabbable
    {
        static public class Triggers
        {
            /// <summary>
            /// Triggers when this entity is grabbed by the claw
            /// </summary>
            [RSTrigger("grabbable:on-grab", Name = "Lorbetor/Grabbable/On Grab", Description = "Triggers when this entity is grabbed")]
            public static readonly RSTriggerId OnGrab = default;

            /// <summary>
            /// Triggers when this entity is released by the claw
            /// </summary>
            [RSTrigger("grabbable:on-release", Name = "Lorbetor/Grabbable/On Release", Description = "Triggers when this entity is released")]
            public static readonly RSTriggerId OnRelease = default;
        }

        /// <summary>
        /// A count rather than a flag, so several claws can hold the entity at once.
        /// </summary>
        [NonSerialized]
        private int m_GrabCount;

        public override void StartExecuting()
        {
            base.StartExecuting();
        }

        public override void StopExecuting()
        {
            // Subtracting the whole count zeroes it. A count of 2 goes to 0 and fires OnRelease
            // once; a count of 0 does nothing.
            AdjustGrabCount(-m_GrabCount);
            base.StopExecuting();
        }

        private void AdjustGrabCount(int inCount)
        {
            if (inCount != 0)
            {
                int lastGrabCount = m_GrabCount;
                m_GrabCount += inCount;

                // Fires only on crossings. For example, two claws grab: 0→1 fires OnGrab and 1→2
                // fires nothing. They release: 2→1 fires nothing and 1→0 fires OnRelease.
                if (m_GrabCount <= 0 && lastGrabCount > 0)
                {
                    Entity.Trigger(Triggers.OnRelease);
                }
                else if (m_GrabCount > 0 && lastGrabCount <= 0)
                {
                    Entity.Trigger(Triggers.OnGrab);
                }
            }
        }

        #region Queries and Actions

        [RSQuery("grabbable:is-grabbed", Name = "Lorbetor/Grabbable/Is Grabbed", Description = "Returns if the breakable entity is grabbed")]
        public bool IsGrabbed()
        {
            // True for any positive count, whatever the number of claws.
            return m_GrabCount > 0;
        }

        #endregion // Queries and Actions

        #region IClawGrabbable

        void IClawGrabbable.OnGrab(Claw inGrabber)
        {
            // Grabs outside execution are not counted, so they never raise triggers.
            if (!m_IsExecuting)
                return;

            AdjustGrabCount(1);
        }

        void IClawGrabbable.OnRelease(Claw inGrabber)
        {
            if (!m_IsExecuting)
                return;

            AdjustGrabCount(-1);
        }

        #endregion // IClawGrabbable
    }
}
