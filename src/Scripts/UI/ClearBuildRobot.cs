/*
 * A button that, after confirmation, deletes the robot being built and plays a sound. The button's
 * interactable state combines the robot's editability with a flag sent through
 * SetClearRobotButton.
 */
using BeauCast;
using BeauUtil;
using I2.Loc;
using Lorbetor.Editor;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor {
	public class ClearBuildRobot : MonoBehaviour {

		[SerializeField] private LocalizedString m_Message;
		[SerializeField] private Image m_TrashIcon;
		[SerializeField] private Button m_Button;

		public static class Message {
			public readonly static MsgType<bool> SetClearRobotButton =  MsgType.Declare<bool>("ClearBuildRobot.DisableClear").Immediate().Force();
		}
		private bool m_isEnabled = true;
		public void Awake() {
			// prevent clearing the robot while it is not editable
			Messenger.Require(this).Register<bool>(RobotManager.Message.EditableChanged, (isEditable) => {
				// The button is interactable only when the robot is editable and the external flag
				// allows clearing.
				m_Button.interactable = (isEditable && m_isEnabled);
			}).
			Register<bool>(Message.SetClearRobotButton, OnSetClearRobot);
		}

		/// <summary>
		/// Only the flag is stored here. The button itself changes on the next EditableChanged
		/// message.
		/// </summary>
		private void OnSetClearRobot(bool inValue) {
			m_isEnabled = inValue;
		}
		public void Invoke() {
			RobotManager rm = BeauUtil.Singleton<RobotManager>.I;
			Robot robot = rm.buildRobot;

			// Nothing happens if there is no build robot or no confirm panel is currently
			// registered.
			if (robot != null) {
				ConfirmPanel cp = ConfirmPanelGetter.current;

				if (cp != null) {
					cp.Open((inConfirmed) => {
						if (inConfirmed) {
							// Trashing the robot is placed between preparing and committing a
							// build edit. The sound is posted in between.
							rm.TryPrepareBuildEdit();
							robot.TrashByDelete();
							Beaudio.AudioEngine.PostEvent(-181952935);
							rm.TryCommitBuildEdit();
						}
					}, m_Message);
				}
			}
		}
	}

}
