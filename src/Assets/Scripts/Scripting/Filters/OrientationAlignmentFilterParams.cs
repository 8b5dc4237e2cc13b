/*
 * Passes when a direction taken from the given transform, chosen by Source, lies within an
 * alignment range of Target. Target is in world space, or in TargetSpace's rotated frame when that
 * is set.
 */
using System;
using UnityEngine;

namespace Lorbetor.Scripting.Filters
{
    [Serializable]
    public class OrientationAlignmentFilterParams : FilterParams<Transform>
    {
        [Header("Vectors")]
        public TransformVector Source;
        public Vector3 Target;
        public Transform TargetSpace;

        [Header("Alignment Range")]
        [Range(0, 1)] public float AlignmentMin;
        [Range(0, 1)] public float AlignmentMax;

        protected override bool EvaluateInternal(Transform inParameter)
        {
            Vector3 vecSource = inParameter.GetVector(Source);
            Vector3 vecTarget = Target;
            if (TargetSpace != null)
            {
                vecTarget = TargetSpace.rotation * vecTarget;
            }

            vecTarget.Normalize();
            // Maps the dot product from -1..1 onto 0..1: 1 is the same direction, 0.5
            // perpendicular and 0 opposite. So AlignmentMin 0.75 accepts angles up to 60 degrees.
            // The mapping holds for a unit-length source, which is not normalized here.
            float fDot = (Vector3.Dot(vecSource, vecTarget) + 1f) * 0.5f;
            return fDot >= AlignmentMin && fDot <= AlignmentMax;
        }
        
        public override void ValidateParams()
        {
            AlignmentMin = Mathf.Clamp01(AlignmentMin);
            AlignmentMax = Mathf.Clamp01(AlignmentMax);
        }
    }
}
