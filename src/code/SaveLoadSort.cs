/*
 * Sort option control: when its toggle value turns true, it copies its own label into the shared
 * selected label and broadcasts its sort method on the root messenger; false does nothing.
 */
using static Lorbetor.FileBrowser;
using System;
using TMPro;
using UnityEngine;

namespace Lorbetor {
    public class SaveLoadSort : MonoBehaviour {
        [SerializeField] private TextMeshProUGUI m_selectionText  = null;
        [SerializeField] private TextMeshProUGUI m_selectedText  = null;
        [SerializeField] private SortMethod m_method;

        public void SetText(bool inValue) {
            if (inValue) {
                m_selectedText.text = m_selectionText.text;
                BeauCast.Messenger.Root.Broadcast<SortMethod>(RobotSaveLoadUI.Message.Sort, m_method);
            }
        }
    }
}
