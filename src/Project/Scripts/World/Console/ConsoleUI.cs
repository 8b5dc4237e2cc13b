/*
 * Shows console output in a scrolling text field. Print and Error messages arrive through the
 * messenger and are held in a bounded queue. A routine drains that queue into the text, colours
 * errors and trims the result to a line limit. The filter setters rebuild the view from the
 * ConsoleInfo history, while ClearData wipes both the history and the view. The component also
 * keeps an error counter, can pause on error, copies selected text on right-click and forwards the
 * input field to the scripting runtime.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Collections;
using BeauRoutine;
using TMPro;
using BeauCast;
using System;
using UpdateDispatching;

using UC = Combinators.C;

namespace Lorbetor
{
    public class ConsoleUI : MonoBehaviour, ILateUpdateHandler
    {
        /// <summary>
        /// Message types for this console: Print and Error carry the text, while Deselect and
        /// ClearConsoleData carry nothing.
        /// </summary>
        public static class Msg
        {
            static public readonly MsgType Deselect 
                = MsgType.Declare("ConsoleUI.Deselect")
                .Immediate()
                .Force();
            static public readonly MsgType<string> PrintToConsole 
                = MsgType.Declare<String>("ConsoleUI.PrintToConsole")
                .Queue()
                .Force();
            static public readonly MsgType<string> ErrorToConsole 
                = MsgType.Declare<String>("ConsoleUI.ErrorToConsole")
                .Queue()
                .Force();
            static public readonly MsgType ClearConsoleData 
                = MsgType.Declare("ConsoleUI.ClearConsoleData")
                .Immediate()
                .Force();
        }

        [SerializeField] private TMP_InputField m_Text;
        [SerializeField] private TMP_InputField m_InputText;
        /// <summary>
        /// Seconds the output routine waits after each flush, so messages that arrive in that time
        /// are batched into the next flush.
        /// </summary>
        [SerializeField] private float m_InterLogDelay = 0.1f;
        /// <summary>
        /// Used twice: as the maximum number of queued entries in ToConsole and as the maximum
        /// number of displayed lines in GetLineLimitedString.
        /// </summary>
        [SerializeField] private int m_LineLimit = 500;
        [SerializeField] private ScrollRectWithOutClickAndDrag m_ScrollRect;
        [SerializeField] private TextMeshProUGUI m_ErrorCounter;
        [SerializeField] private GameObject m_ErrorIcon;
        [SerializeField] private GameObject m_RightClickMenu;
        [SerializeField] private RightClickCopy m_RightClickCopy;
        [SerializeField] private GameObject m_PauseHeader;

        [SerializeField] private Toggle m_Toggle;

        private string m_ColorPrefix = "<#ff0000>";
        private string m_ColorSuffix = "</color>";
        
        [NonSerialized] private UpdateContract m_UpdateContract;
        private Messenger m_Messenger;

        /// <summary>
        /// Counts every error received since the last ClearData, including errors hidden by the
        /// error filter.
        /// </summary>
        private int m_NumberOfErrors = 0;

        private bool m_IsSelectingText = false;
        private int m_SelectionStart = 0;
        private int m_SelectionLength = 0;
        private bool m_ShowPrintStatements = true;
        private bool m_ShowErrorStatements = true;
        private bool m_ClearOnPlay = true;
        private bool m_PauseOnError = false;

        private StringBuilder m_TempStringBuilder = new StringBuilder();
        /// <summary>
        /// Entries that have been received but not yet written to the text field; ToConsole fills
        /// it and TextOutputLoop drains it.
        /// </summary>
        private Queue<(ConsoleInfo.MsgType, string)> m_MessageBuffer = new Queue<(ConsoleInfo.MsgType, string)>();

        private void Awake()
        {
            m_Messenger = Messenger.Require(this)
                .Register<String>(Msg.PrintToConsole, PrintToConsole)
                .Register<String>(Msg.ErrorToConsole, ErrorToConsole)
                .Register(Msg.ClearConsoleData, ClearData)
                .Register<bool>(Playspace.Message.LiveModeChanged, ClearOnPlay);

            // Only have on start called when starting up
            this.gameObject.SetActive(false);
            this.gameObject.SetActive(true);

            // The "Cleared" entry is queued and then dropped at once, because ClearData empties
            // the queue and resets the counter, so the view starts empty.
            PrintToConsole("Cleared");
            ClearData();

            this.gameObject.SetActive(false);
            
            BeauRoutine.Routine.Start(this, TextOutputLoop());

            // Each submitted line goes to the scripting runtime with a newline appended, and the
            // field is emptied for the next line.
            m_InputText.onSubmit.AddListener(delegate (string input) {
                robocode.ScriptingRuntime.I.WriteInput(input + "\n");
                m_InputText.text = "";
            });
        }

        private void ClearOnPlay(bool inLive)
        {
            // The console clears only on entering live mode, not on leaving it, and only while
            // clear-on-play is set.
            if (inLive && m_ClearOnPlay)
            {
                ClearData();
            }
        }

        private void PrintToConsole(String inText)
        {
            ToConsole(ConsoleInfo.MsgType.Print, inText);
        }

        private void ErrorToConsole(String inText)
        {
            ToConsole(ConsoleInfo.MsgType.Error, inText);
            // The counter rises when the error is received, before the routine writes it out, and
            // it rises even when errors are hidden.
            SetErrorCounter(m_NumberOfErrors + 1);

            // When pausing on error, the assigned toggle is switched on here; TextOutputLoop
            // separately calls PauseOnError once it flushes the error.
            if (m_PauseOnError && m_Toggle != null)
            {
                m_Toggle.isOn = true;
            }
        }

        private void ToConsole(ConsoleInfo.MsgType inTyp, String inText)
        {
            m_MessageBuffer.Enqueue((inTyp, inText));
            // Keeps at most m_LineLimit entries by dropping the oldest: with the default of 500,
            // the 501st entry pushes out the first.
            if (m_MessageBuffer.Count > m_LineLimit)
            {
                m_MessageBuffer.Dequeue();
            }
        }

        private bool ShouldShowType(ConsoleInfo.MsgType typ)
        {
            switch (typ)
            {
                case ConsoleInfo.MsgType.Print:
                    return m_ShowPrintStatements;
                case ConsoleInfo.MsgType.Error:
                    return m_ShowErrorStatements;
                default:
                    // Unknown types are never shown.
                    return false;
            }
        }

        /// <summary>
        /// Only errors get a colour prefix; an empty option means the text is written without
        /// colour.
        /// </summary>
        private Algebraic.QuickOption<string> GetColorPrefix(ConsoleInfo.MsgType typ) {
            switch (typ)
            {
                case ConsoleInfo.MsgType.Print:
                    return default(Algebraic.QuickOption<string>);
                case ConsoleInfo.MsgType.Error:
                    return new Algebraic.QuickOption<string>(this.m_ColorPrefix);
                default:
                    return default(Algebraic.QuickOption<string>);
            }
        }

        /// <summary>
        /// Runs for the life of the component. It checks the queue every frame, and when entries
        /// are waiting it appends every entry that passes the filters to the current text, trims
        /// and scrolls, then waits m_InterLogDelay before checking again.
        /// </summary>
        IEnumerator TextOutputLoop()
        {
            // Infinite loop
            while (true)
            {
                yield return null;

                // Only output if we have all the elements we need
                if (m_MessageBuffer.Count > 0)
                {
                    int numErrors = 0;

                    // Starting from the existing text puts new entries after what is already
                    // shown; the length check below avoids a leading newline when the field was
                    // empty.
                    this.m_TempStringBuilder.Append(this.m_Text.text);
                    (ConsoleInfo.MsgType, string) entry = default;
                    while (UC.TryDequeue(this.m_MessageBuffer, ref entry))
                    {
                        var (typ, text) = entry;
                        if (ShouldShowType(typ))
                        {
                            if (this.m_TempStringBuilder.Length != 0) {
                                this.m_TempStringBuilder.Append('\n');
                            }
                            if (this.GetColorPrefix(typ).TryGetValue(out var prefix)) 
                            {
                                this.m_TempStringBuilder.Append(prefix).Append(text).Append(this.m_ColorSuffix);
                            }
                            else 
                            {
                                this.m_TempStringBuilder.Append(text);
                            }
                        }

                        // Errors are counted whether or not they are shown, so a hidden error can
                        // still trigger the pause.
                        if (typ == ConsoleInfo.MsgType.Error){
                            numErrors++;
                        }
                    }

                    // Trimming keeps the field to the last m_LineLimit lines; the builder is
                    // cleared afterwards so the next flush starts empty.
                    this.m_Text.text = this.GetLineLimitedString(this.m_TempStringBuilder).ToString();
                    this.m_TempStringBuilder.Clear();

                    this.m_ScrollRect.normalizedPosition = new Vector2(0, 0);
                    if (m_PauseOnError && numErrors > 0) {
                        PauseOnError();
                    }
                    // The routine waits only after a flush; an empty queue is checked again on the
                    // next frame.
                    yield return Routine.WaitSeconds(m_InterLogDelay);
                }
            }
        }

        /// <summary>
        /// Scans backwards from the second-to-last character, so a trailing newline is not counted,
        /// and records the position just after the m_LineLimit-th newline from the end. Everything
        /// before that position is removed from the builder in place. With a limit of 2 and
        /// "a\nb\nc", the newlines are found at 3 and then 1, the second sets break_start to 2, and
        /// "b\nc" remains. Text with fewer newlines than the limit is returned unchanged.
        /// </summary>
        StringBuilder GetLineLimitedString(StringBuilder builder) {
            var numLines = 0;
            var break_start = -1;
            for (int i = builder.Length - 2; i >= 0; --i) {
                if (builder[i] == '\n') {
                    numLines++;
                    if (m_LineLimit == numLines) {
                        break_start = i + 1;
                    }
                }
            }
            if (break_start > 0) { // if we found an early line
                return builder.Remove(0, break_start);
            } else {
                return builder;
            }
        }

        private void OnEnable() {
            m_ScrollRect.normalizedPosition = new Vector2(0, 0);
            m_UpdateContract.TryRegisterLateUpdate(this);
        }
        private void OnDisable()
        {
            m_UpdateContract.TryDeregisterLateUpdate(this);
        }

        /// <summary>
        /// A right-click while text is selected opens the copy menu at the mouse position.
        /// </summary>
        public void OnLateUpdate() {
            if(m_IsSelectingText && Input.GetMouseButtonDown(1))
            {
                if(m_RightClickMenu != null)
                {
                    m_RightClickMenu.transform.position = Input.mousePosition;
                    m_RightClickMenu.SetActive(true);
                }
            }
        }

        IEnumerator MoveTextEnd_NextFrame()
        {
            yield return 0; // delay 1 frame to prevent clicking events selecting text
            m_Text.MoveTextEnd(false); // parameter: shift selection (true or false)
        }

        /// <summary>
        /// Clears the shared ConsoleInfo history, the error counter and the view; after this,
        /// messages hidden by the filters can no longer be brought back.
        /// </summary>
        public void ClearData()
        {
            Debug.Log($"[ConsoleUI] Cleared Console Data");
            ConsoleInfo.Clear();
            SetErrorCounter(0);
            ClearConsole();
        }

        /// <summary>
        /// Clears only what is shown and what is pending, and leaves the ConsoleInfo history for
        /// Refresh to rebuild from.
        /// </summary>
        public void ClearConsole()
        {
            m_IsSelectingText = false;
            m_Text.text = "";
            m_ScrollRect.normalizedPosition = new Vector2(0, 1);
            m_MessageBuffer.Clear();
            // Forces a layout pass so the emptied text and the new scroll position take effect at
            // once.
            Canvas.ForceUpdateCanvases();
        }

        private void SetErrorCounter(int inValue)
        {
            m_NumberOfErrors = inValue;
            // Above 999 the label shows "999+" and returns before the icon logic, so the icon
            // keeps its current state.
            if(m_NumberOfErrors > 999)
            {
                m_ErrorCounter.text = "999+";   
                return;
            }
            else
            {
                m_ErrorCounter.text = $"{inValue}";
            }

            // The icon is shown only while the count is positive, and it is switched only when its
            // state has to change.
            if(m_NumberOfErrors <= 0 && m_ErrorIcon.activeSelf)
            {
                m_ErrorIcon.SetActive(false);
            }
            else if (m_NumberOfErrors > 0 && !m_ErrorIcon.activeSelf)
            {
                m_ErrorIcon.SetActive(true);
            }
        }

        public void SetShowPrint(bool inValue) {
            m_ShowPrintStatements = inValue;
            Refresh();
        }

        public void SetShowError(bool inValue) {
            m_ShowErrorStatements = inValue;
            Refresh();
        }

        /// <summary>
        /// Rebuilds the whole text from the ConsoleInfo history using the current filters, and
        /// leaves the error counter unchanged. ConsoleInfo records each message before broadcasting
        /// it, so queued entries that ClearConsole drops still appear here when they were sent
        /// through ConsoleInfo.
        /// </summary>
        private void Refresh()
        {
            ClearConsole();

            foreach (var (typ, text) in ConsoleInfo.GetMessages())
            {
                switch (typ)
                {
                    case ConsoleInfo.MsgType.Print:
                        if (m_ShowPrintStatements) {
                            m_TempStringBuilder.AppendLine(text);
                        }
                        break;
                    case ConsoleInfo.MsgType.Error:
                        if (m_ShowErrorStatements) {
                            // Errors get the same colour wrap as in the output routine. AppendLine
                            // leaves a trailing newline, which GetLineLimitedString skips when
                            // counting lines.
                            m_TempStringBuilder.Append(m_ColorPrefix).Append(text).AppendLine(m_ColorSuffix);
                        }
                        break;
                }
            }
            m_Text.text = this.GetLineLimitedString(m_TempStringBuilder).ToString();
            m_TempStringBuilder.Clear();

            m_ScrollRect.normalizedPosition = new Vector2(0, 0);
            Canvas.ForceUpdateCanvases();
        }

        private void CopySelectedText()
        {
            // Unity's TextEditor is used to put the selected substring on the system clipboard.
            TextEditor editor = new TextEditor();
            editor.text = m_Text.text.Substring(m_SelectionStart, m_SelectionLength);
            editor.SelectAll();
            editor.Copy();
        }

        public void OnDeselect()
        {
            // The selection can run in either direction, so the start is the smaller end and the
            // length is the distance between the ends: anchor 10 and focus 4 give start 4 and
            // length 6.
            if(m_RightClickCopy.IsHighlighted)
            {
                m_SelectionStart = Math.Min(m_Text.selectionStringFocusPosition, m_Text.selectionStringAnchorPosition);
                m_SelectionLength = Math.Abs(m_Text.selectionStringAnchorPosition - m_Text.selectionStringFocusPosition);
                CopySelectedText();
            }

            // Whether or not a copy was made, the selection state is reset and the copy menu is
            // hidden.
            m_IsSelectingText = false;
            Routine.Start(MoveTextEnd_NextFrame()); 
            m_RightClickCopy.IsHighlighted = false;
            m_RightClickMenu.SetActive(false);
        }

        public void OnSelect()
        {
            m_IsSelectingText = true;
            m_Text.ActivateInputField();
            Messenger.Root.Broadcast(Msg.Deselect);
        }

        public void SetPauseOnError(bool inValue)
        {
            Debug.Log($"[ConsoleUI] Set m_PauseOnError to: {inValue}");
            m_PauseOnError = inValue;
        }

        /// <summary>
        /// Broadcasts a hard pause and shows the pause header; UnPause reverses both.
        /// </summary>
        private void PauseOnError()
        {
            Canvas.ForceUpdateCanvases(); // Update scroll view
            m_Messenger.Broadcast(Playspace.Message.SetHardPause, true);

            m_PauseHeader.gameObject.SetActive(true);
        }

        public void SetClearOnPlay(bool inValue)
        {
            Debug.Log($"[ConsoleUI] Set m_ClearOnPlay to: {inValue}");
            m_ClearOnPlay = inValue;
        }

        public void UnPause()
        {
            m_Messenger.Broadcast(Playspace.Message.SetHardPause, false);
            m_PauseHeader.gameObject.SetActive(false);
        }
    }
}
