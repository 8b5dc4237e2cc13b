/*
 * Defines gear shapes that mesh through GearArbiter: a round Gear and a linear RackGear that share
 * tooth constants and snapping math. The arbiter takes a reference vector from GetNormal and
 * GetThreshold, and asks CheckThreshold whether the gear has moved far enough. It then snaps a new
 * contact point with GetAnchorFromThresholdVector, counts the steps with GetToothDelta, and moves
 * the partner's contact by that many steps with GetAdjustedClosestAnchor. Each gear's trigger
 * stays off until the robot is unfrozen, and freezing or destroying a gear drops its pairs.
 */
using UnityEngine;
using BeauUtil;

namespace Lorbetor
{
    #region Gear Base

    public abstract class GearBase : Part
    {
        public const int BaseToothCount = 32;
        public const int SubToothFactor = 8;
        public const int ThresholdFactor = 2;

        public GameObject trigger = null;     // Trigger object.

        public float radius = 1f;     // Radius of gear.

        public abstract bool isLinear { get; }

        public abstract void GetNormal(GearBase inOther, out Vector3 outNormal, out Vector3 outTangent);

        public abstract int GetToothDelta(Vector3 inOldAnchor, Vector3 inNewAnchor);

        public abstract Vector3 GetThreshold(GearBase inOther, Vector3 inNormal);

        public abstract bool CheckThreshold(Vector3 inVector, Vector3 inThresholdVector);

        public abstract Vector3 GetAnchorFromThresholdVector(Vector3 inThresholdVector);

        public abstract Vector3 GetClosestAnchor(Vector3 inPoint);

        public abstract Vector3 GetAdjustedClosestAnchor(Vector3 inPoint, Vector3 inOldAnchor, int deltaTeeth);

        /// <summary>
        /// The trigger starts disabled and only the unfrozen event turns it on, so gears mesh only
        /// while the robot is not frozen.
        /// </summary>
        protected virtual void Awake() {
            trigger.SetActive(false);
            onRobotFrozenChanged += OnRobotFrozenChanged;
        }

        private void OnDestroy()
        {
            // Checks Exists first so a gear destroyed after the arbiter is gone does not reach for
            // it.
            if (Singleton<GearArbiter>.Exists)
                Singleton<GearArbiter>.I.RemoveGear(this);
        }

        private void OnRobotFrozenChanged(bool inFrozen)
        {
            if (inFrozen)
            {
                // Removes every pair holding this gear, destroying their joints, before the
                // trigger is switched off.
                Singleton<GearArbiter>.I.RemoveGear(this);
                trigger.SetActive(false);
            }
            else
            {
                trigger.SetActive(true);
            }
        }
    }

    #endregion // Gear Base

    #region Gear

    public class Gear : GearBase
    {
        private float m_ToothAngle = 0;     // Tooth angle.
        private float m_DotThreshold = 0;     // Dot product check threshold.

        public override bool isLinear { get { return false; } }

        protected override void Awake()
        {
            base.Awake();

            // One sub-tooth spans PI/(radius*256) radians, so its arc length on the rim is always
            // PI/256, the same as the rack's m_ToothDistance. For example, radius 1 gives about
            // 0.0123 rad and radius 2 gives half that.
            m_ToothAngle = Mathf.PI / (radius * BaseToothCount * SubToothFactor);
            // CheckThreshold fires once the turn exceeds two sub-teeth; for radius 1 the threshold
            // is cos(0.0245), about 0.9997.
            m_DotThreshold = Mathf.Cos(m_ToothAngle * ThresholdFactor);
        }

        private Vector3 SnapToToothAngle(Vector3 inOutward)
        {
            Vector3 vectorToThreshold = inOutward;
            // Only x and y are read, so the vector is taken in the gear's local rotation plane and
            // any z is dropped; the angle is then rounded to a whole number of sub-teeth.
            float angle = Mathf.Atan2(vectorToThreshold.y, vectorToThreshold.x);
            angle = MathUtil.RoundToNearest(angle, m_ToothAngle);
            return MathUtil.RadianToVector3(angle);
        }

