/*
 * Lets any sender disable or re-enable all top-bar toggles and buttons at once through the
 * DisableButtons message.
 */
using BeauCast;
using UnityEngine;

namespace Lorbetor
{
    public class TopBarUI : MonoBehaviour
    {
        static public class Message
        {
            static public readonly MsgType<bool> DisableButtons = MsgType.Declare<bool>("TopBarUI.DisableButtons").Immediate().Discard();
        }

        [SerializeField] private BadgedToggleItem[] m_Toggles = null;
        [SerializeField] private BadgedButtonItem[] m_Buttons = null;
        private Messenger m_Messenger;

        #region Unity Events

        private void Awake()
        {
            m_Messenger = Messenger.Require(this)
                .Register<bool>(Message.DisableButtons, DisableButtons);
        }

        #endregion // Unity Events

        /// <summary>
        /// Applies one state to every toggle and button. True makes them all non-interactable and
        /// false makes them all interactable, whatever their earlier state.
        /// </summary>
        private void DisableButtons(bool inDisable)
        {
            foreach (var tgl in m_Toggles)
            {
                tgl.selectable.interactable = !inDisable;
            }

            foreach (var btn in m_Buttons)
            {
                btn.selectable.interactable = !inDisable;
            }
        }
    }
}
