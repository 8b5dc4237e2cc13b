/*
 * Base component for parts whose size is measured in whole grid units. Resize clamps a requested
 * size with ConstrainSize and stores it. Only when the clamped value differs from the previous one
 * does it call the subclass's OnResize and then raise onResize with the old and new sizes, which
 * other components subscribe to. OnValidate copies the authored size into m_OriginalSize, and Init
 * replays that size through the same clamp.
 */
using BeauUtil;
using Filament.Extensions;
using UnityEngine;
using UnityEngine.Serialization;

namespace Lorbetor
{
    /**********************************************************************/
    public abstract class ResizerBase : MonoBehaviour
    {
        /// <summary>
        /// Filled from transform in OnValidate, so it is current only after the component has been
        /// validated.
        /// </summary>
        [SerializeField, HideInInspector]
        protected Transform m_Transform;

        [SerializeField]
        [FormerlySerializedAs("meshTransform")]
        protected Transform m_MeshTransform;
        
        [SerializeField]
        protected AxisMask m_ResizeMask = AxisMask.X | AxisMask.Y | AxisMask.Z;

        [SerializeField]
        protected AxisDirectionMask m_AllowedAxisHandlesMask = AxisDirectionMask.X_NEG | AxisDirectionMask.X_POS | AxisDirectionMask.Y_NEG | AxisDirectionMask.Y_POS | AxisDirectionMask.Z_NEG | AxisDirectionMask.Z_POS;

        [SerializeField]
        [Tooltip("Axes with values below one will not be contrained.")]
        protected Vector3Int m_MinSize = Vector3Int.zero;

        [SerializeField]
        [Tooltip("Axes with values below one will not be contrained.")]
        protected Vector3Int m_MaxSize = Vector3Int.zero;
        
        [SerializeField]
        protected AxisMask m_ForcedSymmetricResizeAxes;

        public Transform cachedTransform { get { return m_Transform; } }
        
        public AxisMask resizeMask { get { return m_ResizeMask; } }

        public AxisDirectionMask axisDirectionMask { get { return m_AllowedAxisHandlesMask; } }
        
        public AxisMask forcedSymmetricResizeAxes { get { return m_ForcedSymmetricResizeAxes; } }
        
        [SerializeField]
        protected Vector3Int m_Size = Vector3Int.one;

        [SerializeField, HideInInspector]
        protected Vector3Int m_OriginalSize = Vector3Int.one;
        public Vector3Int size { get { return m_Size; } }
        public Vector3Int originalSize { get { return m_OriginalSize; } }

        /// <summary>
        /// Returns the authored size clamped by the current limits, without resizing anything.
        /// </summary>
        public Vector3Int sizeAfterPlacement
        {
            get
            {
                var s = originalSize;
                ConstrainSize(ref s);
                return s;
            }
        }

        public event OnResizeDelegate onResize;

        /**********************************************************************/
        protected virtual void OnValidate()
        {
            if (transform != m_Transform)
            {
                m_Transform = transform;
            }

            // Runs on every inspector edit, so the original size mirrors m_Size as last set in the
            // editor.
            m_OriginalSize = m_Size;
        }

        /**********************************************************************/
        public virtual void Init()
        {
            var s = m_OriginalSize;
            ConstrainSize(ref s);
            // When the clamped size equals the current m_Size, Resize returns early and OnResize
            // is not called.
            Resize(s);
        }

        /**********************************************************************/
        public virtual void ConstrainSize(ref Vector3Int ioSize)
        {
            // Axes left out of m_ResizeMask pass through untouched. The minimum is applied before
            // the maximum, so if min exceeds max the maximum wins. Example: with min 2 and max 5,
            // x = 7 becomes 5 and x = 0 becomes 2.
            if ((m_ResizeMask & AxisMask.X) != AxisMask.NONE)
            {
                if (m_MinSize.x > 0 && ioSize.x < m_MinSize.x)
                {
                    ioSize.x = m_MinSize.x;
                }
                if (m_MaxSize.x > 0 && ioSize.x > m_MaxSize.x)
                {
                    ioSize.x = m_MaxSize.x;
                }
            }

            if ((m_ResizeMask & AxisMask.Y) != AxisMask.NONE)
            {
                if (m_MinSize.y > 0 && ioSize.y < m_MinSize.y)
                {
                    ioSize.y = m_MinSize.y;
                }
                if (m_MaxSize.y > 0 && ioSize.y > m_MaxSize.y)
                {
                    ioSize.y = m_MaxSize.y;
                }
            }

            if ((m_ResizeMask & AxisMask.Z) != AxisMask.NONE)
            {
                if (m_MinSize.z > 0 && ioSize.z < m_MinSize.z)
                {
                    ioSize.z = m_MinSize.z;
                }
                if (m_MaxSize.z > 0 && ioSize.z > m_MaxSize.z)
                {
                    ioSize.z = m_MaxSize.z;
                }
            }
        }

        /**********************************************************************/
        abstract protected void OnResize(Vector3Int inSize);

        /// <summary>
        /// Returns at least 1 even when no minimum is set, and -1 for an axis that is not
        /// resizable.
        /// </summary>
        public virtual int GetAxisMinPhysicalSize(int inAxisIndex)
        {
            if (GetResizableAxis(inAxisIndex))
            {
                return Mathf.Max(1, m_MinSize[inAxisIndex]);
            }

            return -1;
        }

        public virtual int GetAxisMaxPhysicalSize(int inAxisIndex, int physicalMax = 100)
        {
            if (GetResizableAxis(inAxisIndex))
            {
                int maxSize = m_MaxSize[inAxisIndex];
                // Example: m_MaxSize 8 with the default limit gives 8; an unset 0 gives 100.
                return maxSize != 0 ? Mathf.Min(physicalMax, maxSize) : physicalMax;
            }

            return -1;
        }

        public bool GetResizableAxis(int inAxisIndex)
        {
            // Axis index 0, 1 or 2 selects mask bit 1, 2 or 4.
            return (m_ResizeMask & (AxisMask) (1 << inAxisIndex)) != 0;
        }

        /**********************************************************************/
        public Vector3Int Resize(Vector3Int inSize)
        {
            // Requesting the current size does nothing. A request that the clamp pulls back to the
            // current size also raises nothing: with size (3, 1, 1) and max x 3, asking for (4, 1,
            // 1) returns (3, 1, 1) silently.
            if (inSize != m_Size)
            {
                Vector3Int oldSize = m_Size;

                m_Size = inSize;
                ConstrainSize(ref m_Size);

                if (oldSize != m_Size)
                {
                    // OnResize runs before the event, so subclasses update first, and subscribers
                    // read the new m_Size through size.
                    OnResize(m_Size);
                    
                    if(onResize != null)
                        onResize(oldSize, m_Size);
                }
            }

            return m_Size;
        }
    }
}
