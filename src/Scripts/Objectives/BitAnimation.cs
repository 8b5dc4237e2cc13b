/*
 * Shows one bit of a score display in one of four looks, by switching which of four child roots is
 * active. SetState is the single place that sets the state and toggles the roots, and every public
 * method goes through it. GrowBit and PlayFlyTo animate scale and position on unscaled time, so
 * Time.timeScale does not slow or stop them. PlayFlyTo only returns an enumerator, so the caller
 * must run it as a coroutine. Both animations capture the transform's base scale on their first
 * run and always end back at that scale.
 */
using System.Collections;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// The bit an objective (or a score threshold) gives: shown empty when already collected, active while it can be earned,
    /// complete once earned, disabled when it can't be; it grows when earned and flies to the bit total when collected, then shows earned in its place.
    /// </summary>
    public class BitAnimation : MonoBehaviour
    {
        public enum State
        {
            Empty,
            Active,
            Complete,
            Disabled
        }

        #region Inspector

        [SerializeField] private GameObject m_EmptyRoot = null;
        [SerializeField] private GameObject m_ActiveRoot = null;
        [SerializeField] private GameObject m_CompleteRoot = null;
        [SerializeField] private GameObject m_DisabledRoot = null;
        [SerializeField] private float m_GrowScale = 1.5f;
        [SerializeField] private float m_GrowDuration = 0.25f;
        [SerializeField] private float m_FlyDuration = 0.5f;

        #endregion // Inspector

        /// <summary>
        /// Scale the animations return to. CacheScale captures it from the transform the first time
        /// either animation runs, so a scale set before then counts as the base and later changes
        /// are ignored.
        /// </summary>
        private Vector3 m_BaseScale;
        private bool m_ScaleCached;

        /// <summary>
        /// Reads Empty until a setter runs, because Empty is the enum's default value; until then
        /// the roots show whatever the scene had active.
        /// </summary>
        public State state { get; private set; }

        public void SetEmpty()
        {
            SetState(State.Empty);
        }

        /// <summary>
        /// Does the same as ActivateBit. It sets the bit's Active look and does not activate the
        /// GameObject.
        /// </summary>
        public void SetActive()
        {
            SetState(State.Active);
        }

        public void CompleteBit()
        {
            SetState(State.Complete);
        }

        public void ActivateBit()
        {
            SetState(State.Active);
        }

        public void DisableBit()
        {
            SetState(State.Disabled);
        }

        /// <summary>
        /// Shows the bit as earned, grown to draw the eye.
        /// </summary>
        public void GrowBit()
        {
            CacheScale();
            SetState(State.Complete);
            // If the object is inactive or the component disabled, no coroutine can be started, so
            // the grown scale is undone at once instead of being left in place.
            transform.localScale = m_BaseScale * m_GrowScale;
            if (isActiveAndEnabled)
                StartCoroutine(ShrinkBack());
            else
                transform.localScale = m_BaseScale;
        }

        /// <summary>
        /// Flies the bit to the target, where it is collected; it shows earned in its place afterwards.
        /// </summary>
        public IEnumerator PlayFlyTo(Transform inTarget)
        {
            CacheScale();
            Vector3 start = transform.position;
            // The target's position is read every frame, so a moving target is followed. With a
            // 0.5 s duration at 60 fps this runs about 30 frames, and the last frame lerps just
            // short of the target. A duration of 0 or less skips the loop entirely.
            for (float t = 0; t < m_FlyDuration; t += Time.unscaledDeltaTime)
            {
                float f = t / m_FlyDuration;
                transform.position = Vector3.Lerp(start, inTarget.position, f);
                yield return null;
            }
            // The bit jumps back to where it started, so it shows as earned in its own slot after
            // it reaches the total.
            transform.position = start;
            transform.localScale = m_BaseScale;
            SetState(State.Complete);
        }

        private IEnumerator ShrinkBack()
        {
            Vector3 from = transform.localScale;
            // Lerps from whatever scale it starts at back to the base scale, and then sets the
            // base exactly so the last frame's fraction below 1 leaves no error.
            for (float t = 0; t < m_GrowDuration; t += Time.unscaledDeltaTime)
            {
                transform.localScale = Vector3.Lerp(from, m_BaseScale, t / m_GrowDuration);
                yield return null;
            }
            transform.localScale = m_BaseScale;
        }

        private void CacheScale()
        {
            if (!m_ScaleCached)
            {
                m_BaseScale = transform.localScale;
                m_ScaleCached = true;
            }
        }

        /// <summary>
        /// Roots left unassigned are skipped, so any of the four looks may be omitted from a
        /// prefab.
        /// </summary>
        private void SetState(State inState)
        {
            state = inState;
            if (m_EmptyRoot)
                m_EmptyRoot.SetActive(inState == State.Empty);
            if (m_ActiveRoot)
                m_ActiveRoot.SetActive(inState == State.Active);
            if (m_CompleteRoot)
                m_CompleteRoot.SetActive(inState == State.Complete);
            if (m_DisabledRoot)
                m_DisabledRoot.SetActive(inState == State.Disabled);
        }
    }
}
