/*
 * Shows a microcontroller's ports through a fixed set of field widgets, one page at a time, and
 * edits the robot's port links from them. UpdateData sets the page state and part, then Refresh
 * maps each field to a port number, hides fields past the port count and shows each linked part's
 * name. Assigning broadcasts a port-selection command whose callbacks set the link inside a build
 * edit; clearing removes it the same way. Both raise OnPortChange, and paging raises
 * RecordPageChange.
 */
using System;
using System.Collections.Generic;
using Algebraic;
using BeauCast;
using BeauUtil;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    /// <summary>
    /// A microcontroller's ports, a page at a time: which controllable part each port is linked to,
    /// with a button to pick a part for a port and one to clear it.
    /// </summary>
    public class PortAssignmentUI : MonoBehaviour
    {
        #region Inspector

        [SerializeField] private PortFieldUI[] m_Fields = null;
        [SerializeField] private int m_PortCount = 8;
        [SerializeField] private Button m_PrevPageButton = null;
        [SerializeField] private Button m_NextPageButton = null;
        [SerializeField] private TMP_Text m_PageLabel = null;

        #endregion // Inspector

        private PortAssignmentData m_Data;
        private Part m_MicroController;
        private Messenger m_Messenger;
        private readonly List<Action<QuickOption<VRHandBase>>> m_AssignHandlers = new List<Action<QuickOption<VRHandBase>>>();
        private readonly List<UnityEngine.Events.UnityAction> m_ClearHandlers = new List<UnityEngine.Events.UnityAction>();

        public event Action<PortAssignmentData> OnPortChange;
        public event Action<int> RecordPageChange;

        private int pageCount
        {
            // Ceiling of ports over fields, at least 1: 8 ports on 3 fields gives (8+2)/3 = 3
            // pages, and no fields counts as one page.
            get { return m_Fields.Length > 0 ? Mathf.Max(1, (m_PortCount + m_Fields.Length - 1) / m_Fields.Length) : 1; }
        }

        private void Awake()
        {
            m_Messenger = Messenger.Require(this);

            for (int i = 0; i < m_Fields.Length; i++)
            {
                // Copies the loop index so each closure keeps its own field; capturing i directly
                // would give every handler the final value.
                int fieldIndex = i;
                Action<QuickOption<VRHandBase>> assign = (hand) => OnAssignClicked(fieldIndex, hand);
                UnityEngine.Events.UnityAction clear = () => OnClearClicked(fieldIndex);
                m_Fields[i].assignButton.onClickWithHand += assign;
                m_Fields[i].clearButton.onClick.AddListener(clear);
                m_AssignHandlers.Add(assign);
                m_ClearHandlers.Add(clear);
            }

            // SetPage clamps the step, so pressing past either end changes nothing.
            if (m_PrevPageButton != null)
                m_PrevPageButton.onClick.AddListener(() => SetPage(m_Data.PageNumber - 1));
            if (m_NextPageButton != null)
                m_NextPageButton.onClick.AddListener(() => SetPage(m_Data.PageNumber + 1));
        }

        /// <summary>
        /// Shows the ports of the given microcontroller.
        /// </summary>
        public void UpdateData(PortAssignmentData inData, Part inMicroController)
        {
            m_Data = inData;
            m_MicroController = inMicroController;
            // Clamps a saved page that may exceed the current page count, e.g. page 5 with 3 pages
            // becomes 2.
            m_Data.PageNumber = Mathf.Clamp(m_Data.PageNumber, 0, pageCount - 1);
            Refresh();
        }

        private void SetPage(int inPage)
        {
            int page = Mathf.Clamp(inPage, 0, pageCount - 1);
            // Returning on an unchanged page keeps RecordPageChange from firing for clamped clicks
            // at either end.
            if (page == m_Data.PageNumber)
                return;

            m_Data.PageNumber = page;
            RecordPageChange?.Invoke(page);
            Refresh();
        }

        private uint GetPort(int inFieldIndex)
        {
            // Ports are 1-based: with 3 fields, field index 1 on page index 2 is port 2*3+1+1 = 8.
            return (uint) (m_Data.PageNumber * m_Fields.Length + inFieldIndex + 1);
        }

        private void Refresh()
        {
            if (m_PageLabel != null)
                m_PageLabel.text = string.Format("{0}/{1}", m_Data.PageNumber + 1, pageCount);
            if (m_PrevPageButton != null)
                m_PrevPageButton.interactable = m_Data.PageNumber > 0;
            if (m_NextPageButton != null)
                m_NextPageButton.interactable = m_Data.PageNumber < pageCount - 1;

            // links stays null if the robot has no link table for this part, and each field then
            // shows as empty.
            IReadOnlyDictionary<uint, uint> links = null;
            Robot robot = m_MicroController != null ? m_MicroController.robot : null;
            if (robot != null)
                robot.TryGetPartLink(m_MicroController.runtimeId, out links);

            for (int i = 0; i < m_Fields.Length; i++)
            {
                PortFieldUI field = m_Fields[i];
                uint port = GetPort(i);
                // The last page can have more fields than ports left: 8 ports on 3 fields leaves
                // field index 2 of page index 2 (port 9) hidden.
                bool exists = port <= m_PortCount;
                field.gameObject.SetActive(exists);
                if (!exists)
                    continue;

                field.SetIndex(port);
                // Without a robot the port can't be linked, so it is shown empty and disabled.
                if (robot == null)
                {
                    field.Clear();
                    field.SetDisabled();
                    continue;
                }

                field.SetEnabled();
                if (links != null && links.TryGetValue(port, out uint destId))
                {
                    Part dest = Singleton<RobotManager>.I.FindPart(destId, false);
                    // A link whose part is not found, or has no name property, is shown as a
                    // broken reference rather than cleared.
                    Property<string> name = dest != null && dest.properties != null ? dest.properties.Get<string>("name") : null;
                    if (name != null)
                        field.SetControllableTitle(name);
                    else
                        field.SetAsBrokenReference();
                }
                else
                {
                    field.Clear();
                }
            }
        }

        private void OnAssignClicked(int inFieldIndex, QuickOption<VRHandBase> inHand)
        {
            if (m_MicroController == null || m_MicroController.robot == null)
                return;

            // The part and port are captured now so the callbacks link them even if UpdateData or
            // paging changes the panel's state before a part is picked.
            Part microController = m_MicroController;
            uint port = GetPort(inFieldIndex);

            Messenger.Root.Broadcast(PortAssignmentManager.Message.CMD_StartPortSelection,
                new PortAssignmentManager.PortSelectionMessageData((part) =>
                {
                    RobotManager manager = Singleton<RobotManager>.I;
                    manager.TryPrepareBuildEdit();
                    microController.robot.SetPartLink(microController.runtimeId, port, part.runtimeId);
                    manager.TryCommitBuildEdit();
                    Refresh();
                    OnPortChange?.Invoke(m_Data);
                }, () =>
                {
                    // The cancel path only ends this field's listening state; any existing link is
                    // left as it was.
                    m_Fields[inFieldIndex].StopListening();
                    Refresh();
                }, microController.runtimeId, inHand));
            // after the broadcast, which ends another port's pick and refreshes every port
            m_Fields[inFieldIndex].SetListening();
        }

        private void OnClearClicked(int inFieldIndex)
        {
            if (m_MicroController == null || m_MicroController.robot == null)
                return;

            uint port = GetPort(inFieldIndex);
            // Clearing an unlinked port returns early, so no build edit is opened and OnPortChange
            // is not raised.
            if (!m_MicroController.robot.TryGetPartLink(m_MicroController.runtimeId, out var links) || !links.ContainsKey(port))
                return;

            RobotManager manager = Singleton<RobotManager>.I;
            manager.TryPrepareBuildEdit();
            m_MicroController.robot.RemovePartLink(m_MicroController.runtimeId, port);
            manager.TryCommitBuildEdit();

            Refresh();
            OnPortChange?.Invoke(m_Data);
        }
    }
}
