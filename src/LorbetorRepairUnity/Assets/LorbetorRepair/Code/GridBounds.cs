/*
 * Axis-aligned box kept as min and max corners, with min never above max on any axis when built
 * through the constructor. Extend grows a box to hold a point, and Contains tests points
 * inclusively. Rotating a box gives the axis-aligned box around its eight rotated corners.
 * Implicit conversions let it stand in for Unity's Bounds either way.
 */
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// Axis-aligned box given by its corners, as on the building grid (a box of one point is valid).
    /// </summary>
    public struct GridBounds
    {
        public Vector3 min;
        public Vector3 max;

        public GridBounds(Vector3 inMin, Vector3 inMax)
        {
            // Each axis is sorted on its own, so swapped corners still work. Example: (1, 0, 5)
            // and (0, 2, 3) give min (0, 0, 3) and max (1, 2, 5).
            min = Vector3.Min(inMin, inMax);
            max = Vector3.Max(inMin, inMax);
        }

        public Vector3 center
        {
            get { return (min + max) * 0.5f; }
        }

        public Vector3 size
        {
            get { return max - min; }
        }

        /// <summary>
        /// Grows the bounds to hold the given point.
        /// </summary>
        static public void Extend(ref GridBounds ioBounds, ref Vector3 inPoint)
        {
            // Extend never shrinks the box; a point already inside leaves it unchanged.
            ioBounds.min = Vector3.Min(ioBounds.min, inPoint);
            ioBounds.max = Vector3.Max(ioBounds.max, inPoint);
        }

        public bool Contains(Vector3 inPoint)
        {
            // Both ends are inclusive, so points on a face count and a one-point box contains its
            // point.
            return inPoint.x >= min.x && inPoint.x <= max.x
                && inPoint.y >= min.y && inPoint.y <= max.y
                && inPoint.z >= min.z && inPoint.z <= max.z;
        }

        /// <summary>
        /// Rotates the bounds: the result holds the rotated corners.
        /// </summary>
        static public GridBounds operator *(Quaternion inRotation, GridBounds inBounds)
        {
            // min and max are corners 0 and 7; the loop adds corners 1 to 6, with bit 1 choosing
            // max x, bit 2 max y and bit 4 max z.
            Vector3 a = inRotation * inBounds.min;
            Vector3 b = inRotation * inBounds.max;
            GridBounds result = new GridBounds(a, b);
            for (int i = 1; i < 7; ++i)
            {
                Vector3 corner = new Vector3(
                    (i & 1) != 0 ? inBounds.max.x : inBounds.min.x,
                    (i & 2) != 0 ? inBounds.max.y : inBounds.min.y,
                    (i & 4) != 0 ? inBounds.max.z : inBounds.min.z);
                corner = inRotation * corner;
                Extend(ref result, ref corner);
            }
            // The result can be larger than the box rotated. Example: a 90° turn about y of
            // (0,0,0)-(2,1,1) sends (x, z) to (z, -x), giving (0,0,-2)-(1,1,0).
            return result;
        }

        static public implicit operator GridBounds(Bounds inBounds)
        {
            return new GridBounds(inBounds.min, inBounds.max);
        }

        static public implicit operator Bounds(GridBounds inBounds)
        {
            // Bounds is built from centre and size, so a box made by direct field writes with min
            // above max flips back through the Bounds constructor.
            return new Bounds(inBounds.center, inBounds.size);
        }

        public override string ToString()
        {
            return "[" + min.ToString() + " - " + max.ToString() + "]";
        }
    }
}
