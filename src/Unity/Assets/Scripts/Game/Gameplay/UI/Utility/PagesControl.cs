/*
 * Splits content into pages. Each page is a pooled clone of a template under m_Root, and only the
 * page at pageIndex is active. Prev/next buttons and an "n / total" label track the position.
 * Setting count grows the page list from the pool but never shrinks it, and re-clamps the index.
 * Setting pageIndex fires OnPageClose for the old page, then OnPageOpen for the new one. Callers
 * parent items under GetPage, and Clear moves them out. As an IPreloader the pool can be
 * prewarmed; otherwise Awake creates it.
 */
using System.Collections.Generic;
using BeauPools;
using BeauRoutine;
using BeauUtil;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Lorbetor
{
    public class PagesControl : MonoBehaviour, IPreloader
    {
        #region Inspector

        [Header("Pages")]
        [SerializeField] private Transform m_Root = null;
        /// <summary>
        /// Hidden in Awake and cast to RectTransform for the pool, so it must carry a
        /// RectTransform.
        /// </summary>
        [SerializeField] private Transform m_Template = null;

        [Header("Controls")]
        [SerializeField] private GameObject m_ControlsHolder = null;
        [SerializeField] private Text m_PageText = null;
        [SerializeField] private TextMeshProUGUI m_PageTextTMP = null;
        [SerializeField] private Button m_NextButton = null;
        [SerializeField] private Button m_PrevButton = null;
        [SerializeField] private ButtonSounds m_NextButtonSounds = null;
        [SerializeField] private ButtonSounds m_PrevButtonSounds = null;
        [SerializeField] private Color m_EnabledColor = Color.white;
        [SerializeField] private Color m_DisabledColor = Color.black;

        /// <summary>
        /// Initial size given to the page pool.
        /// </summary>
        [SerializeField] private int m_NumInitPages = 1;
        #endregion

        private PrefabPool<RectTransform> m_PagePool;
        /// <summary>
        /// Can hold more entries than m_Count after count shrinks; the extras stay inactive.
        /// </summary>
        private List<Transform> m_Pages = new List<Transform>();

        private int m_PageIndex = 0;
        private int m_Count = 0;

        private UnityEvent<int> m_OnPageOpen = new IntUnityEvent();
        public UnityEvent<int> OnPageOpen { get { return m_OnPageOpen; } }

        private UnityEvent<int> m_OnPageClose = new IntUnityEvent();
        public UnityEvent<int> OnPageClose { get { return m_OnPageClose; } }

        private void Awake()
        {
            EnsurePool();
            m_NextButton.onClick.AddListener(NextPage);
            m_PrevButton.onClick.AddListener(PrevPage);

            m_Template.gameObject.SetActive(false);

            // If nothing has set count yet, one page is built so GetPage(0) and pageIndex work.
            if (m_Count == 0)
            {
                count = 1;
            }
        }

        public int pageIndex
        {
            get
            {
                return m_PageIndex;
            }
            set
            {
                // Clamped to 0..m_Count-1; for example, count 3 and value 5 gives 2. Assigning the
                // current index does nothing, so no events fire.
                int clampedIdx = Mathf.Clamp(value, 0, m_Count - 1);
                if (m_PageIndex != clampedIdx)
                {
                    // Close fires before the old page is hidden; open fires after the new page is
                    // shown.
                    m_OnPageClose.Invoke(m_PageIndex);
                    m_Pages[m_PageIndex].gameObject.SetActive(false);

                    m_PageIndex = clampedIdx;
                    
                    m_Pages[m_PageIndex].gameObject.SetActive(true);
                    m_OnPageOpen.Invoke(m_PageIndex);

                    UpdatePageButtons();
                }
            }
        }

        public int count
        {
            get
            {
                return m_Count;
            }
            set
            {
                // Never below 1; for example, 0 or -4 becomes 1.
                int clampedVal = Mathf.Max(value, 1);
                if (m_Count != clampedVal)
                {
                    m_Count = clampedVal;
                    // Only allocates; surplus pages from a larger earlier count are kept and
                    // reused.
                    while (m_Pages.Count < clampedVal)
                    {
                        RectTransform page = m_PagePool.Alloc(m_Root);
                        page.gameObject.SetActive(false);
                        m_Pages.Add(page);
                    }
                    // Clamps silently, without the open and close events that pageIndex raises.
                    m_PageIndex = Mathf.Clamp(m_PageIndex, 0, m_Count - 1);
                    for (int i = 0; i < m_Pages.Count; i++)
                    {
                        m_Pages[i].gameObject.SetActive(i == m_PageIndex);
                    }
                    UpdatePageButtons();
                }
            }
        }

        public int preloadPriority
        {
            get { return 0; }
        }

        /// <summary>
        /// Rounds up. For example, 10 items at 4 per page gives 2.5, which becomes 3 pages; 0 items
        /// gives 0, which count raises to 1.
        /// </summary>
        public void SetCount(int inPerPage, int inItemCount)
        {
            this.count = Mathf.CeilToInt((float)inItemCount / inPerPage);
        }

        /// <summary>
        /// Empties every page into clearParent and returns to page 0 without open or close events.
        /// The page count is left unchanged.
        /// </summary>
        public void Clear(Transform clearParent)
        {
            if (m_Pages.Count == 0)
            {
                return;
            }
            
            for (int i = 0; i < m_Pages.Count; i++)
            {
                Transform p = m_Pages[i];
                while (p.childCount != 0)
                {
                    // Always takes the last child, so each reparent shrinks childCount until the
                    // page is empty.
                    p.GetChild(p.childCount - 1).SetParent(clearParent, false);
                }
                p.gameObject.SetActive(false);
            }
            m_PageIndex = 0;
            m_Pages[0].gameObject.SetActive(true);
            UpdatePageButtons();
        }

        public Transform GetPage(int inPage)
        {
            return m_Pages[inPage];
        }

        public int GetPageIndex(Transform inPage)
        {
            // Returns -1 for a transform that is not one of the pages.
            return m_Pages.IndexOf(inPage);
        }

        private void UpdatePageButtons()
        {
            // Re-activates the button objects on every refresh, which undoes an earlier
            // HidePageButtons.
            ShowPageButtons();

            // With a single page, the whole controls holder is hidden.
            if (count < 2)
            {
                m_ControlsHolder.SetActive(false);
                SetPageIcons(false, false);
            }
            else
            {
                m_ControlsHolder.SetActive(true);
                // For example, with count 3: index 0 enables only next, index 2 enables only prev,
                // and index 1 enables both.
                SetPageIcons(pageIndex > 0, pageIndex < (count - 1));
            }

            if (m_PageText != null)
            {
                // Shown one-based, so index 0 of 3 reads "1 / 3".
                m_PageText.text = string.Format("{0} / {1}", pageIndex + 1, count);
            }

            if (m_PageTextTMP != null)
            {
                m_PageTextTMP.text = string.Format("{0} / {1}", pageIndex + 1, count);
            }
        }

        private void SetPageIcons(bool prev, bool next)
        {
            m_NextButton.interactable = next;
            m_PrevButton.interactable = prev;
        }

        private void NextPage()
        {
            // Goes through the setter, so clamping, events and button updates apply.
            ++pageIndex;

            if (!m_NextButton.IsInteractable() && m_NextButtonSounds != null)
            {
                m_NextButtonSounds.PlayClick();
            }
        }

        private void PrevPage()
        {
            --pageIndex;

            if (!m_PrevButton.IsInteractable() && m_PrevButtonSounds != null)
            {
                m_PrevButtonSounds.PlayClick();
            }
        }

        public void HidePageButtons()
        {
            m_NextButton.gameObject.SetActive(false);
            m_PrevButton.gameObject.SetActive(false);
        }

        public void ShowPageButtons()
        {
            m_NextButton.gameObject.SetActive(true);
            m_PrevButton.gameObject.SetActive(true);
        }

        #region IPreloader

        public Future<bool> Preload(MonoBehaviour inHost)
        {
            return Future.CreateLinked<bool>(PreloadImpl, inHost);
        }

        private System.Collections.IEnumerator PreloadImpl(Future<bool> inFuture)
        {
            EnsurePool();
            // Runs synchronously; the future completes before the routine's first yield.
            Pool.Prewarm(m_PagePool);
            inFuture.Complete(true);
            yield break;
        }

        #endregion // IPreloader

        /// <summary>
        /// Called from both Awake and PreloadImpl, so whichever runs first builds the pool and
        /// later calls reuse it.
        /// </summary>
        private void EnsurePool()
        {
            if (m_PagePool == null)
            {
                m_PagePool = new PrefabPool<RectTransform>(m_NumInitPages, (RectTransform) m_Template, m_Root, null, true);
            }
        }
    }
}
