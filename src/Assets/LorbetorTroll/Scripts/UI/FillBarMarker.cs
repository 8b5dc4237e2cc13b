/*
 * Places a marker at a fraction of its parent's width, tints its graphics and fades it between an
 * active and an inactive alpha. It is built for a BeauPools pool: allocating or freeing forces it
 * inactive and clears UserData, so a reused marker carries nothing over from its last use.
 */
using System;
using BeauPools;
using BeauRoutine;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    public class FillBarMarker : MonoBehaviour, IPooledObject<FillBarMarker>
    {
        [Header("Settings")]
        [SerializeField] private float m_ActiveAlpha = 1.0f;
        [SerializeField] private float m_InactiveAlpha = 0.2f;
        [SerializeField] private TweenSettings m_AlphaAnimSettings = new TweenSettings(0.2f, Curve.Linear);
        [SerializeField] private RectTransform m_Root = null;
        [SerializeField] private Graphic[] m_ColorGraphics = null;
        [SerializeField] private CanvasGroup m_FadeGroup = null;
        private Routine m_FadeAnim;
        
        /// <summary>
        /// Kept apart from the group alpha so FadeActive can skip calls that change nothing, and so
        /// enabling or disabling can re-apply the state.
        /// </summary>
        [NonSerialized] private bool m_Active;

        public object UserData { get; set; }

        /// <summary>
        /// Re-applying the current state instantly stops any fade still running and snaps alpha to
        /// the value matching m_Active.
        /// </summary>
        private void OnEnable()
        {
            ForceActive(m_Active);
        }

        private void OnDisable()
        {
            ForceActive(m_Active);
        }

        /// <summary>
        /// Everything is applied instantly here; SetActive afterwards gives an animated change.
        /// </summary>
        public void Initialize(float inPercentage, Color inColor, bool inbActive)
        {
            SetPercentage(inPercentage);
            SetColor(inColor);
            ForceActive(inbActive);
        }

        public void SetPercentage(float inPercentage)
        {
            Vector2 anchorMin = m_Root.anchorMin;
            Vector2 anchorMax = m_Root.anchorMax;
            // Both horizontal anchors take the same value, collapsing them to one point; 0.5 puts
            // that point at the middle of the parent's width.
            anchorMin.x = anchorMax.x = inPercentage;
            m_Root.anchorMin = anchorMin;
            m_Root.anchorMax = anchorMax;
        }
        
        public void SetActive(bool inbActive)
        {
            FadeActive(inbActive);
        }

        public void SetColor(Color inColor)
        {
            var speedUpdate = ColorUpdate.FullColor;
            // Every graphic in m_ColorGraphics receives the same colour, so the array must be
            // assigned.
            foreach (Graphic toColor in m_ColorGraphics)
            {
                toColor.SetColor(inColor, speedUpdate);
            }
        }
        
        private void ForceActive(bool inbActive)
        {
            m_Active = inbActive;
            m_FadeAnim.Stop();
            m_FadeGroup.alpha = inbActive ? m_ActiveAlpha : m_InactiveAlpha;
        }
        
        private void FadeActive(bool inbActive)
        {
            if (m_Active == inbActive)
            {
                return;
            }
            
            m_Active = inbActive;
            m_FadeAnim.Replace(this, m_FadeGroup.FadeTo(inbActive ? m_ActiveAlpha : m_InactiveAlpha, m_AlphaAnimSettings));
        }

        [Serializable]
        public class Pool : SerializablePool<FillBarMarker> { }

        void IPooledObject<FillBarMarker>.OnConstruct(IPool<FillBarMarker> inPool)
        {
        }

        void IPooledObject<FillBarMarker>.OnDestruct()
        {
        }

        /// <summary>
        /// Alloc and free share this reset so a marker's state never depends on which path it last
        /// took through the pool.
        /// </summary>
        void IPooledObject<FillBarMarker>.OnAlloc()
        {
            ForceActive(false);
            UserData = null;
        }

        void IPooledObject<FillBarMarker>.OnFree()
        {
            ForceActive(false);
            UserData = null;
        }
    }
}
