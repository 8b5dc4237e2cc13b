/*
 * Shows script-controlled text on whichever of a Unity UI Text, a TextMesh and a TextMeshPro are
 * attached, writing the same string to every one present. SetText is the only path that changes
 * the tracked current text and raises the text-changed trigger. CacheRefs and OnPostRestore write
 * to the components directly, without going through SetText. The text returns to the initial text
 * on initialization and when execution stops.
 */
using System;
using RuleScript;
using RuleScript.Data;
using RuleScript.Global;
using RuleScript.Runtime;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor.Scripting
{
    [RSComponent("text-renderer")]
    [AddComponentMenu("Scripting/Rendering/RS Text Renderer")]
    public sealed class RSTextRenderer : RSRenderer
    {
        /// <summary>
        /// Hides the base Triggers class inside this type; the color, alpha and visibility triggers
        /// are still reached as RSRenderer.Triggers.
        /// </summary>
        static public new class Triggers
        {
            [RSTrigger("text-renderer:on-text-changed", Name = "Rendering/Text Renderer/On Text Changed", Description = "Triggers when the currently displayed text changes", ParameterType = typeof(string), ParameterName = "Text")]
            public readonly static RSTriggerId OnTextChanged;

        }

        #region Inspector

        [Header("Initial Settings")]

        [SerializeField]
        [Tooltip("The initial text to display")]
        private string m_InitialText = string.Empty;

        [Header("Text Renderer")]

        [SerializeField]
        [Tooltip("The Unity UI text object to update")]
        private Text m_UIText = null;

        [SerializeField]
        [Tooltip("The world TextMesh object to update")]
        private TextMesh m_TextMesh = null;

        [SerializeField]
        [Tooltip("The TextMesh Pro object to update")]
        private TextMeshPro m_TextMeshPro = null;

        #endregion // Inspector

        /// <summary>
        /// Starts as null, so the first SetText with any non-null string, including an empty
        /// initial text, applies it and raises the trigger.
        /// </summary>
        [NonSerialized, RSPersistField] private string m_CurrentText;

        #region Overrides

        public override void OnInitialized()
        {
            base.OnInitialized();

            // Runs after the base reset, so the text is set on top of the restored color state.
            SetText(m_InitialText);
        }

        public override void StopExecuting()
        {
            // Restores the initial text through SetText, so an actual change raises the
            // text-changed trigger.
            SetText(m_InitialText);

            base.StopExecuting();
        }

        protected override void CacheRefs()
        {
            base.CacheRefs();

            RSUtils.CacheComponentRef(this, ref m_UIText);
            RSUtils.CacheComponentRef(this, ref m_TextMesh);
            RSUtils.CacheComponentRef(this, ref m_TextMeshPro);

            // Puts the initial text on the components as soon as references are cached, without
            // touching m_CurrentText or firing a trigger.
            if (m_UIText)
                m_UIText.text = m_InitialText;

            if (m_TextMesh)
                m_TextMesh.text = m_InitialText;

            if (m_TextMeshPro)
                m_TextMeshPro.text = m_InitialText;
        }

        public override void OnPostRestore(IScriptContext inContext)
        {
            base.OnPostRestore(inContext);
            // Uses ApplyText rather than SetText because m_CurrentText already holds the restored
            // value, so SetText's equality check would skip the write. No trigger fires.
            ApplyText(m_CurrentText);
        }

        #endregion // Overrides

        #region Internal

        /// <summary>
        /// Each of the three targets is optional. Absent ones are skipped, and any combination can
        /// be driven at once.
        /// </summary>
        private void ApplyText(string inText)
        {
            if (m_UIText)
                m_UIText.text = inText;

            if (m_TextMesh)
                m_TextMesh.text = inText;

            if (m_TextMeshPro)
                m_TextMeshPro.text = inText;
        }

        #endregion // Internal

        #region Rule Script

        /// <summary>
        /// Returns the currently displayed
        /// </summary>
        [RSQuery("text-renderer:current-text", Name = "Rendering/Text Renderer/Current Text", Description = "Returns the currently displayed text")]
        public string CurrentText()
        {
            return m_CurrentText;
        }

        /// <summary>
        /// Returns the initial text.
        /// </summary>
        [RSQuery("text-renderer:initial-text", Name = "Rendering/Text Renderer/Initial Text", Description = "Returns the initially displayed text")]
        public string InitialText()
        {
            return m_InitialText;
        }

        /// <summary>
        /// Sets the text.
        /// </summary>
        [RSAction("text-renderer:set-text", Name = "Rendering/Text Renderer/Set Text", Description = "Sets the text to display")]
        public void SetText([RSParameter("Text")] string inText)
        {
            // Ordinal string comparison: setting the same text again does nothing and raises no
            // trigger.
            if (m_CurrentText != inText)
            {
                m_CurrentText = inText;
                ApplyText(inText);
                Entity.Trigger(Triggers.OnTextChanged, inText);
            }
        }

        /// <summary>
        /// Sets the initial text.
        /// </summary>
        [RSAction("text-renderer:set-initial-text", Name = "Rendering/Text Renderer/Set Initial Text", Description = "Sets the initially displayed text, and optionally updates the current text")]
        public void SetInitialText([RSParameter("Initial Text")] string inInitialText, [RSParameter("Reset Current Text")] bool inbResetText = true)
        {
            // Only a different initial text has any effect. With the reset flag set, the current
            // text goes through SetText, which still raises no trigger if the text already
            // matches.
            if (m_InitialText != inInitialText)
            {
                m_InitialText = inInitialText;
                if (inbResetText)
                    SetText(m_InitialText);
            }
        }

        #endregion // Rule Script
    }
}
