/*
 * Converts rotations and point-and-rotation pairs between a transform's local space and world
 * space. Point conversions use the transform's full position, rotation and scale, while rotation
 * conversions use only its world rotation.
 */
using UnityEngine;

namespace Lorbetor
{
    public static class TransformRelativeExt
    {
        /// <summary>
        /// Converts a world rotation to a local rotation relative to the given transform.
        /// </summary>
        public static Quaternion InverseTransformRotation(this Transform inTransform, Quaternion inRotation) {
            // Multiplying by the inverse on the left removes this transform's rotation; a world
            // rotation equal to the transform's own gives identity.
            return Quaternion.Inverse(inTransform.rotation) * inRotation;
        }
        
        /// <summary>
        /// Converts a local rotation to a world rotation relative to the given transform.
        /// </summary>
        public static Quaternion TransformRotation(this Transform inTransform, Quaternion inRotation)
        {
            // The transform's rotation goes on the left so the local rotation is applied inside
            // the transform's frame.
            return inTransform.rotation * inRotation;
        }
        
        /// <summary>
        /// Converts a local point/rotation to a world point/rotation relative to the given transform.
        /// </summary>
        public static void TransformPointAndRotation(this Transform inTransform, ref Vector3 ioPoint, ref Quaternion ioRotation)
        {
            ioPoint = inTransform.TransformPoint(ioPoint);
            ioRotation = inTransform.TransformRotation(ioRotation);
        }
        
        /// <summary>
        /// Converts a world point/rotation to a local point/rotation relative to the given transform.
        /// </summary>
        public static void InverseTransformPointAndRotation(this Transform inTransform, ref Vector3 ioPoint, ref Quaternion ioRotation)
        {
            ioPoint = inTransform.InverseTransformPoint(ioPoint);
            ioRotation = inTransform.InverseTransformRotation(ioRotation);
        }
    }
}
