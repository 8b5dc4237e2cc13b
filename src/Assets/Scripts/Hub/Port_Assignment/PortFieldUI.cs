/*
 * Shows one port row: its number, its localized label and tooltips, and the title of whatever
 * controllable is assigned to it, plus covers toggled to match the row's state.
 * SetControllableTitle subscribes to the title property so the text follows later renames. That
 * subscription is kept in m_TitleProperty and removed by ClearControllableListener before any
 * other title state is shown, whether that is a broken reference, a cleared row or a new title.
 * SetListening and StopListening toggle only the assigning cover, while SetEnabled and SetDisabled
 * toggle the interactivity of both buttons.
 */
using System;
using System.Security;
using Algebraic;
using BeauRoutine;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    public class PortFieldUI : MonoBehaviour
    {
        #region Inspector

        [SerializeField] private TMP_Text m_ControllableTitle = null;
        [SerializeField] private HandCapturingButton m_AssignButton = null;
        [SerializeField] private Button m_ClearButton = null;

        [SerializeField] private RectTransform m_AssigningCover = null;
        [SerializeField] private RectTransform m_PortNumberCover = null;
        [SerializeField] private TMP_Text m_PortNumberCoverText = null;

        [SerializeField] private TMP_Text m_PortLabel = null;
        [SerializeField] private TMP_Text m_PortNumber = null;
        [SerializeField] private Tooltip[] m_Tooltips = null;

        [SerializeField] private RectTransform m_ControllableCover = null;

        [SerializeField] private LocalizedString m_PortLocKey = null;
        [SerializeField] private LocalizedString m_MissingRefKey = null;

        [SerializeField] private LocalizedString m_TooltipTitle = null;
        [SerializeField] private LocalizedString m_TooltipDescr = null;

        #endregion //Inspector

        #region References

        public TMP_Text controllableTitle
        { get { return m_ControllableTitle; } }
        
        
        public HandCapturingButton assignButton
        { get { return m_AssignButton; } }

        public Button clearButton
        { get { return m_ClearButton; } }

        #endregion // References

        public IPooledAction<QuickOption<VRHandBase>> clickCallback;

        /// <summary>
        /// Stores both the property and the exact delegate added to it, because unsubscribing later
        /// needs that same delegate instance. Empty when no title is bound.
        /// </summary>
        private QuickOption<(Property<string> property, Property<string>.ValueChangeDelegate callback)> m_TitleProperty;
        
        #region API

        public void SetControllableTitle(Property<string> inTitleProp)
        {
            // Detaches the handler of any previously shown property first; otherwise that older
            // property would keep overwriting this title when it changes.
            ClearControllableListener();
            m_ControllableTitle.text = inTitleProp.Value;
            m_AssigningCover.gameObject.SetActive(false);
            m_PortNumberCover.gameObject.SetActive(true);
            m_ControllableCover.gameObject.SetActive(true);

            // The handler copies each new title value into the text, so later renames show up
            // without another call to this method.
            Property<string>.ValueChangeDelegate handler = (name) =>
            {
                m_ControllableTitle.text = name;
            };

            inTitleProp.OnValueChanged += handler;
            m_TitleProperty = new QuickOption<(Property<string> property, Property<string>.ValueChangeDelegate callback)>((inTitleProp, handler));
        }

        public void SetAsBrokenReference()
        {
            ClearControllableListener();
            // Shows the localized missing-reference text in place of a title while keeping the
            // same covers as a real assignment.
            m_ControllableTitle.text = m_MissingRefKey;

            m_AssigningCover.gameObject.SetActive(false);
            m_PortNumberCover.gameObject.SetActive(true);
            m_ControllableCover.gameObject.SetActive(true);
        }

        public void Clear()
        {
            ClearControllableListener();

            // Hides all three covers, so the row looks unassigned.
            m_ControllableTitle.text = "";
            m_AssigningCover.gameObject.SetActive(false);
            m_PortNumberCover.gameObject.SetActive(false);
            m_ControllableCover.gameObject.SetActive(false);
        }

        public void SetIndex(UInt32 index)
        {
            // The same index is written to both the cover text and the port number text, so the
            // row shows one number whichever cover is visible.
            m_PortNumberCoverText.text = index.ToString();
            m_PortNumber.text = index.ToString();
            m_PortLabel.text = m_PortLocKey;
            foreach (Tooltip t in m_Tooltips)
            {
                // Every tooltip gets the index formatted into the localized strings; for example,
                // a title of "Port {0}" with index 3 becomes "Port 3".
                t.title = string.Format((string)m_TooltipTitle, index);
                t.description = string.Format((string)m_TooltipDescr, index);
            }
        }

        public void SetListening()
        {
            m_AssigningCover.gameObject.SetActive(true);
        }

        public void StopListening()
        {
            m_AssigningCover.gameObject.SetActive(false);
        }

        public void SetDisabled()
        {
            clearButton.interactable = false;
            assignButton.interactable = false;
        }

        public void SetEnabled()
        {
            clearButton.interactable = true;
            assignButton.interactable = true;
        }

        private void ClearControllableListener()
        {
            // Does nothing when no title is bound. Otherwise it removes the stored delegate from
            // the stored property.
            if (m_TitleProperty.TryGetValue(out (Property<string> property, Property<string>.ValueChangeDelegate callback) pair))
            {
                pair.property.OnValueChanged -= pair.callback;
            }
        }

        #endregion // API
    }
}
