/*
 * Moves axis-aligned Bounds between coordinate spaces. Every overload builds a matrix from
 * transforms and passes it to the matrix version, which transforms the box's eight corners and
 * takes the per-axis minimum and maximum. The result is the axis-aligned box enclosing the
 * transformed box, which under rotation is usually larger than the original. Value overloads
 * return a changed copy, while ref overloads overwrite the caller's Bounds.
 */
using System;
using UnityEngine;

namespace Lorbetor
{
    public static class TransformBoundsExt
    {
        /// <summary>
        /// Transforms a Bounds object by a transform.
        /// </summary>
        public static Bounds TransformBounds(this Transform inTransform, Bounds inBounds)
        {
            // Bounds is a struct, so the parameter is a copy and the caller's bounds stay
            // unchanged.
            TransformBounds(inTransform.localToWorldMatrix, ref inBounds);
            return inBounds;
        }

        public static void TransformBounds(this Transform inTransform, ref Bounds inBounds)
        {
            TransformBounds(inTransform.localToWorldMatrix, ref inBounds);
        }

        /// <summary>
        /// worldToLocalMatrix takes world-space bounds into this transform's local space.
        /// </summary>
        public static Bounds InverseTransformBounds(this Transform inTransform, Bounds inBounds)
        {
            TransformBounds(inTransform.worldToLocalMatrix, ref inBounds);
            return inBounds;
        }

        public static void InverseTransformBounds(this Transform inTransform, ref Bounds inBounds)
        {
            TransformBounds(inTransform.worldToLocalMatrix, ref inBounds);
        }

        public static Bounds TransformBoundsFrom(this Transform inTransform, Bounds inBounds, Transform inFromTransform)
        {
            // Matrices apply right to left: points go from the source transform's local space to
            // world space, then into this transform's local space.
            var matrix = inTransform.worldToLocalMatrix * inFromTransform.localToWorldMatrix;
            TransformBounds(matrix, ref inBounds);
            return inBounds;
        }

        public static void TransformBoundsFrom(this Transform inTransform, ref Bounds inBounds, Transform inFromTransform)
        {
            var matrix = inTransform.worldToLocalMatrix * inFromTransform.localToWorldMatrix;
            TransformBounds(matrix, ref inBounds);
        }

        public static Bounds TransformBoundsFrom(in Matrix4x4 inSrcMatrix, Bounds inBounds, Transform inFromTransform)
        {
            // inSrcMatrix is applied last, after the source transform's local-to-world step.
            var matrix = inSrcMatrix * inFromTransform.localToWorldMatrix;
            TransformBounds(matrix, ref inBounds);
            return inBounds;
        }

        public static void TransformBoundsFrom(in Matrix4x4 inSrcMatrix, ref Bounds inBounds, Transform inFromTransform)
        {
            var matrix = inSrcMatrix * inFromTransform.localToWorldMatrix;
            TransformBounds(matrix, ref inBounds);
        }

        /// <summary>
        /// One eight-slot buffer per thread, created on that thread's first call, so Mathf.Min and
        /// Mathf.Max get an array without a new allocation each time.
        /// </summary>
        [ThreadStatic]
        private static float[] s_FloatCache = null;
        
        public static void TransformBounds(in Matrix4x4 inMatrix, ref Bounds ioBounds)
        {
            Vector3 center = ioBounds.center;
            Vector3 extents = ioBounds.extents;
            // ^ Cache

            Vector3 boundA = center - extents;
            Vector3 boundB = center + extents;
            // ^ Convert to mins and maxes

            Vector3 v1, v2, v3, v4, v5, v6, v7, v8;

            // MultiplyPoint3x4 treats the matrix as affine, so any projective part is ignored; the
            // eight points cover every min and max combination of the three axes.
            v1 = inMatrix.MultiplyPoint3x4(boundA);
            v2 = inMatrix.MultiplyPoint3x4(new Vector3(boundA.x, boundB.y, boundA.z));
            v3 = inMatrix.MultiplyPoint3x4(new Vector3(boundB.x, boundA.y, boundA.z));
            v4 = inMatrix.MultiplyPoint3x4(new Vector3(boundB.x, boundB.y, boundA.z));
            v5 = inMatrix.MultiplyPoint3x4(new Vector3(boundA.x, boundA.y, boundB.z));
            v6 = inMatrix.MultiplyPoint3x4(new Vector3(boundA.x, boundB.y, boundB.z));
            v7 = inMatrix.MultiplyPoint3x4(new Vector3(boundB.x, boundA.y, boundB.z));
            v8 = inMatrix.MultiplyPoint3x4(boundB);
            // ^ Transform all vertices

            Vector3 newA = new Vector3();
            Vector3 newB = new Vector3();
            // ^ Cache

            if (s_FloatCache == null)
                s_FloatCache = new float[8];

            var cache = s_FloatCache;

            cache[0] = v1.x;
            cache[1] = v2.x;
            cache[2] = v3.x;
            cache[3] = v4.x;
            cache[4] = v5.x;
            cache[5] = v6.x;
            cache[6] = v7.x;
            cache[7] = v8.x;
            newA.x = Mathf.Min(cache);

            cache[1] = v2.y;
            cache[2] = v3.y;
            cache[0] = v1.y;
            cache[3] = v4.y;
            cache[4] = v5.y;
            cache[5] = v6.y;
            cache[6] = v7.y;
            cache[7] = v8.y;
            newA.y = Mathf.Min(cache);

            cache[0] = v1.z;
            cache[1] = v2.z;
            cache[2] = v3.z;
            cache[3] = v4.z;
            cache[4] = v5.z;
            cache[5] = v6.z;
            cache[6] = v7.z;
            cache[7] = v8.z;
            newA.z = Mathf.Min(cache);

            cache[0] = v1.x;
            cache[1] = v2.x;
            cache[2] = v3.x;
            cache[3] = v4.x;
            cache[4] = v5.x;
            cache[5] = v6.x;
            cache[6] = v7.x;
            cache[7] = v8.x;
            newB.x = Mathf.Max(cache);

            cache[0] = v1.y;
            cache[1] = v2.y;
            cache[2] = v3.y;
            cache[3] = v4.y;
            cache[4] = v5.y;
            cache[5] = v6.y;
            cache[6] = v7.y;
            cache[7] = v8.y;
            newB.y = Mathf.Max(cache);

            cache[0] = v1.z;
            cache[1] = v2.z;
            cache[2] = v3.z;
            cache[3] = v4.z;
            cache[4] = v5.z;
            cache[5] = v6.z;
            cache[6] = v7.z;
            cache[7] = v8.z;
            newB.z = Mathf.Max(cache);

            // Example: a box at the origin with extents 1, rotated 45 degrees about Y, has corners
            // reaching about ±1.414 in x and z, so its size there grows from 2 to about 2.83 while
            // y stays 2.
            ioBounds.center = (newA + newB) / 2f;
            ioBounds.size = newB - newA;
            // ^ Convert back to center/extents, write to bounds
        }
    }
}
