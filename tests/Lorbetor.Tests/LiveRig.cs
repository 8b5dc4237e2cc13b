/*
 * Gets the game into the sandbox and works the desktop screen's controls by clicks and key
 * presses, stepping frames after each so the UI has reacted before the next step. OpenControls is
 * the entry point for the controls helpers: it opens the tab and adds the keyboard transmitter
 * once. Bind and BindHand then add an action row, pick its key, and tick the parts and the signal
 * for it. The toggle helpers click only when a toggle is off, so calling them again leaves the
 * state as it was.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor.Tests
{
	/// <summary>
	/// Opens the sandbox from the main menu, and drives the desktop screen's controls as the player does: the controls tab,
	/// the transmitter bar, the play and stop buttons.
	/// </summary>
	static public class LiveRig
	{
		/// <summary>From the program's start, the sandbox from the main menu, in its build phase; returns the desktop screen.</summary>
		static public DesktopUI OpenSandbox()
		{
			ChallengeRun.Boot();
			ChallengeRun.Click(ChallengeRun.ButtonNamed("SandboxButton"));
			// Waits until the sandbox's session has started, then five more frames before the
			// screen is used.
			GameRun.StepUntil(() => ChallengeRun.Session() is ChallengeSession);
			StandIn.Step(5);
			return PlayerManager.desktopPlayer.UI;
		}

		/// <summary>Opens a tab of the desktop screen with its toggle in the tab bar.</summary>
		static public void OpenTab(Component inTab)
		{
			Toggle toggle = PlayerManager.desktopPlayer.UI.topToggleTabGroup.FindToggle(inTab.gameObject);
			// Clicked only when off, so a tab that is already open is left as it is.
			if (!toggle.isOn)
				Click(toggle);
		}

		/// <summary>Opens the controls tab and adds the keyboard transmitter with its add pop-up, if it is not there; returns the tab's panel.</summary>
		static public Transform OpenControls()
		{
			ControlsTabUI tab = PlayerManager.desktopPlayer.UI.controlsUI;
			OpenTab(tab);
			Transform panel = tab.transform.parent;
			// Added only when missing, so repeated calls share one keyboard transmitter.
			if (RobotManager.I.transmitterManager.GetTransmitter(TransmitterID.Keyboard) == null)
				AddTransmitter(panel, TransmitterCategory.Keyboard);
			return panel;
		}

		/// <summary>In the controls tab's panel: adds a transmitter of the given category with the add pop-up.</summary>
		static public void AddTransmitter(Transform inPanel, TransmitterCategory inCategory)
		{
			TransmitterCategoryListPopUp add = inPanel.GetComponentInChildren<TransmitterCategoryListPopUp>();
			Click(add.transform.Find("Open"));
			Click(add.items.First((i) => i.data == inCategory).button);
		}

		/// <summary>
		/// In the controls tab: adds an action to the keyboard transmitter and picks its key, then picks the part and the signal
		/// that the action sends it. Returns the action.
		/// </summary>
		static public TransmitterAction Bind(KeyCode inKey, int inSignal, params Part[] inParts)
		{
			int slot = AddAction(OpenControls(), inKey, inSignal, inParts);
			return RobotManager.I.transmitterManager.GetTransmitter(TransmitterID.Keyboard).actions[slot];
		}

		/// <summary>
		/// In the controls tab's panel: adds an action to the shown transmitter and picks its input with the key, then the
		/// parts and the signal that the action sends them. Returns the action's slot.
		/// </summary>
		static private int AddAction(Transform inPanel, KeyCode inKey, int inSignal, Part[] inParts)
		{
			TransmitterActionListUI actions = inPanel.GetComponentInChildren<TransmitterActionListUI>();
			// The last row is the add row, and its slot becomes the new action's slot. For
			// example, with one action and the add row there are two items, so the slot is 1.
			int slot = actions.items.Count - 1;
			Click(actions.items[slot].transform.Find("Add"));
			PickKey(slot, inKey);
			// The action is selected before the parts and the signal are ticked, so those choices
			// apply to it.
			Check(actions.items[slot].item.selectToggle);
			foreach (Part part in inParts)
				Check(inPanel.GetComponentInChildren<ControllablePartListUI>().items.First((i) => i.part == part).toggle);
			Check(inPanel.GetComponentInChildren<SignalListUI>().items.First((i) => i.signal == inSignal));
			return slot;
		}

		/// <summary>
		/// In the controls tab (opened as for Bind): adds a transmitter of the given category (a hand's) with the add pop-up,
		/// adds an action to it and picks its input with the key (the hand input the key plays), then the parts and the signal
		/// that the action sends them. Returns the new transmitter.
		/// </summary>
		static public Transmitter BindHand(TransmitterCategory inCategory, KeyCode inKey, int inSignal, params Part[] inParts)
		{
			Transform panel = OpenControls();
			// A copy taken before the add. The new transmitter is the one not in it, and First
			// throws if none was added.
			List<Transmitter> before = RobotManager.I.transmitterManager.transmitters.ToList();
			AddTransmitter(panel, inCategory);
			AddAction(panel, inKey, inSignal, inParts);
			return RobotManager.I.transmitterManager.transmitters.First((t) => !before.Contains(t));
		}

		/// <summary>Picks a key for the action of the given slot with its key picker, in the controls tab.</summary>
		static public void PickKey(int inSlot, KeyCode inKey)
		{
			TransmitterActionListUI actions = OpenControls().GetComponentInChildren<TransmitterActionListUI>();
			Transform picker = actions.items[inSlot].inputPicker.transform.Find("Picker");
			// The picker is opened only when it is not already on, because a click would turn it
			// off.
			if (!picker.GetComponent<Toggle>().isOn)
				Click(picker);
			// The key is held for three frames and released for three more, so the picker sees
			// both the press and the release.
			Hold(inKey);
			Release(inKey);
		}

		/// <summary>Turns on the keyboard transmitter with its toggle in the transmitter bar.</summary>
		static public Transmitter TurnOnKeyboard()
		{
			Transmitter transmitter = RobotManager.I.transmitterManager.GetTransmitter(TransmitterID.Keyboard);
			TurnOn(transmitter);
			return transmitter;
		}

		/// <summary>Holds a key for a few frames.</summary>
		static public void Hold(KeyCode inKey)
		{
			StandIn.PressKey(inKey);
			StandIn.Step(3);
		}

		static public void Release(KeyCode inKey)
		{
			StandIn.ReleaseKey(inKey);
			StandIn.Step(3);
		}

		/// <summary>Turns on a transmitter with its toggle in the desktop screen's transmitter bar.</summary>
		static public void TurnOn(Transmitter inTransmitter)
		{
			Check(PlayerManager.desktopPlayer.UI.transmitterBar.FindItem(inTransmitter).toggle);
		}

		/// <summary>Clicks a button or a toggle.</summary>
		static public void Click(Component inControl)
		{
			ChallengeRun.Click(inControl);
			// One frame after the click lets the UI act on it.
			StandIn.Step();
		}

		/// <summary>Clicks a toggle that is off.</summary>
		static public void Check(Component inToggle)
		{
			// An on toggle is never clicked, so Check never turns one off.
			if (!inToggle.GetComponent<Toggle>().isOn)
				Click(inToggle);
		}

		/// <summary>Goes live with the play button or back with the stop button, and waits for the change to finish.</summary>
		static public void SetLive(bool inLive)
		{
			BottomBarUI bar = PlayerManager.desktopPlayer.UI.bottomBar;
			ChallengeRun.Click((inLive ? bar.playButton : bar.stopButton).selectable);
			// Waits up to 120 frames for live mode to match, then three frames more.
			GameRun.StepUntil(() => Playspace.liveMode == inLive, 120);
			StandIn.Step(3);
		}
	}
}
