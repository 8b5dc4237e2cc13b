/*
 * Confirmation panel with a text field. Open fills the field with starting text and opens the
 * panel under this object's parent. The pressed button then decides the result passed to the
 * handler: confirm gives an option holding the field's text, while cancel or any unknown button
 * gives the empty default option.
 */
using UnityEngine;
using Algebraic;
using UnityEngine.UI;
using System;
using TMPro;
using System.Collections.Generic;

namespace Lorbetor
{
    public class NameConfirmationPanel : AbstractConfirmPanel<QuickOption<string>>
    {
        [SerializeField] Button m_ConfirmButton = null;
        [SerializeField] Button m_CancelButton = null;

        [SerializeField] private TMP_InputField m_InputField = null;

        protected override Button confirmButton { get { return m_ConfirmButton; } }
        protected override Button cancelButton { get { return m_CancelButton; } }

        /// <summary>
        /// The confirm button is always listed; the cancel button is listed only when one is
        /// assigned.
        /// </summary>
        protected override IEnumerable<Button> Buttons()
        {
            yield return m_ConfirmButton;
            if(m_CancelButton)
            {
                yield return m_CancelButton;
            }
        }

        protected override QuickOption<string> GetOutCome(Button button)
        {
            if(button == m_ConfirmButton)
            {
                return new QuickOption<string>(m_InputField.text);
            }
            else if(button == m_CancelButton)
            {
                return default(QuickOption<string>);
            }
            else
            {
                // An unexpected button is logged and treated like cancel, giving the empty option.
                Debug.Log(string.Format("[{0}] Missmatched button sent to confirm panel: {1}.", GetType(), button));
                return default(QuickOption<string>);
            }
        }

        public void Open(Action<QuickOption<string>> handler, string inTitle, string startingText, uint timeout = 0)
        {
            m_InputField.text = startingText;
            OpenImpl(transform.parent, handler, inTitle,timeout);
        }
    }
}
