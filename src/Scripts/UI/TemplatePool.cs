/*
 * Pools copies of a template component. Pop reuses a free copy or instantiates a new one under the
 * root, then moves it to the end of the template's parent and activates it. RecycleAll deactivates
 * every copy handed out, moves it back under the root and keeps it for reuse. The template is
 * deactivated when the pool is built, so it never shows itself and new copies start inactive until
 * Pop activates them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// Copies of a template component, handed out with Pop and all taken back with RecycleAll.
    /// Copies are made as needed and kept, inactive, under the pool's root.
    /// </summary>
    public class TemplatePool<T> where T : Component
    {
        private readonly T m_Template;
        private readonly Transform m_Root;
        private readonly List<T> m_Active = new List<T>();
        private readonly Stack<T> m_Free = new Stack<T>();

        public TemplatePool(T inTemplate, Transform inRoot)
        {
            m_Template = inTemplate;
            m_Root = inRoot;
            if (m_Template)
                m_Template.gameObject.SetActive(false);
        }

        /// <summary>
        /// Copies handed out.
        /// </summary>
        public IReadOnlyList<T> active { get { return m_Active; } }

        /// <summary>
        /// Hands out a copy, active, at the end of its template's parent.
        /// </summary>
        public T Pop()
        {
            T item = null;
            // Free copies that have been destroyed are popped and dropped until a live one is
            // found or the stack is empty.
            while (m_Free.Count > 0 && !item)
                item = m_Free.Pop();

            if (!item)
                item = Object.Instantiate(m_Template, m_Root, false);

            Transform parent = m_Template ? m_Template.transform.parent : null;
            // Falls back to the root when there is no template or the template has no parent.
            item.transform.SetParent(parent ? parent : m_Root, false);
            item.transform.SetAsLastSibling();
            item.gameObject.SetActive(true);
            m_Active.Add(item);
            return item;
        }

        /// <summary>
        /// Takes back every copy handed out, first calling the given action on each.
        /// </summary>
        public void RecycleAll(System.Action<T> inOnRecycle = null)
        {
            // Destroyed copies are skipped and not kept, and Clear then forgets them. Because the
            // list is walked backward onto a stack, active [A, B, C] is pushed as C, B, A, so A is
            // the first copy the next Pop returns.
            for (int i = m_Active.Count - 1; i >= 0; --i)
            {
                T item = m_Active[i];
                if (!item)
                    continue;
                inOnRecycle?.Invoke(item);
                item.gameObject.SetActive(false);
                item.transform.SetParent(m_Root, false);
                m_Free.Push(item);
            }
            m_Active.Clear();
        }
    }
}
