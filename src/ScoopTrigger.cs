/*
 * Tracks which scoop handlers are inside a part's trigger. The first collider of a handler to
 * enter calls OnScoop, and OnDump follows when that handler's last collider leaves. The trigger
 * starts disabled and is switched on only while the part's robot is unfrozen.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Lorbetor {
    public class ScoopTrigger : MonoBehaviour
    {
        public Part part;
        public Collider trigger;

        public struct HandlerHandle
        {
            public IScoopHandler handler;
            public List<Collider> colliders;

            public HandlerHandle(IScoopHandler inHandler)
            {
                handler = inHandler;
                colliders = new List<Collider>();
            }
        }

        private List<HandlerHandle> m_Handles = new List<HandlerHandle>();

        private void Awake()
        {
            // Without a part nothing subscribes, so this component never enables the trigger.
            if (part != null)
                part.onRobotFrozenChanged += OnFrozenChanged;
            trigger.enabled = false;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!other.isTrigger)
            {
                var handler = other.GetComponentInParent<IScoopHandler>();
                if (handler != null)
                {
                    // Colliders are grouped per handler, which is found by walking up from the
                    // entering collider, so several colliders of one object raise a single
                    // OnScoop.
                    for (int i = 0, len = m_Handles.Count; i < len; i++)
                    {
                        if (m_Handles[i].handler == handler)
                        {
                            // HandlerHandle is a struct, but its list is a shared reference, so
                            // adding through the indexer's copy changes the stored entry.
                            m_Handles[i].colliders.Add(other);
                            return;
                        }
                    }

                    HandlerHandle newHandle = new HandlerHandle(handler);
                    newHandle.colliders.Add(other);
                    newHandle.handler.OnScoop();
                    m_Handles.Add(newHandle);
                }
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (!other.isTrigger)
            {
                for (int i = 0, len = m_Handles.Count; i < len; i++)
                {
                    int index = m_Handles[i].colliders.IndexOf(other);
                    if (index != -1)
                    {
                        m_Handles[i].colliders.RemoveAt(index);
                        if (m_Handles[i].colliders.Count == 0)
                        {
                            m_Handles[i].handler.OnDump();
                            // The method returns right after this removal, so the shifted indices
                            // are never read.
                            m_Handles.RemoveAt(i);
                        }
                        return;
                    }
                }
            }
        }

        private void OnFrozenChanged(bool inFrozen)
        {
            if (inFrozen)
            {
                // Freezing drops all tracked colliders and disables the trigger, so tracking
                // starts empty on the next unfreeze.
                m_Handles.Clear();
                trigger.enabled = false;
            }
            else
            {
                trigger.enabled = true;
            }
        }
    }
}
