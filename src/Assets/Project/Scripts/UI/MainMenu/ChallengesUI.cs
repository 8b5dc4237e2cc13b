/*
 * Shows the challenges menu with the player's current bit total and returns to the main menu on
 * the back button or the menu key. It also opens the repair pop-up when the matching message
 * arrives. The back path hides the menu first and broadcasts the main-menu command 0.3 seconds
 * later. While enabled, the panel pushes itself as a hotkey context, and other code can toggle
 * those listeners through the declared message.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Lorbetor.Settings;
using TMPro;
using BeauRoutine;

namespace Lorbetor
{
	public class ChallengesUI : MonoBehaviour, IHotKeyContext
	{
		[SerializeField] private ChallengesUIAnim m_Anim = null;
        [SerializeField] private Button m_BackButton = null;
        [SerializeField] private TMP_Text m_CurrentBitsText = null;
        [SerializeField] GameObject LorbetorRepairUI = null;

		private UnityAction<int> UpdateText;

		static public class Message
		{
			/// <summary>
			/// Immediate message whose bool argument is passed straight to SetKeyListeners, so
			/// senders can attach or detach the back hotkey without enabling or disabling the
			/// panel.
			/// </summary>
			static public BeauCast.MsgType<bool> SetChallengeUIKeyListeners = BeauCast.MsgType.Declare<bool>("ChallengesUI.SetChallengeUIKeyListeners").Immediate();
		}

        private BeauCast.Messenger      m_Messenger;


        private void Awake()
        {
            m_BackButton.onClick.AddListener(OnBackClicked);

            m_Messenger = BeauCast.Messenger.Require(this)
                    .Register<MainMenuManager.Message.LorbetorRepairArgs>(MainMenuManager.Message.Cmd_ShowLorbetorRepairPopUp, ShowLorbetorRepairPopUp)
					.Register<bool>(Message.SetChallengeUIKeyListeners, SetKeyListeners);
        }

        public void Open()
        {
            gameObject.SetActive(true);
            m_Anim.ShowMenu();

			// The total is read each time the menu opens, so it reflects the count at that moment
			// and is not updated while the menu stays open.
			m_CurrentBitsText.text = BitManager.BitTotal().ToString();

        }
        private void OnBackClicked()
        {
            m_Anim.HideMenu();
            // ExecuteWhileDisabled keeps the 0.3-second delay running even if hiding deactivates
            // this object, so the main-menu command is still broadcast.
            Routine.StartDelay(this, () => (BeauCast.Messenger.Root).Broadcast(MainMenuManager.Message.Cmd_ShowMainMenu), 0.3f).ExecuteWhileDisabled();
        }

        private void ShowLorbetorRepairPopUp(MainMenuManager.Message.LorbetorRepairArgs inArgs)
        {
            if (inArgs.m_WasCompleted)
            {
                // A completed challenge is recorded by the position of its metadata in the group
                // list. IndexOf returns -1 when the metadata is absent, and that value is added as
                // is.
                LorbetorRepairPopUpInfo.m_HeaderBitInfo.Item2.Add(LorbetorRepairPopUpInfo.m_GroupInfo.Item2.IndexOf(inArgs.m_MetaData));
            }

            LorbetorRepairUI.SetActive(true);
            m_Messenger.Broadcast(LorbetorRepairSelectionSource.Message.LoadChallenges, LorbetorRepairPopUpInfo.m_GroupInfo);
            m_Messenger.Broadcast(LorbetorRepairPopUpUI.Message.UpdateHeaderBits, LorbetorRepairPopUpInfo.m_HeaderBitInfo);
        }



		private void OnEnable()
		{
			SetKeyListeners(true);
		}

		private void OnDisable()
		{
			SetKeyListeners(false);
		}

		/// <summary>
		/// Returns early when no HotKeyManager exists, making enable and disable no-ops. Add and
		/// remove use identical arguments so each removal undoes the matching push and listener.
		/// </summary>
		private void SetKeyListeners(bool inValue)
		{
			if (!HotKeyManager.Exists)
			{
				return;
			}
			HotKeyManager hotKey = HotKeyManager.I;

			if (inValue)
			{
				hotKey.PushContext(this);
				hotKey.AddListener(PlayerInputConstants.MENU_KEYBOARD, HotKeyEvent.Down, OnBackClicked, this);
			}
			else
			{
				hotKey.RemoveContext(this);
				hotKey.RemoveListener(PlayerInputConstants.MENU_KEYBOARD, HotKeyEvent.Down, OnBackClicked, this);
			}
		}

	}
}
