/*
 * Lets a camera screen be thrown away through the trash interface. When trashing begins, its
 * Grabbable is disabled so it can no longer be picked up. Trash then destroys the object and
 * broadcasts a global OnTrash message.
 */
using BeauCast;
using UnityEngine;

namespace Lorbetor
{
    public class CameraScreen : MonoBehaviour, ITrashable
    {
        // Cached properties // Cached references

        [SerializeField, HideInInspector] private Grabbable m_Grabbable;

        // Messages // Message Data

        public static class Message
        {
            public static readonly MsgType OnTrash = MsgType.Declare("CameraScreen.OnTrash").Immediate().Discard();
        }

        // Mono-behaviours

        private void OnValidate()
        {
            // Cached in the editor, so the reference is serialized and needs no lookup at runtime.
            m_Grabbable = GetComponent<Grabbable>();
        }

        bool ITrashable.isTrashable { get { return true;} }
        Vector3 ITrashable.trashAnchor { get { return Vector3.zero; } }

        void ITrashable.OnWillTrash()
        {
            m_Grabbable.enabled = false;
        }

        void ITrashable.Trash()
        {
            GameObject.Destroy(gameObject);

            // Unity defers Destroy until the end of the frame, so the broadcast still goes out
            // while the object exists.
            Messenger.Root.Broadcast(Message.OnTrash);
        }
    }
}
