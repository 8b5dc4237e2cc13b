/*
 * Value-type handle that subscribes an action to a property control's onEdited event when it is
 * created and removes that same action in Deregister.
 */
using System.Collections.Generic;
using UnityEngine.Events;

namespace Lorbetor
{
    public struct EditHandle<T> : IEditHandle
    {
        private PropertyControl<T> m_PropertyControl;
        private UnityAction<PropertyControl<T>, IReadOnlyList<T>> m_Action;

        public EditHandle(PropertyControl<T> inPropertyControl, UnityAction<PropertyControl<T>, IReadOnlyList<T>> inAction)
        {
            m_PropertyControl = inPropertyControl;
            m_Action = inAction;
            // The subscription happens in the constructor, so every handle made this way has to be
            // deregistered to stop the callbacks.
            inPropertyControl.onEdited.AddListener(inAction);
        }

        void IEditHandle.Deregister()
        {
            // Copies of the struct hold the same control and delegate, so deregistering any one
            // copy removes the listener.
            m_PropertyControl.onEdited.RemoveListener(m_Action);
        }

        public override int GetHashCode() {
            // The hash depends only on the control, so handles on one control share a hash even
            // when their actions differ.
            return m_PropertyControl.GetHashCode();
        }
    }
}
