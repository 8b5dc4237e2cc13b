/*
 * Confirmation panel with confirm, other and cancel buttons whose labels are set on each call.
 * Open fills in the three labels and passes the handler, prompt text and timeout to the base
 * OpenImpl, anchored on the panel's parent. GetOutCome maps whichever button was pressed to its
 * ThreeButtonConfirmationOptions value.
 */
using BeauCast;
using BeauData;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor {
    public class ThreeButtonConfirmationPanel : AbstractConfirmPanel<ThreeButtonConfirmationOptions>
    {
        [SerializeField] private Button m_ConfirmButton = null;
        [SerializeField] private TMPro.TMP_Text m_ConfirmText = null;
        [SerializeField] private Button m_OtherButton = null;
        [SerializeField] private TMPro.TMP_Text m_OtherText = null;
        [SerializeField] private Button m_CancelButton = null;
        [SerializeField] private TMPro.TMP_Text m_CancelText = null;

        protected override UnityEngine.UI.Button confirmButton {
            get { return m_ConfirmButton; }
        }

        protected override UnityEngine.UI.Button cancelButton {
            get { return m_CancelButton; }
        }

        /// <summary>
        /// Lists all three buttons, each of which GetOutCome can map.
        /// </summary>
        protected override IEnumerable<Button> Buttons() {
            yield return m_ConfirmButton;
            yield return m_OtherButton;
            yield return m_CancelButton;
        }

        protected override ThreeButtonConfirmationOptions GetOutCome(Button button) {
            if (button.Equals(m_ConfirmButton)) {
                return ThreeButtonConfirmationOptions.Confirm;
            } else if (button.Equals(m_OtherButton)) {
                return ThreeButtonConfirmationOptions.Other;
            } else if (button.Equals(m_CancelButton)) {
                return ThreeButtonConfirmationOptions.Cancel;
            }

            // A button that matches none of the three logs a warning and yields -1 cast to the
            // enum, a value none of the branches above return.
            Debug.LogWarning(string.Format("[{0}] Mismatched confirmation button: {1}", GetType(), button));
            return (ThreeButtonConfirmationOptions) (-1);
        }

        /// <summary>
        /// inTimeout defaults to 0, which is passed on unchanged to OpenImpl.
        /// </summary>
        public void Open(Action<ThreeButtonConfirmationOptions> inHandler, string confirmText, string otherText, string cancelText, string inDisplayText, uint inTimeout = 0) {
            m_ConfirmText.text = confirmText;
            m_OtherText.text = otherText;
            m_CancelText.text = cancelText;

            OpenImpl(transform.parent, inHandler, inDisplayText, inTimeout);
        }
        
    }

}