        public override void GetNormal(GearBase inOther, out Vector3 outNormal, out Vector3 outTangent)
        {
            Vector3 thresholdVector = (inOther.cachedTransform.position - cachedTransform.position);
            Vector3 axis = cachedTransform.forward;

            // Removing the component along the gear's axis gives a unit normal in the rotation
            // plane that points at the other gear. The tangent is perpendicular to it in that
            // plane, which is the direction rim points move at the contact.
            Vector3 normal = Vector3.ProjectOnPlane(thresholdVector, axis).normalized;

            outNormal = normal;
            outTangent = Vector3.Cross(normal, axis);
        }

        public override int GetToothDelta(Vector3 inOldAnchor, Vector3 inNewAnchor)
        {
            // Gives the angle between the two anchors as seen from the centre, in sub-teeth,
            // rounded and unsigned; for example, anchors three tooth angles apart give 3. The dot
            // is clamped so rounding past ±1 cannot make Acos return NaN.
            return Mathf.RoundToInt(Mathf.Acos(Mathf.Clamp(Vector3.Dot(cachedTransform.InverseTransformPoint(inOldAnchor).normalized, cachedTransform.InverseTransformPoint(inNewAnchor).normalized), -1f, 1f)) / m_ToothAngle);
        }

        public override Vector3 GetThreshold(GearBase inOther, Vector3 inNormal)
        {
            // The normal is stored in local space, so as the gear turns the same world normal maps
            // to a different local vector; that change is what CheckThreshold measures.
            return cachedTransform.InverseTransformDirection(inNormal);
        }

        public override bool CheckThreshold(Vector3 inVector, Vector3 inThresholdVector)
        {
            // The dot of the two unit vectors falls below the threshold once they are more than
            // two sub-teeth apart.
            return Vector3.Dot(inVector, inThresholdVector) < m_DotThreshold;
        }

        public override Vector3 GetAnchorFromThresholdVector(Vector3 inLocalNormal)
        {
            Vector3 outward = SnapToToothAngle(inLocalNormal);
            // The snapped direction scaled by the radius gives a rim point in world space.
            return cachedTransform.TransformPoint(outward * radius);
        }

        public override Vector3 GetClosestAnchor(Vector3 inPoint)
        {
            Vector3 localPoint = cachedTransform.InverseTransformPoint(inPoint);
            // Only the direction of the point matters; the snap discards its distance from the
            // centre.
            return GetAnchorFromThresholdVector(localPoint);
        }

        public override Vector3 GetAdjustedClosestAnchor(Vector3 inPoint, Vector3 inOldAnchor, int deltaTeeth)
        {
            Vector3 localPoint = cachedTransform.InverseTransformPoint(inPoint);
            Vector3 oldLocalAnchor = cachedTransform.InverseTransformPoint(inOldAnchor);

            // The signed angle about local z is reduced to -1, 0 or 1, keeping only which side of
            // the old anchor the point lies on.
            float angle = Vector3.SignedAngle(oldLocalAnchor, localPoint, Vector3.forward);
            if (angle != 0)
                angle /= Mathf.Abs(angle);

            // Rotates the old anchor by deltaTeeth sub-teeth in that direction, so the partner's
            // contact moves the same tooth count as gear a's. For example, deltaTeeth 2 at radius
            // 1 turns about 1.4 degrees, and a zero direction leaves the anchor in place.
            localPoint = Quaternion.AngleAxis(deltaTeeth * m_ToothAngle * Mathf.Rad2Deg * angle, Vector3.forward) * oldLocalAnchor;

            return GetAnchorFromThresholdVector(localPoint);
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.white;

            const float LineLength = 0.25f;
            // Each drawn tooth spans SubToothFactor sub-teeth, or PI/(radius*32) radians, so
            // radius*64 marks close the circle; radius 1 draws 64 marks.
            int teeth = Mathf.RoundToInt(this.radius * BaseToothCount * 2);
            float angle = 0;
            for(int i = 0; i < teeth; i++) {
                Vector3 vector = MathUtil.RadianToVector3(angle);
                Gizmos.DrawLine(cachedTransform.TransformPoint(vector * (radius - LineLength * 0.5f)), cachedTransform.TransformPoint(vector * (radius + LineLength * 0.5f)));
                angle += m_ToothAngle * SubToothFactor;
            }
        }
    }

    #endregion // Gear

    #region Rack

    public class RackGear : GearBase
    {
        private float m_ToothDistance = 0;
        private float m_ToothThreshold = 0;

