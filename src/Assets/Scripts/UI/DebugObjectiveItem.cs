/*
 * One row of the debug objective list, holding references that the list fills in: a title, a
 * toggle, counter buttons and a number list. The two switch methods choose between the toggle and
 * the number list, and leave the counter buttons for the caller to show or hide. The public
 * listener fields let the list keep the handlers it added, so it can remove them when it reuses
 * the row.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Lorbetor
{
    /// <summary>
    /// A row of the debug objective list: an objective's title with a toggle (and counter buttons for a counter),
    /// or a penalty's title with a button per amount.
    /// </summary>
    public class DebugObjectiveItem : MonoBehaviour
    {
        [SerializeField] private TMP_Text m_Title = null;
        [SerializeField] private Toggle m_Toggle = null;
        [SerializeField] private DebugCounterButtons m_CounterButtons = null;
        [SerializeField] private DebugNumberList m_NumberList = null;

        /// <summary>
        /// Listener the list added to the toggle, to remove it again.
        /// </summary>
        public UnityAction<bool> OnBoolChanged;

        /// <summary>
        /// Listener the list added to the counter buttons, to remove it again.
        /// </summary>
        public UnityAction<int> OnIntChanged;

        public TMP_Text title { get { return m_Title; } }
        public Toggle toggle { get { return m_Toggle; } }
        public DebugCounterButtons counterButtons { get { return m_CounterButtons; } }
        public DebugNumberList numberList { get { return m_NumberList; } }

        /// <summary>
        /// Shows the toggle (an objective).
        /// </summary>
        public void SwitchToToggle()
        {
            // Hides the number list; the counter buttons keep whatever state they had.
            m_Toggle.gameObject.SetActive(true);
            m_NumberList.gameObject.SetActive(false);
        }

        /// <summary>
        /// Shows the amount buttons (a penalty).
        /// </summary>
        public void SwitchToButton()
        {
            // Hides the toggle, so a penalty row shows only its amount buttons.
            m_Toggle.gameObject.SetActive(false);
            m_NumberList.gameObject.SetActive(true);
        }
    }
}
