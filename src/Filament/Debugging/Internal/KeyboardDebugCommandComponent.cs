/*
 * Runs typed debug console commands from a keyboard field. Both the submit button and the end of
 * an edit reach OnSubmitCommand, which does nothing while the panel is closed. Otherwise it logs
 * and parses the text, runs the named Command with its arguments and clears the field. GetCommand
 * splits the line, expands aliases and fills the shared argument list.
 */
using UnityEngine.UI;
using UnityEngine;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Lorbetor;
using System.Text;
using System.Collections;

namespace Filament.Debugging.Internal
{
    public sealed class KeyboardDebugCommandComponent : ConsoleComponent
    {
        [SerializeField] private KeyboardField m_InputField = null;
        [SerializeField] private Button m_SubmitButton = null;

        /// <summary>
        /// Splits on a space only when an even number of double quotes follows it, so quoted spaces
        /// survive: say "hello world" 2 gives say, "hello world" and 2.
        /// </summary>
        private static readonly Regex SPLIT_REGEX = new Regex(" (?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)");

        /// <summary>
        /// Reused across submissions; GetCommand clears and refills it, so it holds only the latest
        /// arguments.
        /// </summary>
        private List<string> m_CachedArgs;

        public override void Initialize(DebugConsole inConsole)
        {
            base.Initialize(inConsole);
            m_InputField.onEdited.AddListener(OnEndEdit);
            m_SubmitButton.onClick.AddListener(OnSubmitCommand);
        }

        public override bool StartOpen()
        {
            return true;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
        }

        protected override void OnOpen()
        {
            base.OnOpen();
            m_InputField.OpenKeyboard();
        }

        protected override void OnClose()
        {
            base.OnClose();
        }

        private void OnSubmitCommand()
        {
            if (!base.IsOpen)
                return;

            ExecuteCommand();
            m_InputField.text = string.Empty;
            // In Steam mode the keyboard is reopened after submitting so the next command can be
            // typed straight away.
            if (Platform.mode == PlatformMode.Steam)
                m_InputField.OpenKeyboard();
        }

        private void ExecuteCommand()
        {
            Debug.Log("> " + m_InputField.text);
            string command = GetCommand(m_InputField.text, ref m_CachedArgs);
            if (command != null)
            {
                Command cmd = Command.GetCommand(command);
                if (cmd != null)
                    cmd.Execute(m_CachedArgs);
                else
                    Debug.LogWarning("[Command] Command with alias " + command + " does not exist.");
            }
        }

        private void OnEndEdit(KeyboardField inField)
        {
            // StartCoroutine runs ExecuteCoroutine up to its first yield at once, so the
            // submission happens within this call.
            StartCoroutine(ExecuteCoroutine());
        }

        private IEnumerator ExecuteCoroutine()
        {
            OnSubmitCommand();
            yield break;
        }

        // Returns the command as the first arg, and sets the arg strings as the others in the out list
        public static string GetCommand(string inText, ref List<string> ioArgs)
        {
            if (ioArgs == null)
            {
                ioArgs = new List<string>();
            }
            else
            {
                ioArgs.Clear();
            }

            if (string.IsNullOrEmpty(inText))
                return null;

            string[] args = SPLIT_REGEX.Split(inText);
            if (args.Length < 1)
                return null;

            // Quotes are stripped from the first token before the alias lookup, which still sees
            // its original casing.
            string original = args[0].Replace("\"", string.Empty);
            string alias;
            // An aliased name is replaced by its alias text and the rebuilt line parsed again, so
            // an alias can supply leading arguments.
            if (DefaultCommands.GetAlias(original, out alias))
            {
                StringBuilder builder = new StringBuilder();
                builder.Append(alias);
                for (int i = 1; i < args.Length; ++i)
                {
                    builder.Append(" ").Append(args[i]);
                }
                return GetCommand(builder.ToString(), ref ioArgs);
            }

            for (int i = 1; i < args.Length; ++i)
            {
                ioArgs.Add(args[i].Replace("\"", string.Empty));
            }
            // Only the command name is lowercased; arguments keep their case.
            return original.ToLowerInvariant();
        }
    }
}
