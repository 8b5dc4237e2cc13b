/*
 * Plays the FirstDelivery and Collector tutorials through the desktop player. Each test waits for
 * an objective to listen before doing the action that completes it, then checks the tutorial panel
 * and the objectives panel after the last step. Objectives are found by type, and UI parts by
 * their private field names through Field. Dispose runs after each test, since xUnit gives every
 * test its own instance.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Lorbetor.Tests.ChallengeRun;

namespace Lorbetor.Tests
{
	/// <summary>The Collector tutorial's later steps, each completed by the player's action in the desktop screen.</summary>
	public class TutorialTests : System.IDisposable
	{
		public void Dispose()
		{
			GameSettings.ResetAll();
		}

		[Fact]
		public void AfterTheLastStepTheTutorialAndObjectivesTogglesShowAndHideTheirTipsAndLists()
		{
			OpenChallenges();
			TutorialUI tutorial = PlayToTutorial(FirstDelivery);
			TMPro.TextMeshProUGUI title = Field<TMPro.TextMeshProUGUI>(tutorial, "m_Title");
			// Waits until the steps reach the one titled Tools. The toggles are checked there,
			// while the steps are still running.
			GameRun.StepUntil(() => title.text == "Tools", 300);
			// the tips' live and edit toggles are hidden during the steps
			Assert.False(Field<Toggle>(tutorial, "m_LiveModeTipsToggle").gameObject.activeInHierarchy);
			GameRun.StepUntil(() => Object.FindObjectOfType<MessageObjective>().isListening, 60);
			// Key 2 answers the message objective waited for above. After it the session turns
			// into a ChallengeSession, which marks the end of the tutorial steps.
			Press(KeyCode.Alpha2);
			GameRun.StepUntil(() => Session() is ChallengeSession, 600);

			// the tips hidden after the last step; the toggle shows them, with the build tips' toggle on
			GameObject holder = Field<GameObject>(tutorial, "m_Holder");
			Toggle toggle = Field<BadgedToggleItem>(tutorial, "m_Toggle").selectable;
			Toggle live = Field<Toggle>(tutorial, "m_LiveModeTipsToggle"), edit = Field<Toggle>(tutorial, "m_EditModeTipsToggle");
			Assert.False(holder.activeInHierarchy);
			Click(toggle);
			Assert.True(holder.activeInHierarchy && live.gameObject.activeInHierarchy);
			// After the steps the panel opens on the building tips, and the skip button reads
			// Close.
			Assert.Equal(new[] { "Building", "Close" }, new[] { title.text, Field<TMPro.TextMeshProUGUI>(tutorial, "m_SkipButtonText").text });
			Assert.True(edit.isOn);
			// the live and edit toggles switch the tips
			Click(live);
			Assert.Equal("Live", title.text);
			// Live and edit act as a pair: turning live on turns edit off, and edit brings the
			// building tips back.
			Assert.False(edit.isOn);
			Click(edit);
			Assert.Equal("Building", title.text);
			// Close hides them, the toggle shows and hides them again
			Click(Field<Button>(tutorial, "m_SkipButton"));
			Assert.False(holder.activeInHierarchy);
			// Close also turns the toggle off, so the toggle's state follows the hidden panel and
			// the next click shows it.
			Assert.False(toggle.isOn);
			Click(toggle);
			Assert.True(holder.activeInHierarchy);
			Click(toggle);
			Assert.False(holder.activeInHierarchy);

			// the objectives' toggle hides and shows the panel's lists
			ObjectivesUI objectives = PlayerManager.activePlayer.playerUI.objectivesUI;
			GameObject[] lists = new[] { "m_RequiredUI", "m_OptionalUI", "m_GameModesUI" }.Select(l => Field<Component>(objectives, l).gameObject).ToArray();
			// activeSelf tests each list's own flag rather than its parents'.
			Assert.All(lists, l => Assert.True(l.activeSelf));
			Click(Field<BadgedToggleItem>(objectives, "m_Toggle").selectable);
			Assert.All(lists, l => Assert.False(l.activeSelf));
			Click(Field<BadgedToggleItem>(objectives, "m_Toggle").selectable);
			Assert.All(lists, l => Assert.True(l.activeSelf));
		}

		[Fact]
		public void CollectorStepsCompleteOnTheResizeTheConstructsTabTheTransmitterPickedTheMotorPlacedTurnedOnAndDriven()
		{
			Boot();
			Earned("FirstDelivery", 0);
			ShowChallenges();
			Play<TutorialSession>(Collector);
			DesktopPlayer player = PlayerManager.desktopPlayer;

			// The text layout is checked while the camera step shows. A 100-pixel right drag in
			// the viewport then answers that step.
			GameRun.StepUntil(() => Object.FindObjectOfType<DesktopCameraObjective>().isListening, 60);
			// the step's title, count and text clear of its image, of its toggle and of the objectives
			LayoutTests.AssertTextsApart(player.UI);
			PlayerRun.Drag(player.UI.viewport.gameObject, UnityEngine.EventSystems.PointerEventData.InputButton.Right, new Vector2(100, 0));
			GameRun.StepUntil(() => Object.FindObjectOfType<PlaceObjective>().isListening, 300);
			Part beam = InventoryRun.PlacePart(player.UI.partsUI, "Beam");
			// carried into view, where the move tool would take it
			Transform cam = player.cameraController.camera.transform;
			// Moving the beam's whole robot puts it ten units ahead of the camera, within reach of
			// the point and click below.
			beam.robot.transform.position = cam.position + cam.forward * 10;

			// the resize tool: the beam selected, its +X handle dragged until it is 4 long or more
			ResizeToolObjective resize = Object.FindObjectOfType<ResizeToolObjective>();
			GameRun.StepUntil(() => resize.isListening, 300);
			PlayerRun.Tap(KeyCode.Alpha2);
			PlayerRun.Point(player, beam.interactable);
			PlayerRun.Tap(KeyCode.Mouse0);
			// Key 2, a click on the beam, then key 4. The beam must be selected before its resize
			// handle is looked up.
			PlayerRun.Tap(KeyCode.Alpha4);
			Assert.True(beam.isSelected);
			Transform handle = TransformGizmo.I.transform.Find("Resize/XPos");
			// The handle is dragged by twice the beam's right vector, enough for the step's goal
			// of 4 long.
			PlayerRun.DragHandle(player, handle, beam.transform.right * 2);
			GameRun.StepUntil(() => resize.isComplete, 10);

			// the constructs tab opened: its category is shown
			StringMessageObjective constructs = Object.FindObjectOfType<StringMessageObjective>();
			GameRun.StepUntil(() => constructs.isListening, 300);
			InventoryRun.OpenTab("ConstructsTab");
			GameRun.StepUntil(() => constructs.isComplete, 10);

			// a right hand transmitter picked for the constructs
			TransmitterMessageObjective picked = Object.FindObjectOfType<TransmitterMessageObjective>();
			GameRun.StepUntil(() => picked.isListening, 300);
			Transform picker = player.UI.constructsUI.transform.Find("TransmitterPicker");
			LiveRig.Click(picker.Find("Left2"));
			StandIn.Step(3);
			// The left transmitter must not complete the step. Three steps pass before Right1 is
			// picked.
			Assert.False(picked.isComplete);
			LiveRig.Click(picker.Find("Right1"));
			GameRun.StepUntil(() => picked.isComplete, 10);

			// the motor construct placed on the beam: the picked transmitter drives its motor
			PlaceControllableObjective placed = Object.FindObjectOfType<PlaceControllableObjective>();
			GameRun.StepUntil(() => placed.isListening, 300);
			ChallengeRun.Click(player.UI.constructsUI.GetComponentsInChildren<ConstructButton>().First((b) => b.metadata.id == "Motor"));
			StandIn.Step(2);
			// The construct just placed is the last robot, and its first part is taken as the
			// motor.
			Part motor = RobotManager.I.robots.Last().parts[0];
			// Target = beam zone 3 + (motor position - motor zone 3), so the motor's zone 3 lands
			// on the beam's. For example, a beam zone at (0,1,4) and a motor zone half a unit
			// below the motor's centre give a target of (0,1.5,4).
			PlayerRun.Carry(player, beam.snapZones[3].cachedTransform.position + motor.transform.position - motor.snapZones[3].cachedTransform.position);
			PlayerRun.TouchZones(motor.snapZones[3], beam.snapZones[3]);
			PlayerRun.Tap(KeyCode.Mouse0);
			GameRun.StepUntil(() => placed.isComplete, 10);
			// Placing joins the motor into the beam's robot rather than leaving two robots.
			Assert.Same(beam.robot, motor.robot);

			// that right hand transmitter turned on in the transmitter bar
			ActivateTransmitterObjective on = Object.FindObjectOfType<ActivateTransmitterObjective>();
			GameRun.StepUntil(() => on.isListening, 300);
			Assert.False(on.isComplete);
			LiveRig.TurnOn(RobotManager.I.transmitterManager.GetTransmitter(TransmitterID.Right1));
			GameRun.StepUntil(() => on.isComplete, 10);

			// its stick pushed: the forward key held
			TransmitterObjective drive = Object.FindObjectOfType<TransmitterObjective>();
			GameRun.StepUntil(() => drive.isListening, 300);
			StandIn.PressKey(KeyCode.W);
			GameRun.StepUntil(() => drive.isComplete, 120);
			// W is released only after the step completes, so it is not left held for the
			// following steps.
			StandIn.ReleaseKey(KeyCode.W);

			GameRun.StepUntil(() => Session() is ChallengeSession, 300);
			// One robot left confirms the motor stayed joined to the beam through the later steps.
			Assert.Single(RobotManager.I.robots);
			// after the last step the tip is hidden; the collection's count at its row's right; the command tips clear of the screen's controls
			Assert.False(Field<GameObject>(player.UI.tutorialUI, "m_Holder").activeInHierarchy);
			LayoutTests.AssertTextsApart(player.UI, player.UI.GetComponentsInChildren<Selectable>());
		}
	}
}
