using BeauRoutine;
using Lorbetor.Host;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Lorbetor.Tests
{
	/// <summary>
	/// Starts the players as a challenge scene does (the game booted, the players built, then ActivatePlayer as
	/// ChallengeManager calls it), and drives them with the mouse and keys.
	/// </summary>
	static public class PlayerRun
	{
		/// <summary>The players with the given platform mode; the settings are a fresh install's.</summary>
		static public PlayerManager Players(PlatformMode inMode = PlatformMode.Desktop)
		{
			GameRun.BootToMainMenu();
			GameSettings.ResetAll();
			Platform.SetMode(inMode);
			PlayerManager manager = Scenes.BuildPlayers();
			StandIn.Step();
			Routine.Start(manager, PlayerManager.ActivatePlayer());
			GameRun.StepUntil(() => PlayerManager.activePlayer != null, 10);
			StandIn.Step();
			return manager;
		}

		/// <summary>Presses a key for one frame, then releases it.</summary>
		static public void Tap(KeyCode inKey)
		{
			StandIn.PressKey(inKey);
			StandIn.Step();
			StandIn.ReleaseKey(inKey);
			StandIn.Step();
		}

		/// <summary>A VR hand types a key of the keyboard pad it hovers: it moves over the key and pulls the trigger.</summary>
		static public void TypeOn(VRHandBase inHand, KeyboardPad inPad, string inKey)
		{
			inHand.transform.position = inPad.transform.Find("Keys/Key " + inKey).position;
			StandIn.Step();
			Tap(KeyCode.Mouse0);
		}

		static public PointerEventData Pointer(PointerEventData.InputButton inButton = PointerEventData.InputButton.Left)
		{
			return new PointerEventData(EventSystem.current) { button = inButton };
		}

		/// <summary>A mouse drag over the object with the given button: down, one drag of the given delta, up.</summary>
		static public void Drag(GameObject inTarget, PointerEventData.InputButton inButton, Vector2 inDelta)
		{
			PointerEventData data = Pointer(inButton);
			ExecuteEvents.Execute(inTarget, data, ExecuteEvents.pointerDownHandler);
			data.delta = inDelta;
			ExecuteEvents.Execute(inTarget, data, ExecuteEvents.dragHandler);
			ExecuteEvents.Execute(inTarget, data, ExecuteEvents.pointerUpHandler);
		}

		/// <summary>A left click on the object: down, up, click.</summary>
		static public void Click(GameObject inTarget)
		{
			PointerEventData data = Pointer();
			ExecuteEvents.Execute(inTarget, data, ExecuteEvents.pointerDownHandler);
			ExecuteEvents.Execute(inTarget, data, ExecuteEvents.pointerUpHandler);
			ExecuteEvents.Execute(inTarget, data, ExecuteEvents.pointerClickHandler);
		}

		static public void DumpErrors()
		{
			foreach (var l in StandIn.Log)
				if (l.Key == LogType.Exception || l.Key == LogType.Error || l.Key == LogType.Warning)
					System.Console.WriteLine(l.Key + ": " + l.Value);
		}
	}
}
