/*
 * A Unity component that holds a serialized reference to an RSEntity and converts implicitly to
 * that entity.
 */
using UnityEngine;

namespace Lorbetor.Scripting {
    /// <summary>
    /// Simple proxy for an RSEntity
    /// </summary>
    public sealed class RSEntityProxy : MonoBehaviour {
        [SerializeField] private RSEntity m_Entity;

        public RSEntity Entity {
            get { return m_Entity; }
            set { m_Entity = value; }
        }

        static public implicit operator RSEntity(RSEntityProxy inProxy) {
            // A missing or destroyed proxy converts to null instead of throwing.
            if (!inProxy) {
                return null;
            }
            return inProxy.Entity;
        }
    }
}
