/*
 * Drives the divider's two looks. LoadUI writes the required bit count as text, and SetComplete or
 * SetIncomplete switch between the complete and incomplete roots, which are shown one at a time.
 */
using TMPro;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// The divider above a challenge group: the bits the group needs, lit once the player has them.
    /// </summary>
    public class ChallengeUIBitsDivider_Anim : MonoBehaviour
    {
        [SerializeField] private TMP_Text m_RequiredBitsText = null;
        [SerializeField] private GameObject m_CompleteRoot = null;
        [SerializeField] private GameObject m_IncompleteRoot = null;

        public void LoadUI(int inRequiredBits)
        {
            if (m_RequiredBitsText)
                m_RequiredBitsText.text = inRequiredBits.ToString();
        }

        public void SetComplete()
        {
            Show(true);
        }

        public void SetIncomplete()
        {
            Show(false);
        }

        private void Show(bool inbComplete)
        {
            // Unassigned roots are skipped, so the divider still works with either look missing.
            if (m_CompleteRoot)
                m_CompleteRoot.SetActive(inbComplete);
            if (m_IncompleteRoot)
                m_IncompleteRoot.SetActive(!inbComplete);
        }
    }
}
