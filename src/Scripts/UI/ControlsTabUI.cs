/*
 * Wires the controls tab to the transmitter manager. Selection changes in the list drive
 * TransmitterUI, and the category popup adds transmitters. An undo message reopens the tab and
 * restores the earlier selection. Listeners are registered once in Awake, while the list is
 * enabled and disabled together with this object.
 */
using BeauUtil;
using System.Collections.Generic;
using UnityEngine;
using BeauCast;
using Lorbetor.Editor;

namespace Lorbetor {
    public class ControlsTabUI : MonoBehaviour {
        [SerializeField] private BadgedToggleItem m_Toggle;
        [SerializeField] private TransmitterListUI m_TransmittersListUI;
        [SerializeField] private TransmitterCategoryListPopUp m_CategoryPopUp;
        [SerializeField] private TransmitterUI m_TransmitterUI;

        private TransmitterManager m_Manager;

        private void Awake() {
            m_Manager = Singleton<RobotManager>.I.transmitterManager;

            // The popup asks the manager whether each category is available.
            m_CategoryPopUp.validateItemCallback = ValidateCategory;

            m_CategoryPopUp.onSelectItem += OnAddCategoryClicked;
            m_TransmittersListUI.onSelectionChanged += OnTransmitterSelectionChanged;

            m_TransmitterUI.Init();

            Messenger.Require(this).Register<TransmitterManager.Message.UndoArgs>(TransmitterManager.Message.Undo, OnControlsUndo);
        }

        /// <summary>
        /// On each enable, the UI is synced to the manager's current selection.
        /// </summary>
        private void OnEnable() {
            var transmitter = m_Manager.selection.transmitter;
            m_TransmittersListUI.Enable();
            m_TransmitterUI.SetTransmitter(transmitter);
        }

        private void OnDisable() {
            m_TransmittersListUI.Disable();
        }

        private void OnTransmitterSelectionChanged(IReadOnlyList<Transmitter> inTransmitters) {
            // Only the first selected transmitter is shown; an empty selection shows null.
            Transmitter transmitter =
                (inTransmitters.Count == 0 ? null : inTransmitters[0]);
            m_TransmitterUI.SetTransmitter(transmitter);
        }    

        private bool ValidateCategory(TransmitterCategory inCategory) {
            return m_Manager.IsTransmitterAvailable(inCategory);
        }

        private void OnAddCategoryClicked(TransmitterCategory inCategory) {
            // AddTransmitter can return null, in which case nothing is selected or marked.
            Transmitter transmitter = m_Manager.AddTransmitter(inCategory);
            if (transmitter != null) {
                m_Manager.selection.Set(transmitter, null);
                transmitter.MarkPlayerModified();
            }
        }

        /// <summary>
        /// Without a toggle, the GameObject is shown or hidden directly. With a toggle, only isOn
        /// is set.
        /// </summary>
        public void SetVisible(bool inVisible) {
            if (m_Toggle == null)
            {
                this.gameObject.SetActive(inVisible);
            }
            else
            {
                m_Toggle.selectable.isOn = inVisible;
            }
        }

        private void OnControlsUndo(TransmitterManager.Message.UndoArgs inArgs) {
            // The tab is made visible before the selection is restored.
            SetVisible(true);

            // select the previously selected transmitter
            m_TransmitterUI.SetSelection(inArgs.inputCode, inArgs.runtimeIds);
        }

    }

}
