/*
 * Resizes a mesh without any symmetry rotation and stretches its texture coordinates per face,
 * using the size offsets for the axes that face spans.
 */
using Filament.Extensions;
using UnityEngine;
using UnityEngine.Serialization;

namespace Lorbetor
{
    /**********************************************************************/
    public class TwoOneResizer : MeshResizer
    {
        public override Vector3Int GetSymmetrySize(Vector3Int inSize, out Quaternion outRot)
        {
            outRot = Quaternion.identity;
            return inSize;
        }

        /**********************************************************************/
        protected override Vector2 ResizeUV(Vector2 texcoord, Vector3 normal, Vector3 offset)
        {
            if (Mathf.Abs(normal.x) > 0.707)
            {
                // Coordinates that round to 0 stay put, and those that round to 1 shift by the
                // offset: with offset.z = 2, u = 1 becomes 3 while u = 0.3 is unchanged. A face
                // whose normal points mostly along X spans Z and Y.
                texcoord.x += Mathf.Round(texcoord.x) * offset.z;
                texcoord.y += Mathf.Round(texcoord.y) * offset.y;
            }

            if (Mathf.Abs(normal.y) > 0.707)
            {
                // top/side edges
                texcoord.x += Mathf.Round(texcoord.x) * offset.x;
                texcoord.y += Mathf.Round(texcoord.y) * offset.z;
            }

            if (Mathf.Abs(normal.z) > 0.707)
            {
                texcoord.x += Mathf.Round(texcoord.x) * offset.x;
                texcoord.y += Mathf.Round(texcoord.y) * offset.y;
            }

            return texcoord;
        }
    }
}
