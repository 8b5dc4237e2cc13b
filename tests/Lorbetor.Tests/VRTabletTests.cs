using System.Linq;
using Lorbetor.Scripting;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Lorbetor.Tests
{
	/// <summary>The VR tablet's pages, settings, manual and follow UI, reached with the VR rig's hands through the XR stand-in's controllers.</summary>
	public class VRTabletTests
	{
		/// <summary>
		/// A transmitter is added from the controls tab, given an action bound to a controller
		/// input, and then taken into the right hand by touch, its model taking the controller's
		/// place.
		/// </summary>
		[Fact]
		public void AHandTakesATransmitterFromTheTabletBar()
		{
			VRHand hand = VRRun.Sandbox();
			Tablet tablet = PlayerManager.vrPlayer.tablet;

			// the laser on the controls tab opens it; its pop-up adds a left-hand transmitter, which the tablet's bar shows
			VRRun.Press(hand, tablet.transform.Find("Tabs/ControlsTab"));
			// Opening the controls tab hides the parts page, so only one page shows at a time.
			Assert.True(tablet.controlsUI.gameObject.activeInHierarchy);
			Assert.False(tablet.partsUI.gameObject.activeInHierarchy);
			TransmitterCategoryListPopUp add = tablet.GetComponentInChildren<TransmitterCategoryListPopUp>();
			VRRun.Press(hand, add.transform.Find("Open"));
			VRRun.Press(hand, add.items.First((i) => i.data == TransmitterCategory.Left).button.transform);
			// Two frames let the new transmitter and its bar item appear; Single then fails unless
			// there is exactly one transmitter.
			StandIn.Step(2);
			Transmitter transmitter = RobotManager.I.transmitterManager.transmitters.Single();
			// Only items under the bar are searched, since other items for the same transmitter
			// can sit elsewhere on the tablet.
			TransmitterItem item = tablet.GetComponentsInChildren<TransmitterItem>().Single((i) => i.transmitter == transmitter && i.GetComponentInParent<TransmitterBarUI>() != null);
			// an action added to it reads the controller's input that plays it, which it keeps
			TransmitterActionItemSlot slot = tablet.GetComponentInChildren<TransmitterActionListUI>().items[0];
			VRRun.Press(hand, slot.transform.Find("Add"));
			// The picker's label is read through its private field by name, and the picker's own
			// list is checked to be closed after the add.
			Assert.Equal("Pad Up", ChallengeRun.Field<TMPro.TextMeshProUGUI>(slot.inputPicker, "m_KeyText").text);
			Assert.False(slot.inputPicker.transform.Find("Picker").gameObject.activeSelf);

			// the laser off, the hand touches its toggle and pulls the trigger: the transmitter is in that hand, its model shown in place of the controller's
			VRRun.Laser(hand, false);
			// With the laser off the hand acts by touch, so reaching the item and clicking toggles
			// it.
			VRRun.Reach(hand, item.transform.position);
			VRRun.Click(hand);
			Assert.True(transmitter.isActive);
			Assert.Same(transmitter, hand.AttachedTransmitter());
			Assert.True(hand.GetComponentInChildren<VRTransmitterModel>().gameObject.activeInHierarchy);
			Assert.False(hand.ControllerModel.gameObject.activeSelf);
		}

		/// <summary>
		/// Covers the settings page, the controller layout screen, the live bar's pause, the
		/// tablet's pause menu in sandbox and in a challenge, and that nothing can be taken from
		/// the tablet while live.
		/// </summary>
		[Fact]
		public void TheTabletGearSetsTheMoveTargetAndTheHandControlsLayout()
		{
			VRHand hand = VRRun.Sandbox();
			VRPlayer player = PlayerManager.vrPlayer;
			Transform tablet = player.tablet.transform;

			// the laser on the gear shows the settings; the smooth mode's toggle switches the move target to it, its options shown
			VRRun.Press(hand, tablet.Find("SettingsToggle"));
			Transform camera = tablet.Find("Settings/Camera");
			Assert.True(camera.gameObject.activeInHierarchy);
			// The step options show before any change, and switching to smooth swaps them for the
			// smooth options.
			Assert.True(camera.Find("StepOptions").gameObject.activeSelf);
			VRRun.Press(hand, camera.Find("Mode/Smooth"));
			Assert.Equal(VRTargetMode.Smooth, GameSettings.properties.vrTargetMode.Value);
			Assert.True(camera.Find("SmoothOptions").gameObject.activeSelf);
			Assert.False(camera.Find("StepOptions").gameObject.activeSelf);

			// the layout screen: the trigger button picked, its x position stepped up, the left hand's trigger button moves by the step
			VRRun.Press(hand, tablet.Find("Settings/ControllerLayoutButton"));
			Transform layout = tablet.Find("ControllerLayout");
			Assert.True(layout.gameObject.activeInHierarchy);
			VRRun.Press(hand, layout.Find("Element"));
			// The dropdown list is found by its scene name, and the child at VRUIElement.Trigger's
			// value is pressed, so the list's order has to match that enum.
			VRRun.Press(hand, GameObject.Find("Dropdown List").transform.GetChild((int) VRUIElement.Trigger));
			Transform trigger = player.hands[(int) Handedness.Left].UI.triggerButton.transform;
			float x = trigger.localPosition.x;
			VRRun.Press(hand, layout.Find("Position/xSlider/Increment"));
			// One increment moves x by 0.001, compared to four decimals, and the change shows on
			// the left hand's trigger button.
			Assert.Equal(x + 0.001f, trigger.localPosition.x, 4);
			// the y slider held by the laser follows it, the other hand's laser pressing meanwhile, until the laser goes off
			Slider y = layout.Find("Position/ySlider").GetComponent<Slider>();
			// Holding the trigger at three quarters of the slider and moving the laser to a
			// quarter drags it to a value below zero.
			VRRun.PointAt(hand, VRRun.Across(y.transform, 0.75f));
			VRRun.Trigger(hand, true);
			VRRun.Press(hand.otherHand, layout.Find("Position/zSlider/Increment"));
			VRRun.PointAt(hand, VRRun.Across(y.transform, 0.25f));
			float held = y.value;
			Assert.True(held < 0);
			// Button 1 turns the laser off while the trigger is still held; pointing back and
			// releasing then leaves the value where the drag left it.
			VRRun.Button1(hand);
			VRRun.PointAt(hand, VRRun.Across(y.transform, 0.75f));
			VRRun.Trigger(hand, false);
			Assert.Equal(held, y.value);
			// The left hand's laser, turned on by its Press, is put off again, so only the right
			// hand's laser is on for the steps after.
			VRRun.Laser(hand.otherHand, false);
			VRRun.Press(hand, layout.Find("CloseButton"));
			Assert.False(layout.gameObject.activeSelf);

			// the gear, no longer pulsing, leaves the tool bar's live row clear: the laser on the middle of its pause pauses the game, and again lets it go on
			VRRun.Place(hand, "Block", new Vector3(0, 1, 4));
			VRRun.Press(hand, tablet.Find("BottomBar/Edit/Play"));
			GameRun.StepUntil(() => Playspace.liveMode);
			VRRun.Press(hand, tablet.Find("BottomBar/Live/Pause"));
			Assert.True(Playspace.paused);
			VRRun.Press(hand, tablet.Find("BottomBar/Live/Pause"));
			Assert.False(Playspace.paused);

			// live, the laser on the parts page's block, or on the constructs page's pair, and the trigger held take no part
			VRRun.PointAt(hand, InventoryRun.Button(player.tablet.partsUI, "Block").transform.position);
			VRRun.Trigger(hand, true);
			// Both takes are tried with the trigger held and let go after, and the hand stays
			// empty in each case.
			Assert.True(hand.isEmpty);
			VRRun.Trigger(hand, false);
			VRRun.Press(hand, tablet.Find("Tabs/ConstructsTab"));
			VRRun.PointAt(hand, player.tablet.constructsUI.GetComponentsInChildren<ConstructButton>().First((b) => b.metadata.id == "Pair").transform.position);
			VRRun.Trigger(hand, true);
			Assert.True(hand.isEmpty);
			VRRun.Trigger(hand, false);

			// live, paused by the bar, the tablet's pause button opens its pause menu, the game paused, and its resume lets it go
			// on; the bar's pause then pauses it again at once; Stop keeps the one block built and lets go of the pause
			Transform pause = tablet.Find("Pause/Holder");
			VRRun.Press(hand, tablet.Find("BottomBar/Live/Pause"));
			VRRun.Press(hand, tablet.Find("PauseToggle"));
			// Time.timeScale at zero is checked along with the pause flag, so opening the menu
			// stops time as well as marking the game paused.
			Assert.True(pause.gameObject.activeInHierarchy && Playspace.paused && Time.timeScale == 0);
			VRRun.Press(hand, pause.Find("PauseButtons/ResumeButton"));
			Assert.False(pause.gameObject.activeSelf || Playspace.paused || Time.timeScale == 0);
			VRRun.Press(hand, tablet.Find("BottomBar/Live/Pause"));
			Assert.True(Playspace.paused);
			// Stop is pressed while paused; once live mode ends and processing is done only the
			// block remains, and five more frames pass before the pause is checked to be released.
			VRRun.Press(hand, tablet.Find("BottomBar/Live/Stop"));
			GameRun.StepUntil(() => !Playspace.liveMode && !RobotManager.I.isProcessing);
			Assert.Equal(new[] { "Block" }, RobotManager.I.robots.SelectMany((r) => r.parts).Select((p) => p.metadata.id));
			StandIn.Step(5);
			Assert.False(Playspace.paused || Time.timeScale == 0);

			// the tablet's pause button opens its pause menu, the game paused, and again closes it; opened again, its options (a
			// setting changed there; the return hidden under them) and their back, its resume, and its return to the menu
			VRRun.Press(hand, tablet.Find("PauseToggle"));
			Assert.True(pause.gameObject.activeInHierarchy && Playspace.paused);
			VRRun.Press(hand, tablet.Find("PauseToggle"));
			Assert.False(pause.gameObject.activeSelf || Playspace.paused);
			VRRun.Press(hand, tablet.Find("PauseToggle"));
			VRRun.Press(hand, pause.Find("PauseButtons/OptionsButton"));
			Assert.True(pause.Find("Options").gameObject.activeSelf && !pause.Find("ReturnToButton").gameObject.activeSelf);
			VRRun.Press(hand, pause.Find("Options/View/ShowBoundsToggle"));
			// The bounds setting reads false after one press, so the toggle turns it from on to
			// off.
			Assert.False(GameSettings.properties.showBuildZoneBounds.Value);
			VRRun.Press(hand, pause.Find("Options/BackButton"));
			Assert.True(pause.Find("PauseButtons").gameObject.activeSelf && pause.Find("ReturnToButton").gameObject.activeSelf && !pause.Find("Options").gameObject.activeSelf);
			VRRun.Press(hand, pause.Find("PauseButtons/ResumeButton"));
			Assert.False(pause.gameObject.activeSelf || Playspace.paused);
			VRRun.Press(hand, tablet.Find("PauseToggle"));
			// The return label names the menu here, and the same label names the challenges in the
			// challenge below.
			Assert.Equal("Return to menu", ChallengeRun.Text(pause, "ReturnTo"));
			VRRun.Press(hand, pause.Find("ReturnToButton"));
			GameRun.StepUntil(Lorbetor.Host.Game.AtMainMenu);

			// in a challenge (the first, from the main menu's challenges, its intro played through), the tablet's pause menu
			// returns to the challenges
			ChallengeRun.ShowChallenges();
			ChallengeRun.Play<ChallengeSession>(ChallengeRun.FirstDelivery);
			// The hand, tablet and pause holder are fetched again after the challenge loads, not
			// reused from the sandbox.
			hand = VRRun.Hand(Handedness.Right);
			tablet = PlayerManager.vrPlayer.tablet.transform;
			pause = tablet.Find("Pause/Holder");
			VRRun.Press(hand, tablet.Find("PauseToggle"));
			Assert.True(Playspace.paused);
			Assert.Equal("Return to challenges", ChallengeRun.Text(pause, "ReturnTo"));
			VRRun.Press(hand, pause.Find("ReturnToButton"));
			// The wait ends only when the menu is up and the first delivery's card can be found,
			// which shows the challenges list was reached.
			GameRun.StepUntil(() => Lorbetor.Host.Game.AtMainMenu() && ChallengeRun.Card(ChallengeRun.FirstDelivery) != null);
			Assert.False(Playspace.paused);
			// the pause menu opened and closed, building, live and in the challenge, and the intro's end (the challenge's start lets
			// go of the pause), with no exception
			Assert.DoesNotContain(StandIn.Log, (l) => l.Key == LogType.Exception);
		}

		/// <summary>
		/// The manual is put away and brought back by the tablet's toggle, paged by stick input
		/// through its scrollbar, and grabbed by its handle.
		/// </summary>
		[Fact]
		public void TheManualIsPutAwayAndBroughtBackByTheTabletPagedByItsScrollbarAndGrabbed()
		{
			VRHand hand = VRRun.Sandbox();
			Transform tablet = PlayerManager.vrPlayer.tablet.transform;
			Manual manual = PlayerManager.vrPlayer.GetComponentInChildren<Manual>(true);
			Transform anchor = manual.transform.parent.Find("ManualAnchor");
			Assert.True(manual.gameObject.activeInHierarchy);

			// the tablet's manual toggle puts it away, and again brings it out to its place by the tablet
			VRRun.Press(hand, tablet.Find("ManualToggle"));
			// Thirty frames let the put-away and the bring-back finish before the manual's active
			// state is checked.
			StandIn.Step(30);
			Assert.False(manual.gameObject.activeSelf);
			VRRun.Press(hand, tablet.Find("ManualToggle"));
			StandIn.Step(30);
			Assert.True(manual.gameObject.activeInHierarchy);
			// The brought-back manual must sit within 0.001 of its anchor.
			Assert.True(Vector3.Distance(anchor.position, manual.transform.position) < 0.001f);

			// the laser off, the hand on its scrollbar: the stick pushed right steps the pages on by one
			VRRun.Laser(hand, false);
			UIScrollbar scrollbar = manual.GetComponentInChildren<UIScrollbar>();
			VRRun.Reach(hand, scrollbar.transform.position);
			// Touching the scrollbar gives the hand a ScrollbarTool, through which the stick pages
			// the view.
			Assert.IsType<ScrollbarTool>(hand.UI.tool);
			VRRun.Pad(hand, new Vector2(1, 0));
			// One push moves the normalized scroll position from 0 to a third, compared to three
			// decimals.
			Assert.Equal(1f / 3, scrollbar.scrollView.horizontalNormalizedPosition, 3);

			// the trigger on its handle: the hand holds it
			Transform handle = manual.transform.Find("Handle");
			VRRun.Reach(hand, handle.position);
			// Reaching the handle makes it the hovered interactable, and only then does the
			// trigger attach the manual's whole object to the hand.
			Assert.Same(handle.GetComponent<Interactable>(), hand.hoveringInteractable);
			VRRun.Trigger(hand, true);
			Assert.Same(manual.gameObject, hand.currentAttachedObject);
		}

		/// <summary>
		/// The follow UI waits over the player's head, showing only its start UI, until the start
		/// button brings in its panel.
		/// </summary>
		[Fact]
		public void TheFollowUIWaitsByTheHeadUntilStartPopsInItsPanel()
		{
			VRHand hand = VRRun.Sandbox();
			VRFollowUI follow = PlayerManager.vrPlayer.GetComponentInChildren<VRFollowUI>();
			Transform start = follow.transform.Find("StartUI");
			Transform panel = follow.transform.Find("Panel");
			Assert.True(start.gameObject.activeSelf);
			Assert.False(panel.gameObject.activeSelf);
			Vector3 head = PlayerManager.vrPlayer.cameraTransform.position;
			// Heights are zeroed, so only x and z are compared and must agree within 0.01.
			Assert.True(Vector3.Distance(new Vector3(head.x, 0, head.z), new Vector3(follow.transform.position.x, 0, follow.transform.position.z)) < 0.01f);

			// the laser on the start button: the start UI shrinks away and the panel pops in where the player stands
			VRRun.Press(hand, start.Find("StartButton"));
			// Sixty frames cover the start UI's shrink and the panel's pop-in.
			StandIn.Step(60);
			Assert.False(start.gameObject.activeSelf);
			Assert.True(panel.gameObject.activeSelf);
		}

		/// <summary>
		/// The eyedropper reads a part's overridden colour into the palette; the same test also
		/// covers the roller's theme picker, deleting a theme through the confirmation panel, and
		/// dragging the theme list.
		/// </summary>
		[Fact]
		public void ThePaintTabsEyedropperPicksTheColourOfThePartTheHandPointsAt()
		{
			VRHand hand = VRRun.Sandbox();
			Transform tablet = PlayerManager.vrPlayer.tablet.transform;
			Part plate = VRRun.Place(hand, "Plate", new Vector3(0, 1, 8));
			Color teal = new Color(0.1f, 0.3f, 0.35f);
			// The plate's slot 1 colour is overridden with a teal that the eyedropper must read
			// back exactly.
			plate.material.OverrideColor(Lorbetor.Materials.LorbetorMaterial.SlotName(1), teal);

			// the paint tab: the fill mode's colour button opens the palette, whose eyedropper a hand takes
			VRRun.Press(hand, tablet.Find("Tabs/PaintTab"));
			Transform paint = tablet.Find("PaintTab");
			Assert.True(paint.gameObject.activeInHierarchy);
			VRRun.Press(hand, paint.Find("PaintModes/VertexFill"));
			VRRun.Press(hand, paint.Find("PaintModes/Color"));
			Transform palette = paint.Find("Palette");
			Assert.True(palette.gameObject.activeInHierarchy);
			VRRun.Press(hand, palette.Find("EyedropperButton"));
			// The eyedropper's hand is the one whose eyedropper UI is active; Single fails if
			// neither or both are.
			VRHandBase dropper = PlayerManager.vrPlayer.hands.Single((h) => h.UI.EyedropperUI.gameObject.activeSelf);

			// the eyedropper's hand on the plate: its preview shows the plate's colour; the trigger picks it into the palette
			VRRun.Reach(dropper, plate.transform.position + Vector3.back);
			StandIn.Step(5);
			Assert.Equal(teal, dropper.UI.EyedropperUI.ColorPreviewImage.color);
			VRRun.Click(dropper);
			// After the click the picker's current colour and the Current swatch both hold the
			// teal, and the eyedropper closes.
			Assert.Equal(teal, palette.GetComponentInChildren<AdvancedColorPicker.ColorPicker>(true).CurrentColor);
			Assert.Equal(teal, palette.Find("Current").GetComponent<UnityEngine.UI.Image>().color);
			Assert.False(dropper.UI.EyedropperUI.gameObject.activeSelf);

			// a theme made on the tab: its delete asks over the tablet, showing no theme box; no keeps it, and asked again, yes deletes it
			PaintThemeManager themes = RobotManager.I.paintThemeManager;
			VRRun.Press(hand, paint.Find("Themes/NewTheme"));
			// Assert.Single checks that there is exactly one user theme and returns it.
			PaintTheme theme = Assert.Single(themes.userPaintThemes);

			// the roller's Theme button opens a picker of its own on the tablet: a built-in theme picked there becomes the
			// roller's, and the theme made keeps its colours
			Color primary = theme.definition.colorSlots[1].Color;
			VRRun.Press(hand, paint.Find("PaintModes/Theme"));
			Transform picker = paint.Find("RollerThemePicker");
			Assert.True(picker.gameObject.activeSelf);
			// The built-in theme picked is any one other than the roller's current theme, so the
			// pick is a real change.
			PaintThemeItem builtIn = picker.Find("BuiltIn").GetComponentsInChildren<PaintThemeItem>().First((t) => t.ThemeId != themes.ActivePaintToolRollerTheme.themeGuid);
			VRRun.Press(hand, builtIn.transform);
			Assert.Equal(builtIn.ThemeId, themes.ActivePaintToolRollerTheme.themeGuid);
			Assert.Equal(primary, theme.definition.colorSlots[1].Color);

			PaintThemeConfirmationPanel question = ConfirmPanelGetter.currentPaintThemePanel;
			// The confirmation panel's grandparent is the tablet, so the question is shown over
			// it.
			Assert.Same(tablet, question.transform.parent.parent);
			VRRun.Press(hand, paint.Find("Themes/DeleteTheme"));
			// Twenty frames after each press let the panel open or close.
			StandIn.Step(20);
			Assert.True(question.gameObject.activeInHierarchy);
			Assert.Empty(question.GetComponentsInChildren<PaintThemeItem>());
			VRRun.Press(hand, question.transform.Find("Cancel"));
			StandIn.Step(20);
			Assert.False(question.gameObject.activeSelf);
			Assert.Same(theme, Assert.Single(themes.userPaintThemes));
			VRRun.Press(hand, paint.Find("Themes/DeleteTheme"));
			StandIn.Step(20);
			VRRun.Press(hand, question.transform.Find("RedConfirm"));
			Assert.Empty(themes.userPaintThemes);

			// a row past those the list shows is reached by the laser dragging the list up, on past the list's top, the row that
			// the drag began on not picked
			StandIn.Step(20);
			for (int i = 0; i < 4; i++)
				VRRun.Press(hand, paint.Find("Themes/NewTheme"));
			RectTransform list = (RectTransform) paint.Find("Themes/ThemeList");
			PaintThemeItem[] rows = list.GetComponentsInChildren<PaintThemeItem>();
			TMPro.TMP_InputField name = InventoryRun.Field(paint, "Name");
			// Every row is pressed at 0.3 of its width from the left. The first press selects
			// rows[0] and fills the name field.
			VRRun.Press(hand, rows[0].transform, 0.3f);
			VRRun.PointAt(hand, VRRun.Across(rows[3].transform, 0.3f));
			// The trigger goes down on rows[3], the drag passes rows[2] and ends far above the
			// list's top, and the release there leaves the name on rows[0], so the row under the
			// drag's start was not picked.
			VRRun.Trigger(hand, true);
			VRRun.PointAt(hand, VRRun.Across(rows[2].transform, 0.3f));
			VRRun.PointAt(hand, list.TransformPoint(new Vector3(list.rect.center.x, list.rect.yMax + 3000, 0)));
			VRRun.Trigger(hand, false);
			Assert.Equal(rows[0].FileName, name.text);
			// After the drag rows[4] can be pressed, and it fills the name field.
			VRRun.Press(hand, rows[4].transform, 0.3f);
			Assert.Equal(rows[4].FileName, name.text);
		}

		/// <summary>
		/// A park level played with a headset shows its objective on the tablet; a claw placed on
		/// the goal and taken live completes it, and the Done buttons lead to the results and back
		/// to the main menu.
		/// </summary>
		[Fact]
		public void TheParksGoalLeadsThroughTheTabletsDoneToItsResults()
		{
			// the park played from the main menu with a headset: its objective shows on the tablet
			PlayerRun.HeadsetToMainMenu();
			PropsRun.Load("HumanPark_Cooked");
			VRHand hand = VRRun.Hand(Handedness.Right);
			Tablet tablet = PlayerManager.vrPlayer.tablet;
			// The required objectives list is read through its private field by name and must hold
			// exactly one item.
			ObjectiveItem goal = ChallengeRun.Field<ObjectiveListUI>(tablet.objectivesUI, "m_RequiredUI").items.Single();
			Assert.Same(HumanRun.Entity<RSBoolObjective>("ReachGoal"), goal.Objective);

			// a claw, searched for on the tablet, set down on the goal; the laser on the tablet's play button takes it live, which completes the goal
			VRRun.Search(hand, "claw");
			// The hand is brought to the head first, so the place starts from the head's position.
			VRRun.Reach(hand, PlayerManager.vrPlayer.cameraTransform.position);
			// The claw is set half a unit above the goal and one unit toward negative z from it.
			VRRun.Place(hand, "Claw", GameObject.Find("Goal").transform.position + new Vector3(0, 0.5f, -1));
			VRRun.Press(hand, tablet.transform.Find("BottomBar/Edit/Play"));
			// Waits up to 120 frames for live mode and the goal's completion.
			GameRun.StepUntil(() => Playspace.liveMode && HumanRun.Entity<RSBoolObjective>("ReachGoal").IsComplete(), 120);

			// the laser on the objectives' Done: the tablet shows the results, over its pause button, and their Done returns to the main menu
			ObjectivesCompleteUI complete = tablet.GetComponentInChildren<ObjectivesCompleteUI>();
			VRRun.Press(hand, ChallengeRun.Field<Button>(complete, "m_DoneButton").transform);
			GameRun.StepUntil(() => ChallengeRun.Session() is ResultsSession);
			Assert.True(tablet.resultsUI.gameObject.activeInHierarchy);
			// With the results showing, the pause toggle opens nothing: the pause holder stays
			// inactive.
			VRRun.Press(hand, tablet.transform.Find("PauseToggle"));
			Assert.False(tablet.pauseUI.transform.Find("Holder").gameObject.activeSelf);
			// The save-on-continue toggle is pressed before the results' Done, which is followed
			// by a wait for the main menu.
			VRRun.Press(hand, ChallengeRun.Field<Toggle>(tablet.resultsUI, "m_SaveOnContinue").transform);
			VRRun.Press(hand, ChallengeRun.Field<Button>(tablet.resultsUI, "m_DoneButton").transform);
			GameRun.StepUntil(Lorbetor.Host.Game.AtMainMenu);
		}
	}
}
