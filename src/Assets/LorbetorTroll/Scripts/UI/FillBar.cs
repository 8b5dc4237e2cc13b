/*
 * Drives a horizontal fill bar by moving the right anchor of a RectTransform between 0 and 1,
 * fades a CanvasGroup between two alpha values to show it as active or inactive, and hands out
 * pooled markers. Initialize must run before markers are allocated, because it sets up the pool
 * the first time; OnDisable destroys the pool, so a later Initialize builds it again. Each
 * animated property has its own Routine, so a new fade or tween replaces the one in flight and an
 * instant change stops it.
 */
using System;
using System.Collections.Generic;
using BeauPools;
using BeauRoutine;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    public class FillBar : MonoBehaviour
    {
        [Header("Fill Bar")]
        [SerializeField]
        private RectTransform m_FillBarTransform = null;

        [SerializeField] private CanvasGroup m_FillBarGroup = null;

        [Header("Markers")]
        [SerializeField]
        private FillBarMarker.Pool m_MarkerPool = null;

        [Header("Animations")]
        [SerializeField] private float m_ActiveAlpha = 1.0f;
        [SerializeField] private float m_InactiveAlpha;

        [SerializeField] private TweenSettings m_AlphaAnimSettings = new TweenSettings(0.2f, Curve.Linear);
        [SerializeField] private TweenSettings m_FillAnimSettings = new TweenSettings(0.1f, Curve.CubeIn);

        /// <summary>
        /// Holds the markers from the latest AllocMarkers call; MarkerCount and GetMarker read from
        /// this list.
        /// </summary>
        [NonSerialized] private List<FillBarMarker> m_AllocatedMarkers = new List<FillBarMarker>();

        private Routine m_FillSizeRoutine;
        private Routine m_FillFadeAnim;

        /// <summary>
        /// The target fill rather than the shown one: FadeFill sets it before its tween runs, and
        /// FadeFill compares against it to skip repeat calls.
        /// </summary>
        [NonSerialized]
        private float m_FillAmount;

        [NonSerialized]
        private bool m_FillActive;

        private void OnDisable()
        {
            m_MarkerPool.Destroy();
            m_AllocatedMarkers.Clear();
        }

        /// <summary>
        /// Fill and alpha are snapped without animating, then the pool is either set up or reset
        /// with the marker list emptied.
        /// </summary>
        public void Initialize(float inFillPercentage, bool inbActive)
        {
            ForceFill(inFillPercentage);
            ForceActive(inbActive);
            
            if (!m_MarkerPool.IsInitialized())
            {
                m_MarkerPool.Initialize(null, null);
            }
            else
            {
                m_MarkerPool.Reset();
                m_AllocatedMarkers.Clear();
            }
        }

        public void SetFill(float inFill, bool inbInstant = false)
        {
            if (inbInstant)
            {
                ForceFill(inFill);
            }
            else
            {
                FadeFill(inFill);
            }
        }

        public void SetActive(bool inbActive)
        {
            FadeActive(inbActive);
        }

        public void AllocMarkers(int inMarkerCount)
        {
            m_AllocatedMarkers.Clear();
            m_MarkerPool.Reset();
            // The list is emptied and the pool reset first, so markers from an earlier call are
            // not kept in m_AllocatedMarkers alongside the new ones.
            m_MarkerPool.InnerPool.Alloc(m_AllocatedMarkers, inMarkerCount);
        }

        public void ClearMarkers()
        {
            AllocMarkers(0);
        }

        public int MarkerCount()
        {
            return m_AllocatedMarkers.Count;
        }

        /// <summary>
        /// Indexes the list directly, so an index outside 0 to MarkerCount() - 1 throws.
        /// </summary>
        public FillBarMarker GetMarker(int inIndex)
        {
            return m_AllocatedMarkers[inIndex];
        }
        
        private void ForceActive(bool inbActive)
        {
            m_FillActive = inbActive;
            m_FillFadeAnim.Stop();
            m_FillBarGroup.alpha = inbActive ? m_ActiveAlpha : m_InactiveAlpha;
        }
        
        private void FadeActive(bool inbActive)
        {
            if (m_FillActive == inbActive)
            {
                return;
            }
            
            m_FillActive = inbActive;
            m_FillFadeAnim.Replace(this, m_FillBarGroup.FadeTo(inbActive ? m_ActiveAlpha : m_InactiveAlpha, m_AlphaAnimSettings));
        }
        
        /// <summary>
        /// NaN becomes 0 and other values are clamped, so SetFill(1.4f, true) sets anchorMax.x to 1
        /// and SetFill(-0.5f, true) sets it to 0.
        /// </summary>
        private void ForceFill(float inFill)
        {
            if (float.IsNaN(inFill))
            {
                inFill = 0.0f;
            }

            inFill = Mathf.Clamp01(inFill);

            {
                m_FillAmount = inFill;
                // Stopping the tween keeps an earlier FadeFill from overwriting this value on its
                // next step.
                m_FillSizeRoutine.Stop();
                Vector2 anchorMax = m_FillBarTransform.anchorMax;
                anchorMax.x = inFill;
                m_FillBarTransform.anchorMax = anchorMax;
            }
        }
        
        private void FadeFill(float inFill)
        {
            if (float.IsNaN(inFill))
            {
                inFill = 0.0f;
            }

            inFill = Mathf.Clamp01(inFill);

            // The comparison happens after clamping, so a call with 1.5 while the target is
            // already 1 starts no tween.
            if (m_FillAmount == inFill)
            {
                return;
            }

            // The tween starts from the anchor's current x, which may lie partway through an
            // earlier tween, and writes back the y captured here on every step.
            Vector2 anchorMax = m_FillBarTransform.anchorMax;

            m_FillAmount = inFill;
            m_FillSizeRoutine.Replace(this, Tween.Float(anchorMax.x, inFill, (a) =>
            {
                anchorMax.x = a;
                m_FillBarTransform.anchorMax = anchorMax;
            }, m_FillAnimSettings));
        }
    }
}
