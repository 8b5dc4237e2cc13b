/*
 * Replaces cube symmetry with a single possible swap: x and y are exchanged, with
 * k_RotForwardLeft, only when y exceeds x; z never moves.
 */
using UnityEngine;

namespace Lorbetor {
    public class PyramidResizer : MeshResizer {
        public override Vector3Int GetSymmetrySize(Vector3Int inSize, out Quaternion outRot) {
            // Triangle is *always* vertical
            if (inSize.x >= inSize.y) {
                outRot = Quaternion.identity;
                return inSize;
            }

            outRot = k_RotForwardLeft;
            return new Vector3Int(inSize.y, inSize.x, inSize.z);
        }
    }
}
