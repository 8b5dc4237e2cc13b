/*
 * Resizes by setting the mesh transform's local scale to the size, so (2, 1, 3) scales by 2, 1 and
 * 3.
 */
using UnityEngine;
using UnityEngine.Serialization;
namespace Lorbetor
{
    /**********************************************************************/
    public class ScaleResizer : ResizerBase
    {
        protected override void OnResize(Vector3Int inSize)
        {
            m_MeshTransform.localScale = inSize;
        }
    }
}
