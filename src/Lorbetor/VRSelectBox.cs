/*
 * Shows a selection box between two world points for one owner at a time. Show accepts a host only
 * while none is set, and Hide works only for that same host. Each call broadcasts a Started or
 * Ended message carrying the box. SetSize centres the box between the points and passes a slightly
 * inset local half-size to the mesh resizer, whose mesh the inner filter also draws.
 */
using BeauCast;
using UnityEngine;

namespace Lorbetor
{
    public class VRSelectBox : MonoBehaviour
    {
        [SerializeField]
        private MeshSizeOffset m_MeshResizer = null;
        [SerializeField]
        private MeshFilter m_InsideMeshFilter = null;
        private Messenger m_Messenger;

        // Properties
        public Vector3 center { get; private set; }
        /// <summary>
        /// Half-size in world axes, always non-negative; set by SetSize.
        /// </summary>
        public Vector3 extents { get; private set; }
        public GameObject host { get; private set; }

        private void Awake()
        {
            m_Messenger = Messenger.Require(this);
        }

        private void Start()
        {
            // The inner filter is given the resizer's mesh, so it shows the same geometry the
            // resizer reshapes.
            m_InsideMeshFilter.sharedMesh = m_MeshResizer.mesh;
        }

        public void Show(GameObject inHost)
        {
            // A second host can't take over a box that is already shown; it is ignored until the
            // current host hides it.
            if (host == null)
            {
                host = inHost;

                // Resetting rotation keeps the box aligned with world axes.
                transform.rotation = Quaternion.identity;

                gameObject.SetActive(true);

                m_Messenger.Broadcast(Message.Started, this);
            }
        }

        public void Hide(GameObject inHost)
        {
            if (inHost == host)
            {
                host = null;

                gameObject.SetActive(false);

                m_Messenger.Broadcast(Message.Ended, this);
            }
        }

        public void SetSize(Vector3 start, Vector3 end)
        {
            center = (start + end) * 0.5f;

            // start minus center is half the span. For start (0,0,0) and end (2,4,6), center is
            // (1,2,3), size is (-1,-2,-3) and extents become (1,2,3).
            Vector3 size = start - center;
            Vector3 localSize = transform.InverseTransformVector(size);

            // Each local half-size shrinks by 0.05 after taking its absolute value. With no
            // rotation or scale, the example above gives (0.95, 1.95, 2.95).
            localSize.x = Mathf.Abs(localSize.x) - 0.05f;
            localSize.y = Mathf.Abs(localSize.y) - 0.05f;
            localSize.z = Mathf.Abs(localSize.z) - 0.05f;

            size.x = Mathf.Abs(size.x);
            size.y = Mathf.Abs(size.y);
            size.z = Mathf.Abs(size.z);

            extents = size;

            transform.position = center;
            m_MeshResizer.SetSizeOffset(localSize);
        }

        static public class Message
        {
            static public readonly MsgType<VRSelectBox> Started = MsgType.Declare<VRSelectBox>("VRSelectBox.Started").Immediate().Discard();
            static public readonly MsgType<VRSelectBox> Ended = MsgType.Declare<VRSelectBox>("VRSelectBox.Ended").Immediate().Discard();
        }
    }
}
