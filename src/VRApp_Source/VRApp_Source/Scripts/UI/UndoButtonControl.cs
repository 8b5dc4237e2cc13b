/*
 * Binds the undo and redo buttons to RobotManager. Clicks call Undo and Redo, and each button's
 * validate callback enables it only when SetInteractable allows it and the manager reports it can
 * act. CanUndoChanged and CanRedoChanged messages revalidate the matching button and retitle its
 * tooltip.
 */
using System;
using BeauCast;
using BeauUtil;
using I2.Loc;
using Loc;
using UnityEngine;

namespace Lorbetor
{
	public class UndoButtonControl : MonoBehaviour
	{
		[SerializeField]
		private BadgedButtonItem m_UndoButton;
		
		[SerializeField]
		private BadgedButtonItem m_RedoButton;

		[SerializeField]
		private LocalizedString m_UndoString;
		
		[SerializeField]
		private LocalizedString m_RedoString;

		[NonSerialized]
		private bool m_Interactable = true;

		private void Awake()
		{
			RobotManager robotManager = Singleton<RobotManager>.I;
			
			Messenger messenger = Messenger.Require(this);
			
			messenger.Register<bool>(RobotManager.Message.CanUndoChanged, (can) => OnCanChanged(m_UndoButton, m_UndoString, robotManager.GetUndoName, can));
			messenger.Register<bool>(RobotManager.Message.CanRedoChanged, (can) => OnCanChanged(m_RedoButton, m_RedoString, robotManager.GetRedoName, can));

			m_UndoButton.validate += (_) => m_Interactable && robotManager.canUndo;
			m_RedoButton.validate += (_) => m_Interactable && robotManager.canRedo;

			m_UndoButton.selectable.onClick.AddListener(robotManager.Undo);
			m_RedoButton.selectable.onClick.AddListener(robotManager.Redo);
		}

		/// <summary>
		/// The tooltip shows the manager's current action name when the action is possible, and the
		/// fixed localized string otherwise. inActionFunc is called only in the first case.
		/// </summary>
		private void OnCanChanged(BadgedButtonItem inButton, string inNoAction, Func<string> inActionFunc, bool inCan)
		{
			inButton.ValidateItem();
			if (inCan)
			{
				inButton.tooltip.title = inActionFunc();
			}
			else
			{
				inButton.tooltip.title = inNoAction;
			}
		}

		public void SetInteractable(bool inInteractable)
		{
			m_Interactable = inInteractable;
			m_UndoButton.ValidateItem();
			m_RedoButton.ValidateItem();
		}
	}
}
