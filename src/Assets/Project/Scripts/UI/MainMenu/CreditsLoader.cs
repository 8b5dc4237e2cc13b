/*
 * Builds the credits screen during preloading by instantiating header and contributor text from a
 * CreditList asset, one entry per step. An entry that starts a column section makes
 * LoadColumnSection consume the following entries, up to the one marked as ending the section, and
 * lay them out in rows of a fixed column count, either row by row or column by column.
 * m_preloadInfoIdx is the shared cursor: the preload loop advances it, and the column method moves
 * it past the section. The logo is kept as the last child of the root. While enabled, the menu key
 * triggers the back button.
 */
using UnityEngine;
using TMPro;
using System.Collections;
using BeauRoutine;
using UnityEngine.UI;

namespace Lorbetor
{    
    public class CreditsLoader : MonoBehaviour, IPreloader, IHotKeyContext
    { 
        [SerializeField] private Transform m_Root = null;
        [SerializeField] private TextMeshProUGUI m_ExtraLargeHeaderTemplate = null;
        [SerializeField] private TextMeshProUGUI m_LargeHeaderTemplate = null;
        [SerializeField] private TextMeshProUGUI m_HeaderTemplate = null;
        [SerializeField] private TextMeshProUGUI m_ContributorTemplate = null;
        [SerializeField] private GameObject m_ColumnSectionTemplate = null;
        [SerializeField] private GameObject m_lorbetorLogo = null;
        [SerializeField] private Button m_BackBtn = null;

        [SerializeField] private CreditList m_Credits = null;

        private int m_preloadInfoIdx;

        public int preloadPriority { get { return 0; } }

        public Future<bool> Preload(MonoBehaviour inHost)
        {
            // The returned future is completed with true by PreloadImpl once every entry has been
            // built.
            return Future.CreateLinked<bool>(PreloadImpl, inHost);
        }

        private IEnumerator PreloadImpl(Future<bool> inFuture)
        {
            m_preloadInfoIdx = 0;
            while (m_preloadInfoIdx < m_Credits.m_Info.Length)
            {
                // LoadCredit can move the cursor itself when it builds a column section. The
                // increment here therefore steps past whatever entry it was left on, not
                // necessarily the next one in order.
                yield return LoadCredit(m_Credits.m_Info[m_preloadInfoIdx]);
                ++m_preloadInfoIdx;
            }
            inFuture.Complete(true);
        }

        private bool LoadCredit(CreditInfo inInfo)
        {
            // Null, empty or whitespace-only headers create nothing, so an entry can carry just a
            // contributor, just a header, or neither.
            if (!string.IsNullOrWhiteSpace(inInfo.header))
            {
                TextMeshProUGUI header;

                // Header1 uses the extra-large template and Header2 the large one; Header3 and any
                // other value use the regular header template.
                switch(inInfo.headerSize)
                {
                    case HeaderSize.Header1:
                        header = Instantiate(m_ExtraLargeHeaderTemplate, m_Root);
                        break;
                    case HeaderSize.Header2:
                        header = Instantiate(m_LargeHeaderTemplate, m_Root);
                        break;
                    case HeaderSize.Header3:
                        header = Instantiate(m_HeaderTemplate, m_Root);
                        break;
                    default:
                        header = Instantiate(m_HeaderTemplate, m_Root);
                        break;
                }

                header.text = inInfo.header;
                // The literal header "spacer" is shown as a single space, producing a blank line
                // at that header size.
                if(inInfo.header == "spacer")
                {
                    header.text = " ";
                }
                header.gameObject.SetActive(true);
            }

            if (!string.IsNullOrWhiteSpace(inInfo.contributor))
            {
                TextMeshProUGUI contrib = Instantiate(m_ContributorTemplate, m_Root);
                contrib.text = inInfo.contributor;
                contrib.gameObject.SetActive(true);
            }
            
            // The starting entry's own header and contributor are placed first, above its grid of
            // columns.
            if(inInfo.startsColumnSection)
            {
                LoadColumnSection(inInfo);
            }

            // An index equal to childCount is past the last child, so the logo is moved to the end
            // and stays below everything added so far.
            m_lorbetorLogo.transform.SetSiblingIndex(m_Root.childCount);

            return true;
        }

