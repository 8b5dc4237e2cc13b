/*
 * Passes every resize, unchanged, to each resizer in m_Resizers in array order, so one size drives
 * several resizers.
 */
using UnityEngine;

namespace Lorbetor
{
    public class ProxyResizer : ResizerBase
    {
        [SerializeField] private ResizerBase[] m_Resizers;

        protected override void OnResize(Vector3Int inSize)
        {
            for (int i = 0; i < m_Resizers.Length; i++)
            {
                m_Resizers[i].Resize(inSize);
            }
        }
    }
}
