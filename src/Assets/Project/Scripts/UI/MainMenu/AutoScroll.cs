/*
 * Drifts a scroll view's content upward at a steady speed every frame and jumps back to the top
 * once the view scrolls past its bottom. The drift stops while the user presses or drags the view,
 * or while Pause has been called. OnEnable resets the view to the top and starts the looping
 * routine, and OnDisable stops it. Pointer and drag handlers share one flag, so the drift resumes
 * as soon as either pointer-up or end-drag fires.
 */
using BeauRoutine;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Lorbetor
{
    public class AutoScroll : MonoBehaviour, IEndDragHandler, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler
    {
        [SerializeField]
        private Transform m_Content = null;
        [SerializeField]
        private ScrollRect m_ScrollRect = null;
        [SerializeField]
        private float m_ScrollSpeed = 1;
        [SerializeField]
        private bool repeat = true;

        private Routine m_ScrollAnim;
        private bool m_MouseControlling;
        private bool m_Paused;

        private void OnEnable()
        {
            m_ScrollRect.verticalNormalizedPosition = 1;
            // Scroll runs once per frame on this behaviour until OnDisable stops the loop.
            m_ScrollAnim = Routine.StartLoop(this, Scroll);
        }

        private void OnDisable()
        {
            m_ScrollAnim.Stop();
        }

        public void Pause()
        {
            m_Paused = true;
        }

        public void Resume()
        {
            m_Paused = false;
        }

        private void Scroll()
        {
            if (!m_MouseControlling && !m_Paused)
            {
                // The step is speed times frame delta, so it does not depend on frame rate: at
                // speed 30 and 60 fps the content rises 0.5 local units per frame, or 30 units per
                // second.
                m_Content.SetPosition(m_Content.localPosition.y + m_ScrollSpeed * Routine.DeltaTime, Axis.Y, Space.Self);
            }

            // A normalized position below 0 means the content has moved past the bottom, and
            // setting it to 1 wraps back to the top. This check runs even while paused or held, so
            // a manual drag past the end also wraps.
            if (m_ScrollRect.verticalNormalizedPosition < 0)
            {
                m_ScrollRect.verticalNormalizedPosition = 1;
            }
        }

        public void OnBeginDrag(PointerEventData data)
        {
            m_MouseControlling = true;
        }

        public void OnEndDrag(PointerEventData data)
        {
            m_MouseControlling = false;
        }

        public void OnPointerDown(PointerEventData data)
        {
            m_MouseControlling = true;
        }

        public void OnPointerUp(PointerEventData data)
        {
            m_MouseControlling = false;
        }
    }
}
