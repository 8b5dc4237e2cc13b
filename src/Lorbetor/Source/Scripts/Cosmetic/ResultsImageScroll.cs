/*
 * Shows end-of-level snapshots as a strip that scrolls left forever, and can copy those snapshots
 * out as textures. On enable, each RawImage is given the render texture of the matching level
 * camera trigger, and the component registers for per-frame updates through its update contract;
 * disabling deregisters it. Each update slides the rect left, and once it has moved a full cell it
 * moves the front child to the back and shifts right by one cell plus spacing, so the loop never
 * runs out.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Jobs;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UpdateDispatching;


namespace Lorbetor {
    public class ResultsImageScroll : MonoBehaviour, IUpdateHandler, IPointerEnterHandler, IPointerExitHandler {

        #region Inspector



        [SerializeField] private GridLayoutGroup m_LayoutGroup = null;
        [SerializeField] private RawImage[] m_Images = null;
        [SerializeField] private float m_Speed = 100;


        #endregion // Inspector

        private BeauRoutine.Routine scrollRoutine;
        private RectTransform m_RectTransform;
        private Transform m_FrontTransform;

        [System.NonSerialized] private UpdateContract m_UpdateContract;

        void OnEnable() {
            m_RectTransform = transform as RectTransform;

            // Track the first child of the scrolling content
            m_FrontTransform = m_LayoutGroup.transform.GetChild(0);
            // When no LevelCamManager exists the list stays null, so every image is disabled
            // below; images beyond the number of triggers are disabled too.
            IReadOnlyList<LevelCamTrigger> camList = LevelCamManager.Exists ? LevelCamManager.I.triggers : null;
            for(int i = 0; i < m_Images.Length; i++) {
                if(camList != null && i < camList.Count) {
                    m_Images[i].enabled = true;
                    // Triggers that never fired take a snapshot now, so their render texture has
                    // content before it is shown.
                    if(!camList[i].triggered) {
                        camList[i].TakeSnapshot();
                    }
                    m_Images[i].texture = camList[i].renderTexture;
                } else {
                    m_Images[i].enabled = false;
                }
            }

            m_UpdateContract.TryRegisterUpdate(this);
        }

        /// <summary>
        /// Clears the list, then creates one new RGB24 Texture2D without mipmaps for each enabled
        /// image, reading pixels from its render texture made active; three enabled images yield
        /// three new textures.
        /// </summary>
        public void GetImages (IList<Texture2D> outImages) {
            outImages.Clear();
            for(int i = 0; i < m_Images.Length; i++) {
                if(m_Images[i].enabled) {
                    // The cast relies on every enabled image having been given a trigger's render
                    // texture in OnEnable.
                    RenderTexture rt = (RenderTexture)m_Images[i].texture;
                    RenderTexture.active = rt;
                    Texture2D tx2d = new Texture2D(rt.width, rt.height, TextureFormat.RGB24, false);
                    tx2d.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
                    outImages.Add(tx2d);
                }
            }
            // Resets the active render target after the copies, so later rendering does not go
            // into the last snapshot.
            RenderTexture.active = null;
        }

        void OnDisable() {
            m_UpdateContract.TryDeregisterUpdate(this);
        }
        public void OnUpdate() {
            Vector2 anchored = m_RectTransform.anchoredPosition;
            // Unscaled time keeps the strip moving even when the time scale is zero; at speed 100
            // and a 0.016 s frame it moves 1.6 units.
            anchored.x -= m_Speed * Time.unscaledDeltaTime;
            // If x position is less than the image's width then move the image 
            // to the back (last sibling of scrolling content)
            if (anchored.x < -m_LayoutGroup.cellSize.x) {
                m_FrontTransform.SetAsLastSibling();
                m_FrontTransform = transform.GetChild(0);
                // Restores the offset of the child that moved to the back: with cell width 200 and
                // spacing 10, x = -201 becomes -201 + 210 = 9.
                anchored.x += m_LayoutGroup.cellSize.x + m_LayoutGroup.spacing.x;
            }
            m_RectTransform.anchoredPosition = anchored;
        }

        public void OnPointerEnter (PointerEventData eventData) {
        }

        public void OnPointerExit (PointerEventData eventData) {
        }
    }
}
