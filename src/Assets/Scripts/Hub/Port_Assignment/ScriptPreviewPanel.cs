/*
 * Shows a script file's name and text in a panel driven by three immediate messages: open, hide,
 * and preview a path. Preview stores the path, and Reload reads the file from disk each time the
 * panel opens or the path changes, so changes on disk show the next time it opens. The panel
 * starts hidden.
 */
using System.IO;
using BeauCast;
using TMPro;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// Shows the text of the script assigned to a microcontroller.
    /// </summary>
    public class ScriptPreviewPanel : MonoBehaviour
    {
        static public class Message
        {
            static public readonly MsgType CMD_HidePreviewPanel = MsgType.Declare("ScriptPreviewPanel.CMD_HidePreviewPanel").Immediate();
            static public readonly MsgType CMD_OpenPanel = MsgType.Declare("ScriptPreviewPanel.CMD_OpenPanel").Immediate();
            static public readonly MsgType<string> CMD_PreviewFile = MsgType.Declare<string>("ScriptPreviewPanel.CMD_PreviewFile").Immediate();
        }

        [SerializeField] private GameObject m_Panel = null;
        [SerializeField] private TMP_Text m_FileNameText = null;
        [SerializeField] private TMP_Text m_ContentsText = null;
        [SerializeField] private int m_MaxCharacters = 20000;

        private string m_PreviewPath;

        private void Awake()
        {
            Messenger.Require(this)
                .Register(Message.CMD_HidePreviewPanel, Hide)
                .Register(Message.CMD_OpenPanel, Open)
                .Register<string>(Message.CMD_PreviewFile, Preview);

            if (m_Panel != null)
                m_Panel.SetActive(false);
        }

        private void Open()
        {
            if (m_Panel != null)
                m_Panel.SetActive(true);
            Reload();
        }

        private void Hide()
        {
            if (m_Panel != null)
                m_Panel.SetActive(false);
        }

        /// <summary>
        /// Preview does not show the panel; CMD_OpenPanel is needed for that.
        /// </summary>
        private void Preview(string inPath)
        {
            m_PreviewPath = inPath;
            Reload();
        }

        private void Reload()
        {
            string text = string.Empty;
            // A null, empty or missing path gives empty contents instead of a read error, though a
            // missing file's name is still shown.
            if (!string.IsNullOrEmpty(m_PreviewPath) && File.Exists(m_PreviewPath))
            {
                text = File.ReadAllText(m_PreviewPath);
                // Text beyond m_MaxCharacters is cut off: a 25000-character file shows its first
                // 20000.
                if (text.Length > m_MaxCharacters)
                    text = text.Substring(0, m_MaxCharacters);
            }

            if (m_FileNameText != null)
                m_FileNameText.text = string.IsNullOrEmpty(m_PreviewPath) ? string.Empty : Path.GetFileName(m_PreviewPath);
            if (m_ContentsText != null)
                m_ContentsText.text = text;
        }
    }
}
