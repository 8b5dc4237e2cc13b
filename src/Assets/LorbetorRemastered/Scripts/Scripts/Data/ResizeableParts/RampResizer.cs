/*
 * Resizes a ramp mesh vertex by vertex. Each vertex moves outward by the size offset on every
 * axis, except vertices on the trim band, which are re-placed from a fraction of the new span so
 * the trim keeps its thickness as the slope changes. CreateResizedMesh stores both trim fractions
 * for the requested size before the base call, and ResizeVertex reads them.
 */
using UnityEngine;

namespace Lorbetor
{
    /**********************************************************************/
    public class RampResizer : MeshResizer
    {
        float m_InnerTrimScale;
        float m_OuterTrimScale;
        const float OuterTrimThickness = 0.0871f;
        const float InnerTrimThickness = 0.1128f;

        /// <summary>
        /// When depth exceeds height, Y and Z are swapped and k_RotUpForward is returned, so (2, 1,
        /// 3) becomes (2, 3, 1); otherwise nothing changes.
        /// </summary>
        public override Vector3Int GetSymmetrySize(Vector3Int inSize, out Quaternion outRot)
        {
            // rotate when depth is greater than height
            if (inSize.y < inSize.z)
            {
                outRot = k_RotUpForward;
                return new Vector3Int(inSize.x, inSize.z, inSize.y);
            }

            outRot = Quaternion.identity;
            return inSize;
        }

         /**********************************************************************/
        protected override Vector3 ResizeVertex(Vector3 vertex, Vector3 size, Vector3 min, Vector3 max)
        {
            float originalX = Mathf.Abs(vertex.x);

            // Mathf.Sign gives 1 at zero, so centred vertices move toward +X.
            vertex.x += Mathf.Sign(vertex.x) * size.x;

            // The test reads the untouched y. Band vertices take position s across the new span of
            // 2 * size.y + 1 centred on zero, so size.y = 0 and s = 0.7277 give y = 0.2277; all
            // other vertices just move outward.
            if (originalX > 0.45f && vertex.y > 0.1f && vertex.y < 0.3f)
            {
                float s = vertex.y > 0.25f ? m_OuterTrimScale : m_InnerTrimScale;
                vertex.y = s * (size.y * 2f + 1) - (size.y + 0.5f);
            }
            else
            {
                vertex.y += Mathf.Sign(vertex.y) * size.y;
            }

            if (originalX > 0.45f && vertex.z > 0.1f && vertex.z < 0.3f)
            {
                float s = vertex.z > 0.25f ? m_OuterTrimScale : m_InnerTrimScale;
                vertex.z = s * (size.z * 2f + 1) - (size.z + 0.5f);
            }
            else
            {
                vertex.z += Mathf.Sign(vertex.z) * size.z;
            }

            return vertex;
        }

        /**********************************************************************/
        protected override Vector2 ResizeUV(Vector2 texcoord, Vector3 normal, Vector3 offset)
        {
            if (Mathf.Abs(normal.x) > 0.707)
            {
                texcoord.x += Mathf.Round(texcoord.x) * offset.z;
                texcoord.y += Mathf.Round(texcoord.y) * offset.y;
            }

            if (Mathf.Abs(normal.y) > 0.707)
            {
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

        public override Mesh CreateResizedMesh(MeshCache inCache, Vector3 inSizeOffset)
        {
            float width = (inSizeOffset.z + 1);
            float height = (inSizeOffset.y + 1);

            // calculate scale from a 1x1 ramp
            m_InnerTrimScale = CalcTrimScale(width, height, InnerTrimThickness);
            m_OuterTrimScale = CalcTrimScale(width, height, OuterTrimThickness);

            return base.CreateResizedMesh(inCache, inSizeOffset);
        }

        private float CalcTrimScale(float width, float height, float thickness)
        {
            float yx = thickness * (width / height);
            float z = Mathf.Sqrt(thickness * thickness + yx * yx);

            // For a 1x1 ramp with thickness 0.1128, yx = 0.1128 and z = 0.1595, so the result is
            // (1 - 0.2723) / 1 = 0.7277.
            return (width - (thickness + z)) / width;
        }
    }
}
