/*
 * Shows a bit icon as filled or empty by switching two roots, and tracks that state in IsFilled.
 * PlayFill animates the change: it grows the icon to a punch size, switches to filled halfway and
 * calls back, then shrinks it to its base size. AnimateFilled runs that routine on this object or,
 * when the object is inactive, just sets the icon filled. The base scale is read once and reused,
 * so later animations and ResetScale all return to the same size.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// One bit icon of a challenge's card: empty, or filled when its objective's bit is collected.
    /// </summary>
    public class ChallengeUIObjective_Anim : MonoBehaviour
    {
        [SerializeField] private GameObject m_FilledRoot = null;
        [SerializeField] private GameObject m_EmptyRoot = null;
        [SerializeField] private float m_FillDuration = 0.3f;
        [SerializeField] private float m_FillPunchScale = 1.3f;

        /// <summary>
        /// Replaced by the real scale at the first CacheScale.
        /// </summary>
        [NonSerialized] private Vector3 m_BaseScale = Vector3.one;
        [NonSerialized] private bool m_ScaleCached;
        [NonSerialized] private Coroutine m_Fill;

        public bool IsFilled { get; private set; }

        public void SetFilled()
        {
            Show(true);
        }

        public void SetEmpty()
        {
            Show(false);
        }

        /// <summary>
        /// Starts the fill animation.
        /// </summary>
        public void AnimateFilled()
        {
            if (m_Fill != null)
                StopCoroutine(m_Fill);
            m_Fill = isActiveAndEnabled ? StartCoroutine(PlayFill(null)) : null;
            if (m_Fill == null)
                SetFilled();
        }

        /// <summary>
        /// Fills the icon with a grow and shrink; calls inOnFilled when it turns filled.
        /// </summary>
        public IEnumerator PlayFill(Action inOnFilled)
        {
            CacheScale();
            // Half the duration grows the icon and half shrinks it. For example, 0.3 s with a
            // punch of 1.3 gives 0.15 s each, and the scale is 1.15 of base halfway through the
            // growth.
            float half = m_FillDuration * 0.5f;
            for (float t = 0; t < half; t += Time.deltaTime)
            {
                transform.localScale = m_BaseScale * Mathf.Lerp(1, m_FillPunchScale, t / half);
                yield return null;
            }

            // The switch happens at the peak of the punch. If the routine is stopped before this
            // point, the icon stays empty.
            SetFilled();
            if (inOnFilled != null)
                inOnFilled();

            for (float t = 0; t < half; t += Time.deltaTime)
            {
                transform.localScale = m_BaseScale * Mathf.Lerp(m_FillPunchScale, 1, t / half);
                yield return null;
            }
            transform.localScale = m_BaseScale;
        }

        /// <summary>
        /// Puts the icon back to its size, after an interrupted animation.
        /// </summary>
        public void ResetScale()
        {
            CacheScale();
            transform.localScale = m_BaseScale;
        }

        private void CacheScale()
        {
            // Reading the scale only once keeps a scale left large by a stopped animation from
            // becoming the new base.
            if (!m_ScaleCached)
            {
                m_BaseScale = transform.localScale;
                m_ScaleCached = true;
            }
        }

        private void Show(bool inbFilled)
        {
            IsFilled = inbFilled;
            if (m_FilledRoot)
                m_FilledRoot.SetActive(inbFilled);
            if (m_EmptyRoot)
                m_EmptyRoot.SetActive(!inbFilled);
        }
    }
}
