/*
 * Adds to Unity's pointer input module one hovered object for the hands. HoverBegin sends the
 * previous object a pointer exit before sending the new one a pointer enter. HoverEnd sends the
 * exit and forgets the object if it was the current one. The event data for both comes from the
 * derived module through CreateHandEventData.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Lorbetor
{
    /// <summary>
    /// Input module that also takes UI hovers from the hands' interaction (a hand touching or pointing at a UI element).
    /// </summary>
    public abstract class InputModule : PointerInputModule
    {
        private GameObject m_HandHovered;

        /// <summary>
        /// Object a hand currently hovers, if any.
        /// </summary>
        public GameObject handHovered
        {
            get { return m_HandHovered; }
        }

        /// <summary>
        /// A hand started hovering the given UI object: it gets a pointer enter.
        /// </summary>
        public virtual void HoverBegin(GameObject inObject)
        {
            // A repeat for the current object sends nothing, so enters are not doubled.
            if (m_HandHovered == inObject)
                return;

            if (m_HandHovered != null)
                HoverEnd(m_HandHovered);

            m_HandHovered = inObject;
            ExecuteEvents.ExecuteHierarchy(inObject, CreateHandEventData(inObject), ExecuteEvents.pointerEnterHandler);
        }

        /// <summary>
        /// A hand stopped hovering the given UI object: it gets a pointer exit.
        /// </summary>
        public virtual void HoverEnd(GameObject inObject)
        {
            if (inObject == null)
                return;

            // Ending a hover on another object still sends that object an exit but keeps the
            // current one.
            if (m_HandHovered == inObject)
                m_HandHovered = null;

            ExecuteEvents.ExecuteHierarchy(inObject, CreateHandEventData(inObject), ExecuteEvents.pointerExitHandler);
        }

        protected abstract PointerEventData CreateHandEventData(GameObject inObject);
    }
}
