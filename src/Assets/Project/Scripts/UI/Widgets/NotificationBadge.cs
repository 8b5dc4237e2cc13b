/*
 * Pooled badge that pops in over a target RectTransform, pulses while visible, and shrinks away
 * when hidden. One routine handle is reused for the show, pulse and hide animations, so starting
 * any of them replaces the one running. While a target is set, Update matches the badge's size and
 * position to the target's rect every frame. Allocation from the pool resets visibility, and
 * freeing stops the animation.
 */
using System.Collections;
using UnityEngine;
using BeauRoutine;
using BeauPools;

namespace Lorbetor {
    
	public class NotificationBadge : BadgeAnim, IPooledObject<NotificationBadge>
    {
        private bool m_IsVisible = false;
        private Routine m_PulseRoutine;
        private RectTransform m_Target;

        private RectTransform m_rect;

        public override bool isVisible { get { return m_IsVisible; } }

        public override void Show(RectTransform inTarget)
        {
            // Showing an already visible badge skips the pop-in and only retargets it.
            if (!isVisible)
            {
                m_IsVisible = true;

                gameObject.SetActive(true);

                m_PulseRoutine.Replace(this, ShowRoutine()).ExecuteWhileDisabled();
            }

            m_Target = inTarget;
        }

        public override Routine Hide()
        {
            if (isVisible)
            {
                m_IsVisible = false;

                m_PulseRoutine.Replace(this, HideRoutine()).ExecuteWhileDisabled();
            }

            // The handle is returned even when the badge was already hidden, so callers can wait
            // on whatever animation is current.
            return m_PulseRoutine;
        }

        private IEnumerator HideRoutine()
        {
            yield return transform.ScaleTo(0, 0.4f, Axis.XYZ).Ease(Curve.BackIn);
        }

        private IEnumerator ShowRoutine()
        {
            yield return transform.ScaleTo(1, 0.4f, Axis.XYZ).Ease(Curve.BackOut);
            // After the pop-in, the same handle hands off to the pulse loop, so a later Hide
            // replaces the pulse.
            m_PulseRoutine.Replace(this, PulseRoutine());
        }

        private IEnumerator PulseRoutine()
        {
            // Grows 0.1 on each axis above the current scale and eases back, for example from 1 to
            // 1.1, then waits 0.5 seconds and restarts itself until replaced or stopped.
            yield return transform.ScaleTo(transform.localScale + Vector3.one * 0.1f, 0.4f, Axis.XYZ).Ease(Curve.QuadInOut).YoyoLoop(1);
            yield return 0.5f;
            m_PulseRoutine.Replace(this, PulseRoutine());
        }

        private void Update()
        {
            if (m_Target)
            {
                var rt = (RectTransform)transform;
                rt.sizeDelta = m_Target.rect.size;
                Rect r = m_Target.rect;
                // The target rect's centre is converted to world space so the badge sits on the
                // target wherever it is nested.
                rt.position = m_Target.TransformPoint(r.center);
            }
        }

        #region IPooledObject

        void IPooledObject<NotificationBadge>.OnAlloc()
        {
            // Resetting the flag lets the next Show run the pop-in on a reused badge.
            m_IsVisible = false;
        }

        void IPooledObject<NotificationBadge>.OnFree()
        {
            m_PulseRoutine.Stop();
        }

        void IPooledObject<NotificationBadge>.OnConstruct(IPool<NotificationBadge> inPool) { }
        void IPooledObject<NotificationBadge>.OnDestruct() { }

        #endregion // IPooledObject
    }
}