        private void LoadColumnSection(CreditInfo inInfo)
        {
            GameObject section = Instantiate(m_ColumnSectionTemplate, m_Root);
            section.gameObject.SetActive(true);

            // Passing true includes inactive children, so an inactive row template inside the
            // section is found. Each clone made from it is activated.
            CreditColumnRow rowTemplate = section.GetComponentInChildren<CreditColumnRow>(true);
           
            int start = m_preloadInfoIdx + 1;
            var credits = m_Credits.m_Info;
            // The scan starts at the section's starting entry and stops at the first entry flagged
            // endsColumnSection, or at the array end. The ending entry is excluded from the grid;
            // after the decrement below and the outer increment, the outer loop loads it as an
            // ordinary entry. Without an end flag, the cursor ends at Length - 1, and the outer
            // increment then ends preloading.
            while (m_preloadInfoIdx < credits.Length)
            {
                if(credits[m_preloadInfoIdx].endsColumnSection)
                {
                    break;
                }
                ++m_preloadInfoIdx;
            }

            int end = m_preloadInfoIdx;
            
            //End the Outer Loop by One
            m_preloadInfoIdx--;

            // The grid holds the entries from start up to, but not including, end. For example, 7
            // entries in 3 columns give ceil(7 / 3) = 3 rows.
            int numRows = Mathf.CeilToInt((end - start) / (float)inInfo.numColumns);
            
            if(!inInfo.useVerticalOrder)
            {
                // Row-major fill: slot i of a row takes entry start + row * numColumns + i, so
                // with 3 columns, row 1 column 2 is start + 5. Slots past end are blanked. Slots
                // at or beyond numColumns are hidden, so the template may have extra text fields.
                for (int row = 0; row < numRows; row++)
                {
                    CreditColumnRow currentRow = Instantiate(rowTemplate, section.transform);
                    currentRow.gameObject.SetActive(true);

                    for (int i = 0; i < currentRow.contributors.Count; i++)
                    {
                        int currentContribIndex = start + row * inInfo.numColumns + i;
                        if (currentContribIndex < end)
                        {
                            currentRow.contributors[i].text = credits[currentContribIndex].contributor;
                        }
                        else
                        {
                            currentRow.contributors[i].text = "";
                        }
                        currentRow.contributors[i].gameObject.SetActive(i < inInfo.numColumns);
                    }
                }
            }
            else
            {
                for (int row = 0; row < numRows; row++)
                {
                    CreditColumnRow currentRow = Instantiate(rowTemplate, section.transform);
                    currentRow.gameObject.SetActive(true);

                    for (int i = 0; i < currentRow.contributors.Count; i++)
                    {
                        // Column-major fill: slot i takes entry start + i * numRows + row. With 7
                        // entries and 3 rows, column 1 row 0 is start + 3, and column 2 row 1 is
                        // start + 7, which equals end and is left blank.
                        int currentContribIndex = start + i * numRows + row;
                        if (currentContribIndex < end)
                        {
                            currentRow.contributors[i].text = credits[currentContribIndex].contributor;
                        }
                        else
                        {
                            currentRow.contributors[i].text = "";
                        }
                        currentRow.contributors[i].gameObject.SetActive(i < inInfo.numColumns);
                    }
                }
            }
            
            // The logo is moved to the end again so it stays after the section just added.
            m_lorbetorLogo.transform.SetSiblingIndex(m_Root.childCount);
        }


		private void OnEnable()
		{
			SetKeyListeners(true);
		}

		private void OnDisable()
		{
			SetKeyListeners(false);
		}

		/// <summary>
		/// Returns when no HotKeyManager exists. Otherwise it pushes or removes this context
		/// together with the matching menu-key listener.
		/// </summary>
		private void SetKeyListeners(bool inValue)
		{
			if (!HotKeyManager.Exists)
			{
				return;
			}
			HotKeyManager hotKey = HotKeyManager.I;

			if (inValue)
			{
				hotKey.PushContext(this);
				hotKey.AddListener(PlayerInputConstants.MENU_KEYBOARD, HotKeyEvent.Down, EscPressed, this);
			}
			else
			{
				hotKey.RemoveContext(this);
				hotKey.RemoveListener(PlayerInputConstants.MENU_KEYBOARD, HotKeyEvent.Down, EscPressed, this);
			}
		}
		private void EscPressed()
		{
			// Invoking onClick runs whatever listeners the back button has, so Escape behaves
			// exactly like clicking it.
			if(m_BackBtn != null)
            {
                m_BackBtn.onClick.Invoke();
            }
		}

    }
}