        public override bool isLinear { get { return true; } }

        protected override void Awake()
        {
            base.Awake();

            // The rack's step does not depend on radius and equals a gear's rim step, about 0.0123
            // units; the threshold is two steps.
            m_ToothDistance = Mathf.PI / (BaseToothCount * SubToothFactor);
            m_ToothThreshold = m_ToothDistance * 2;
        }

        public override void GetNormal(GearBase inOther, out Vector3 outNormal, out Vector3 outTangent)
        {
            // These are fixed to the rack's own axes whatever the partner is: the normal is local
            // forward and motion runs along local right.
            outNormal = cachedTransform.forward;
            outTangent = cachedTransform.right;
        }

        public override int GetToothDelta(Vector3 inOldAnchor, Vector3 inNewAnchor)
        {
            // Only local x counts, unsigned and in whole steps; for example, a shift of 0.037
            // units rounds to 3.
            float displacement = Mathf.Abs(cachedTransform.InverseTransformPoint(inNewAnchor).x - cachedTransform.InverseTransformPoint(inOldAnchor).x);
            return Mathf.RoundToInt(displacement / m_ToothDistance);
        }

        public override Vector3 GetThreshold(GearBase inOther, Vector3 inNormal)
        {
            // Unlike Gear, the reference here is the partner's centre in rack space, so the
            // threshold tracks the partner sliding along the rack.
            return cachedTransform.InverseTransformPoint(inOther.cachedTransform.position);
        }

        public override bool CheckThreshold(Vector3 inVector, Vector3 inThresholdVector)
        {
            // Returns true once the partner has moved more than two steps along the rack since the
            // stored reference.
            return Mathf.Abs(inVector.x - inThresholdVector.x) > m_ToothThreshold;
        }

        public override Vector3 GetAnchorFromThresholdVector(Vector3 inThresholdVector)
        {
            // The anchor is snapped to a step on the local x axis, with y and z zeroed. Without a
            // resizer it is clamped to ±radius; otherwise it is clamped to the bounds widened by
            // 0.5 on each side.
            if (resizer == null)
                return cachedTransform.TransformPoint(new Vector3(Mathf.Clamp(MathUtil.RoundToNearest(inThresholdVector.x, m_ToothDistance), -this.radius, this.radius), 0, 0));

            return cachedTransform.TransformPoint(new Vector3(Mathf.Clamp(MathUtil.RoundToNearest(inThresholdVector.x, m_ToothDistance), bounds.min.x - 0.5f, bounds.max.x + 0.5f), 0, 0));
        }

        public override Vector3 GetClosestAnchor(Vector3 inPoint)
        {
            return GetAnchorFromThresholdVector(cachedTransform.InverseTransformPoint(inPoint));
        }

        public override Vector3 GetAdjustedClosestAnchor(Vector3 inPoint, Vector3 inOldAnchor, int deltaTeeth)
        {
            Vector3 localPoint = cachedTransform.InverseTransformPoint(inPoint);
            Vector3 oldLocalAnchor = cachedTransform.InverseTransformPoint(inOldAnchor);
            // Reduced to -1, 0 or 1 by dividing by its magnitude, giving the direction of the
            // point from the old anchor along x.
            float sign = localPoint.x - oldLocalAnchor.x;
            if (sign != 0)
                sign /= Mathf.Abs(sign);
                
            float adjust = deltaTeeth * m_ToothDistance * sign;
            // Moves the old anchor deltaTeeth steps that way; GetAnchorFromThresholdVector then
            // snaps and clamps it.
            localPoint.x = oldLocalAnchor.x + adjust;

            return GetAnchorFromThresholdVector(localPoint);
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.white;

            const float LineLength = 0.25f;

            // Marks are SubToothFactor steps apart, about 0.098 units, starting half a spacing in
            // from the widened left edge.
            float dist = m_ToothDistance * SubToothFactor;

            int teeth = Mathf.RoundToInt(bounds.size.x / dist);
            float X = bounds.min.x - 0.5f + dist * 0.5f;
            for(int i = 0; i < teeth; i++) {
                Gizmos.DrawLine(cachedTransform.TransformPoint(new Vector3(X, 0, 0)), cachedTransform.TransformPoint(new Vector3(X, 0, LineLength)));
                X += dist;
            }
        }
    }

    #endregion // Rack
}
