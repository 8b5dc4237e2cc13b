/*
 * A two-button confirmation panel built on AbstractConfirmPanel<bool>. It hands its buttons to the
 * base class and maps a click to true for confirm or false for cancel. Its Open and Close methods
 * forward to the base implementations. The cancel button is optional: the panel still works with
 * only a confirm button.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor {
    public class ConfirmPanel : AbstractConfirmPanel<bool>, IHotKeyContext {            // "ConfirmPanel" is set to generic <bool> (receives true or false through button clicks).
        
        [SerializeField] private Button m_ConfirmButton;
        [SerializeField] private Button m_CancelButton;

        protected override Button confirmButton {                                       // overridden base class setups from AbstractConfirmPanel UI behavior
            get { return m_ConfirmButton; }
        }
        protected override Button cancelButton {
            get { return m_CancelButton; }
        }

        /// <summary>
        /// Confirm is always yielded. Cancel is yielded only if it is assigned.
        /// </summary>
        protected override IEnumerable<Button> Buttons() {                              // for Taking input from UI Buttons 
            yield return m_ConfirmButton;
            if (m_CancelButton) {
                yield return m_CancelButton;
            }
        }
        /// <summary>
        /// A button that is neither confirm nor cancel is logged and treated as cancel, returning
        /// false.
        /// </summary>
        protected override bool GetOutCome(Button button) {                             // map the clicked button to its outcome
            if (button == m_ConfirmButton) {
                return true;
            } else if (button == m_CancelButton) {
                return false;
            } else {
                Debug.Log(string.Format("[{0}] Missmatched button sent to confirm panel: {1}.", GetType(), button));
                return false;
            }
        }
        /// <summary>
        /// With no holder given, this overload uses the panel's own parent transform as the holder.
        /// </summary>
        public void Open(System.Action<bool> inConfirmAction = null, string inTitle = null, uint inAutoCancelTimeout = 0) {
            OpenImpl(transform.parent, inConfirmAction, inTitle, inAutoCancelTimeout);      // open confirmation panel
        }
        /// <summary>
        /// This overload lets the caller choose the holder transform passed to OpenImpl.
        /// </summary>
        public void Open(Transform inHolder, System.Action<bool> inConfirmAction = null, string inTitle = null, uint inAutoCancelTimeout = 0) {
            OpenImpl(inHolder, inConfirmAction, inTitle, inAutoCancelTimeout);              
        }
        public void Close() {
            CloseImpl();                                                                    // close confirmation panel calls
        }
        public void CloseImmediate() {
            CloseImmediateImpl();
        }
    }
}
