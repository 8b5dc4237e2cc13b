/*
 * Finishes the VR player's tablet after BuildVRPlayer: its tabbed pages, transmitter bar,
 * settings, manual, follow panel and confirm panels, and then each hand's transmitter colour and
 * tooltip. BuildVRTabletPieces is the entry point and fixes the order of these steps. Most pieces
 * reuse the desktop builders and are then resized and rescaled onto the tablet's face with
 * TabletPage, Place and Line. LayOutTabletScreens is a separate public step for the challenge
 * screens, which must already exist under the tablet with the names it looks up. Fields that the
 * player keeps private are read through SerializedValue by reflection.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor.Host
{
	/// <summary>
	/// The VR tablet's and hands' own pieces beside its pages: the transmitter bar, the scene's questions, and the colour of the transmitter model in a hand.
	/// </summary>
	static public partial class Scenes
	{
		/// <summary>Places the tablet's and the hands' remaining pieces on a VR player that BuildVRPlayer made.</summary>
		static public void BuildVRTabletPieces(VRPlayer inPlayer)
		{
			GameObject tablet = inPlayer.tablet.gameObject;
			// The tabs, transmitter bar and settings are built before LayOutTablet, so its
			// PointerTargets pass over the whole tablet runs once they exist.
			BuildVRTabs(inPlayer.tablet);
			BuildVRTransmitterBar(tablet);
			BuildVRSettings(tablet);
			LayOutTablet(inPlayer.tablet);
			// The manual hangs off the player's transform controller rather than the tablet, but
			// it copies the tablet's position and scale.
			BuildManual(inPlayer.transformController.gameObject, tablet);
			BuildFollowUI((GameObject) SerializedValue(inPlayer, "m_FollowUI"));
			// the scene's questions while the VR player plays, built as the desktop screen's, over the tablet's face where the laser answers them
			ConfirmPanelGetter panels = BuildConfirmPanels(tablet);
			StandIn.Set(panels, "m_PaintThemePanel", PaintThemePanel(panels.transform));
			PointerTargets(panels.transform);

			// the tablet shows its back when seen from behind; the theatre screen turns to the player; the VR rig's space starts on the floor
			HmdBackFaceCulling faces = tablet.AddComponent<HmdBackFaceCulling>();
			StandIn.Set(faces, "m_Front", Child(tablet, "Front"));
			StandIn.Set(faces, "m_Back", Child(tablet, "Back"));
			((GameObject) SerializedValue(inPlayer, "m_TheatreScreen")).AddComponent<ChallengeBillboard>();
			((VRPlayer.Rig) SerializedValue(inPlayer, "m_VRRig")).root.AddComponent<VRTrackingSpace>();

			VRPlayerResources resources = (VRPlayerResources) SerializedValue(inPlayer, "m_Resources");
			// The cast expects m_Hands to hold a VRHandBase array. Each hand gets a colorizer and
			// a VR tooltip UI under its own UI.
			foreach (VRHandBase hand in (VRHandBase[]) SerializedValue(resources, "m_Hands"))
			{
				// ColorizeTransmitterModel needs the VRTransmitterModel that BuildHandPieces gave
				// the hand.
				ColorizeTransmitterModel(hand);
				StandIn.Set(hand, "m_TooltipUI", BuildTooltipUI(hand.UI.transform, PlatformMode.VR));
			}
		}

		/// <summary>
		/// The tablet's tabs down its left edge, each page as the desktop screen's tab panel holds it, scaled onto the tablet's
		/// face: the parts page (open at the start), the paint tab (the paint tool's modes, its colour palette with the
		/// eyedropper, and the paint themes), the constructs, the properties of the robots' parts (which a hand's configure
		/// action opens on its part) and the controls tab, where transmitters are added and their actions set.
		/// </summary>
		static private ToggleTabGroup BuildVRTabs(Tablet inTablet)
		{
			Transform t = inTablet.transform;
			// the controls tab's whole panel is the tab's page
			ControlsTabUI controls = BuildControlsTab(t);
			// The panel is the page the tab group switches. It starts off while the controls
			// component inside it is on, so showing the tab shows the controls.
			Transform panel = controls.transform.parent;
			panel.gameObject.SetActive(false);
			controls.gameObject.SetActive(true);
			LayOutControls(panel, null);
			StandIn.Set(inTablet, "m_ControlsUI", controls);
			StandIn.Set(inTablet, "m_ConstructsUI", BuildConstructsUI(t, PlatformMode.VR));
			OffWhileLive(inTablet.partsUI, inTablet.constructsUI);
			StandIn.Set(inTablet, "m_PropertiesTab", BuildPropertiesTab(t, PlatformMode.VR));
			ToggleTabGroup group = UI<ToggleTabGroup>(t, "Tabs");
			// The tab column sits at x -400, left of the pages, whose left edges TabletPage puts
			// at x -370.
			group.transform.localPosition = new Vector3(-400, 0, 0);
			// the paint tab's page without the desktop's PaintTabUI, which opens the desktop screen's tab on a paint undo
			RectTransform paint = UI<RectTransform>(t, "PaintTab");
			BuildPaintPage(paint);
			// These arrays share indices: panels[i], names[i], tabs[i] and toggles[i] describe one
			// tab. The indices 3 and 4 used below point at the properties and controls tabs, so
			// reordering these lists means changing those indices too.
			Component[] panels = { inTablet.partsUI, paint, inTablet.constructsUI, inTablet.propertiesUI, panel };
			string[] names = { "PartsTab", "PaintTab", "ConstructsTab", "PropertiesTab", "ControlsTab" };
			ToggleTabGroup.Tab[] tabs = new ToggleTabGroup.Tab[panels.Length];
			BadgedToggleItem[] toggles = new BadgedToggleItem[panels.Length];
			for (int i = 0; i < panels.Length; i++)
			{
				toggles[i] = ToggleItem(group.gameObject, names[i]);
				// The tabs step 60 down from y 120, giving 120, 60, 0, -60 and -120: a column of
				// 60-high squares centred on the face.
				toggles[i].transform.localPosition = new Vector3(0, 120 - i * 60, 0);
				((RectTransform) toggles[i].transform).sizeDelta = new Vector2(60, 60);
				// startOn is true only for index 0, so the parts page is the one open at the
				// start.
				tabs[i] = new ToggleTabGroup.Tab() { toggle = toggles[i].selectable, gameObject = panels[i].gameObject, startOn = i == 0 };
				// The controls panel is sized 560 by 520 and every other page gets the desktop
				// panel width by 880 high; TabletPage then scales each one to fit.
				TabletPage(panels[i].transform, panels[i] == panel ? new Vector2(560, 520) : new Vector2(DesktopPanelWidth, 880));
			}
			StandIn.Set(inTablet.propertiesUI, "m_Toggle", toggles[3]);
			StandIn.Set(controls, "m_Toggle", toggles[4]);
			StandIn.Set(group, "m_Tabs", tabs);
			StandIn.Set(inTablet, "m_TabsToggleGroup", group);
			return group;
		}

		/// <summary>Height of the tablet's face between its tool bar and its transmitter bar, where its pages show.</summary>
		private const float TabletPageHeight = 530;

		/// <summary>A page of the tablet (as big as the desktop screen has it), scaled to the face's height, right of the tabs.</summary>
		static private void TabletPage(Transform inPage, Vector2 inSize)
		{
			// The scale shrinks a page only when it is taller than the face. An 880-high page gets
			// 530/880, about 0.60, while the 520-high controls panel keeps 1, because 530/520 is
			// more than 1.
			float scale = Mathf.Min(1, TabletPageHeight / inSize.y);
			RectTransform page = (RectTransform) inPage;
			page.sizeDelta = inSize;
			page.localScale = Vector3.one * scale;
			// The page's centre goes half its scaled width right of x -370, so every page's left
			// edge lines up at -370. For example, the 560-wide controls panel at scale 1 is
			// centred at -90.
			page.localPosition = new Vector3(-370 + inSize.x * scale * 0.5f, 0, 0);
		}

		/// <summary>
		/// Where the tablet's frame sits: its bar of build tools along its top edge (the desktop's bar, scaled to the face's
		/// width); every control with a graphic that the laser finds, the filter's fields a collider that a hand touches.
		/// </summary>
		static private void LayOutTablet(Tablet inTablet)
		{
			RectTransform bar = (RectTransform) inTablet.transform.Find("BottomBar");
			bar.sizeDelta = new Vector2(1700, DesktopBarHeight);
			// The bar's 1700-wide desktop layout at scale 0.45 spans 765 units, centred at y 310
			// along the face's top.
			bar.localScale = Vector3.one * 0.45f;
			bar.localPosition = new Vector3(0, 310, 0);
			LayOutBottomBar(bar);
			PointerTargets(inTablet.transform);
			// This runs after the PointerTargets pass, so the blocker under the bar ends up as a
			// raycast target whatever that pass set.
			bar.Find("RaycastBlocker").GetComponent<Graphic>().raycastTarget = true;
			// a hand hovers a field, by touch or laser, and its trigger submits it; the tools' toggles, as the bar's other controls,
			// take the laser's press by their graphic, from any hand's tool (the paint and erase tools turn the hand's submit off)
			foreach (KeyboardField field in inTablet.partsUI.transform.Find("Filter").GetComponentsInChildren<KeyboardField>(true))
				TargetableField(field);
		}

		/// <summary>
		/// The tablet's transmitter bar along its bottom edge: a toggle per transmitter that a hand touches to take that transmitter
		/// into it, and in live mode the camera tool button that a hand touches to put away the transmitter it holds.
		/// </summary>
		static private TransmitterBarUI BuildVRTransmitterBar(GameObject inTablet)
		{
			TransmitterBarUI bar = BuildTransmitterBar(inTablet.transform);
			// The bar sits at y -300 along the face's bottom edge, opposite the tool bar at 310.
			bar.transform.localPosition = new Vector3(0, -300, 0);
			StandIn.Set(bar, "m_PlatformMode", PlatformMode.VR);
			string[] sides = { "Left", "Center", "Right" };
			for (int i = 0; i < sides.Length; i++)
				bar.transform.Find(sides[i]).localPosition = new Vector3((i - 1) * 200, 0, 0);

			// Only the item named Transmitter under Center is resized and made touchable here, and
			// its VRTransmitterModelActivator is given that same item as its toggle.
			TransmitterItem template = bar.transform.Find("Center/Transmitter").GetComponent<TransmitterItem>();
			((RectTransform) template.transform).sizeDelta = new Vector2(40, 40);
			TargetableField(template);
			StandIn.Set(template.gameObject.AddComponent<VRTransmitterModelActivator>(), "m_Toggle", template);

			VRCameraToolButton cameraTool = UI<VRCameraToolButton>(bar.transform, "CameraTool");
			// The camera tool sits at x 300, to the right of the Right group at 200.
			cameraTool.transform.localPosition = new Vector3(300, 0, 0);
			((RectTransform) cameraTool.transform).sizeDelta = new Vector2(40, 40);
			TargetableField(cameraTool);
			StandIn.Set(bar, "m_CameraToolButton", cameraTool.gameObject);
			return bar;
		}

		/// <summary>
		/// Where the challenge's screens sit on the tablet: the tutorial, objectives and unlock notes side by side above its face, as
		/// the desktop screen has them along the top of its view; the results over the face, laid out as on the desktop screen
		/// and scaled to the face's width; the pause menu over them, its button over its backdrop; the scene's questions over them all. The
		/// laser finds their controls.
		/// </summary>
		static public void LayOutTabletScreens(Tablet inTablet)
		{
			Transform t = inTablet.transform;
			string[] notes = { "Tutorial", "Objectives", "Unlock" };
			for (int i = 0; i < notes.Length; i++)
				Place(t.Find(notes[i]), new Vector2(0.5f, 0.5f), new Vector2((i - 1) * 380, 470), new Vector2(360, 240));
			LayOutHUD(t);
			LayOutResults(inTablet.resultsUI.transform);
			// The results keep the desktop's 1800 by 960 layout and are scaled by 0.45 to 810 by
			// 432 on the face.
			Place(inTablet.resultsUI.transform, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(1800, 960)).localScale = Vector3.one * 0.45f;
			// Each of these names must match a child that Find looks up under the tablet.
			foreach (string screen in new[] { "Tutorial", "Objectives", "Unlock", "Results", "Pause", "PauseToggle" })
				PointerTargets(t.Find(screen));
			// the pause menu laid out as the desktop screen's, scaled to the face right of the tabs; its button above the tabs,
			// under the results, which it does not pause over, as the desktop's hot keys are off there
			Transform pause = Place(t.Find("Pause"), new Vector2(0.5f, 0.5f), new Vector2(30, 0), new Vector2(1920, 1080));
			// At 0.4 the 1920 by 1080 menu takes 768 by 432 on the face, centred 30 right of the
			// middle.
			pause.localScale = Vector3.one * 0.4f;
			Menu.LayOutPause(pause);
			// UI children later in the sibling list draw over earlier ones, so these calls stack
			// the screens from bottom to top: the pause menu, its toggle, the results, then the
			// confirm panels. Changing this order changes what covers what.
			pause.SetAsLastSibling();
			Place(t.Find("PauseToggle"), new Vector2(0.5f, 0.5f), new Vector2(-375, 185), new Vector2(50, 50)).SetAsLastSibling();
			inTablet.resultsUI.transform.SetAsLastSibling();
			t.Find("ConfirmPanels").SetAsLastSibling();
		}

		#region Settings

		/// <summary>
		/// The tablet's gear, pulsing until first pressed, that shows the VR settings beside the tablet: the move target's
		/// settings and the button that opens the hand controls' layout screen.
		/// </summary>
		static private void BuildVRSettings(GameObject inTablet)
		{
			RectTransform settings = UI<RectTransform>(inTablet.transform, "Settings");
			// The settings panel stands at x 800, off the face's right side, and starts hidden.
			settings.localPosition = new Vector3(800, 0, 0);
			settings.sizeDelta = new Vector2(400, 600);
			settings.gameObject.SetActive(false);
			// under the manual's toggle, clear of the tool bar's live row (its pause at the bar's right end)
			Toggle gear = TabletToggle(inTablet, "SettingsToggle", new Vector3(400, 140, 0));
			// The gear's state drives the panel directly: on shows it and off hides it.
			StandIn.AddPersistentListener<bool>(gear.onValueChanged, settings.gameObject.SetActive);
			// The pulse added here is stopped on every change of the gear, including the first
			// press.
			StandIn.AddPersistentListener(gear.onValueChanged, gear.gameObject.AddComponent<TabletButtonPulse>().StopAnim);

			BuildVRCameraSettings(settings);
			// The layout screen is built on the tablet, not inside the settings panel; the button
			// in the settings only opens it.
			VRControllerLayoutUI layout = BuildControllerLayout(inTablet);
			Button open = UI<Button>(settings, "ControllerLayoutButton");
			Line(settings, new Vector2(0.5f, 0), new Vector2(0, 30), Vector2.zero, new Vector2(300, 50), "ControllerLayoutButton");
			StandIn.AddPersistentListener(open.onClick, layout.Open);
		}

		/// <summary>A toggle on the tablet's face, with the sprite its pulse fades.</summary>
		static private Toggle TabletToggle(GameObject inTablet, string inName, Vector3 inAt)
		{
			Toggle toggle = UI<Toggle>(inTablet.transform, inName);
			// inAt is a local position on the tablet; the gear and manual toggles both use x 400,
			// at y 140 and 220.
			toggle.transform.localPosition = inAt;
			((RectTransform) toggle.transform).sizeDelta = new Vector2(60, 60);
			toggle.gameObject.AddComponent<Image>();
			toggle.gameObject.AddComponent<SpriteRenderer>();
			return toggle;
		}

		/// <summary>
		/// The move target's settings: its mode (step or smooth) along the top, under it the step's radius, height and angle
		/// fields and toggles, or the smooth mode's toggles, and the button that resets each.
		/// </summary>
		static private VRPlayerCameraUI BuildVRCameraSettings(Transform inParent)
		{
			VRPlayerCameraUI camera = UI<VRPlayerCameraUI>(inParent, "Camera");
			// The camera settings are built inactive and switched on at the end, so Awake and
			// OnEnable run with the fields set. They stay hidden while their parent settings panel
			// is off.
			camera.gameObject.SetActive(false);
			GameObject go = camera.gameObject;
			Fill(camera.transform);
			EventToggleGroup modes = UI<EventToggleGroup>(go.transform, "Mode");
			Toggle[] toggles = { UI<Toggle>(modes.transform, "Step"), UI<Toggle>(modes.transform, "Smooth") };
			StandIn.Set(modes, "m_Toggles", toggles);
			StandIn.Set(camera, "m_ModeGroup", modes);
			StandIn.Set(camera, "m_ModeIcon", UI<Image>(go.transform, "ModeIcon"));
			// The two icon images sit on the Step and Smooth toggles themselves, in the same order
			// as m_Toggles.
			StandIn.Set(camera, "m_Icons", new Image[] { toggles[0].gameObject.AddComponent<Image>(), toggles[1].gameObject.AddComponent<Image>() });

			GameObject step = UI<RectTransform>(go.transform, "StepOptions").gameObject;
			StandIn.Set(camera, "m_StepOptionsHolder", step);
			// Each name drops its m_ prefix for the child; for example, m_RadiusField makes a
			// numpad field named RadiusField, targetable like the filter's fields in LayOutTablet.
			foreach (string field in new string[] { "m_RadiusField", "m_HeightField", "m_AngleField" })
			{
				KeyboardField input = BuildKeyboardField(step, field.Substring(2), Keyboard.Mode.Numpad, "");
				TargetableField(input);
				StandIn.Set(camera, field, input);
			}
			foreach (string toggle in new string[] { "m_AutoRotateToggle", "m_ShowUIToggle", "m_StepPivotToggle" })
				StandIn.Set(camera, toggle, UI<Toggle>(step.transform, toggle.Substring(2)));
			StandIn.AddPersistentListener(UI<Button>(step.transform, "Reset").onClick, camera.ResetStep);

			GameObject smooth = UI<RectTransform>(go.transform, "SmoothOptions").gameObject;
			StandIn.Set(camera, "m_SmoothOptionsHolder", smooth);
			foreach (string toggle in new string[] { "m_SmoothRotationToggle", "m_SmoothPivotToggle" })
				StandIn.Set(camera, toggle, UI<Toggle>(smooth.transform, toggle.Substring(2)));
			StandIn.AddPersistentListener(UI<Button>(smooth.transform, "Reset").onClick, camera.ResetSmooth);

			// top anchors to the panel's top centre, down moves each row 50 lower, and row is the
			// 300 by 40 size of a toggle row.
			Vector2 top = new Vector2(0.5f, 1), down = new Vector2(0, -50), row = new Vector2(300, 40);
			Line(go.transform, top, new Vector2(-100, -40), Vector2.zero, new Vector2(60, 60), "ModeIcon");
			Line(modes.transform, new Vector2(0.5f, 0.5f), new Vector2(-75, 0), new Vector2(150, 0), new Vector2(140, 50), "Step", "Smooth");
			Place(modes.transform, top, new Vector2(50, -40), new Vector2(300, 60));
			Place(step.transform, top, new Vector2(0, -300), new Vector2(400, 420));
			// The step options and smooth options take the same rect, 300 below the top.
			Place(smooth.transform, top, new Vector2(0, -300), new Vector2(400, 420));
			// the fields keep the size that their colliders have
			Line(step.transform, top, new Vector2(0, -25), down, new Vector2(160, 30), "RadiusField", "HeightField", "AngleField");
			// Starting at y -175 and stepping 50, the toggles and Reset fall at -175, -225, -275
			// and -325, under the three fields at -25, -75 and -125.
			Line(step.transform, top, new Vector2(0, -175), down, row, "AutoRotateToggle", "ShowUIToggle", "StepPivotToggle", "Reset");
			Line(smooth.transform, top, new Vector2(0, -25), down, row, "SmoothRotationToggle", "SmoothPivotToggle", "Reset");
			camera.gameObject.SetActive(true);
			return camera;
		}

		/// <summary>
		/// The hand controls' layout screen, hidden until opened: the hand element to place (its list opening below it) and the
		/// close button along its top, its position, rotation and scale sliders under them, then the tool layouts it cycles through
		/// and its reset, switch-hands, mirror and export buttons along its bottom.
		/// </summary>
		static private VRControllerLayoutUI BuildControllerLayout(GameObject inTablet)
		{
			VRControllerLayoutUI layout = UI<VRControllerLayoutUI>(inTablet.transform, "ControllerLayout");
			// At x 1400 the layout screen stands beyond the settings panel at 800.
			layout.transform.localPosition = new Vector3(1400, 0, 0);
			((RectTransform) layout.transform).sizeDelta = new Vector2(600, 700);
			Transform t = layout.transform;
			StandIn.Set(layout, "m_ControllerElementDropdown", UI<TMP_Dropdown>(t, "Element"));
			StandIn.Set(layout, "m_PositionSliders", BuildVector3Sliders(t, "Position"));
			StandIn.Set(layout, "m_RotationSliders", BuildVector3Sliders(t, "Rotation"));
			StandIn.Set(layout, "m_ScaleSliders", BuildVector3Sliders(t, "Scale"));
			// Resources.Load returns null when no asset is at the path, which leaves the field
			// empty.
			StandIn.Set(layout, "m_VRResources", Resources.Load<VRToolResources>("VR/Tools/VRToolResources"));
			StandIn.Set(layout, "m_CustomizeConifg", Resources.Load<VRToolUIConfig>("VR/Tools/Layouts/Customize"));
			foreach (string button in new string[] { "m_ResetDefaultsButton", "m_switchHandsButton", "m_MirrorLeftToRightButton", "m_cycleUIConfigLeftButton", "m_cycleUIConfigRightButton" })
				StandIn.Set(layout, button, UI<Button>(t, button.Substring(2)));
			Button export = UI<Button>(t, "ExportButton");
			// The export button gets a TextMeshProUGUI child named Text, and no field keeps a
			// reference to it.
			UI<TextMeshProUGUI>(export.transform, "Text");
			StandIn.Set(layout, "m_ExportButton", export);
			StandIn.Set(layout, "m_UIConfigDisplayText", UI<TextMeshProUGUI>(t, "Config"));
			StandIn.Set(layout, "m_UpperTrackingToggle", UI<Toggle>(t, "UpperTracking"));
			// Closing goes through layout.Close; opening is wired from the button in
			// BuildVRSettings.
			StandIn.AddPersistentListener(UI<Button>(t, "CloseButton").onClick, layout.Close);

			Vector2 top = new Vector2(0.5f, 1), bottom = new Vector2(0.5f, 0), size = new Vector2(140, 40), step = new Vector2(150, 0);
			Line(t, top, new Vector2(0, -30), Vector2.zero, new Vector2(300, 40), "Element");
			Line(t, Vector2.one, new Vector2(-30, -30), Vector2.zero, new Vector2(50, 50), "CloseButton");
			Line(t, top, new Vector2(0, -140), new Vector2(0, -150), new Vector2(560, 140), "Position", "Rotation", "Scale");
			// Four 140-wide buttons starting at x -225 in steps of 150 land at -225, -75, 75 and
			// 225, 10 apart, in a row 75 above the bottom. The cycle row sits below it at 25.
			Line(t, bottom, new Vector2(-225, 75), step, size, "ResetDefaultsButton", "switchHandsButton", "MirrorLeftToRightButton", "ExportButton");
			Line(t, bottom, new Vector2(-225, 25), step, size, "cycleUIConfigLeftButton", "Config", "cycleUIConfigRightButton", "UpperTracking");
			return layout;
		}

		/// <summary>Three sliders (x, y, z), each with its value text and step buttons, the range's zoom buttons and the button that copies x to all.</summary>
		static private Vector3Sliders BuildVector3Sliders(Transform inParent, string inName)
		{
			Vector3Sliders sliders = UI<Vector3Sliders>(inParent, inName);
			Transform t = sliders.transform;
			foreach (string axis in new string[] { "x", "y", "z" })
			{
				Slider slider = UI<Slider>(t, axis + "Slider");
				// These field names have no m_ prefix and are built from the axis; for example, x
				// gives xSlider, xDisplayText, xIncrementButton and xDecrementButton.
				StandIn.Set(sliders, axis + "Slider", slider);
				StandIn.Set(sliders, axis + "DisplayText", UI<TextMeshProUGUI>(slider.transform, "Value"));
				StandIn.Set(sliders, axis + "IncrementButton", UI<Button>(slider.transform, "Increment"));
				StandIn.Set(sliders, axis + "DecrementButton", UI<Button>(slider.transform, "Decrement"));
			}
			foreach (string button in new string[] { "zoomInButton", "zoomOutButton", "setXForAllButton" })
				StandIn.Set(sliders, button, UI<Button>(t, button));

			// the sliders one under another, each with its step buttons at its ends and its value beside them; the range's buttons at the right
			Line(t, new Vector2(0.5f, 1), new Vector2(-60, -25), new Vector2(0, -45), new Vector2(300, 35), "xSlider", "ySlider", "zSlider");
			Line(t, Vector2.one, new Vector2(-40, -25), new Vector2(0, -45), new Vector2(80, 35), "zoomInButton", "zoomOutButton", "setXForAllButton");
			// The search includes inactive objects, so every slider made above gets its step
			// buttons and value placed.
			foreach (Slider slider in t.GetComponentsInChildren<Slider>(true))
			{
				Line(slider.transform, new Vector2(0, 0.5f), new Vector2(-25, 0), Vector2.zero, new Vector2(40, 35), "Decrement");
				// Increment sits 25 right of the slider's right end, and the value sits 60 further
				// along at 85.
				Line(slider.transform, new Vector2(1, 0.5f), new Vector2(25, 0), new Vector2(60, 0), new Vector2(40, 35), "Increment", "Value");
			}
			return sliders;
		}

		#endregion // Settings

		#region Manual

		/// <summary>
		/// The manual: a panel out by the tablet at the start, that the tablet's manual toggle puts away and brings back, that a hand grabs
		/// (by its handle too) and that faces the player while held; its pages scroll sideways by the scrollbar under them.
		/// </summary>
		static private Manual BuildManual(GameObject inSpace, GameObject inTablet)
		{
			// the manual's holder has the tablet's scale; it opens at the anchor to the left of the tablet
			GameObject holder = Child(inSpace, "ManualHolder");
			holder.transform.localPosition = inTablet.transform.localPosition;
			holder.transform.localScale = inTablet.transform.localScale;
			Transform anchor = Child(holder, "ManualAnchor").transform;
			// The anchor is 900 to the left of the holder's origin, in the tablet's scaled units.
			anchor.localPosition = new Vector3(-900, 0, 0);

			RectTransform go = UI<RectTransform>(holder.transform, "Manual");
			go.sizeDelta = new Vector2(400, 300);
			// The collider matches the 400 by 300 panel and is 10 deep, so a hand has a volume to
			// grab.
			go.gameObject.AddComponent<BoxCollider>().size = new Vector3(400, 300, 10);
			go.gameObject.AddComponent<Interactable>();
			Grabbable grabbable = go.gameObject.AddComponent<Grabbable>();
			Shrinkable shrinkable = go.gameObject.AddComponent<Shrinkable>();
			go.gameObject.AddComponent<Canvas>();
			StandIn.Set(go.gameObject.AddComponent<HmdBillboard>(), "m_Grabbable", grabbable);
			AttachGrabbableButton handle = UI<AttachGrabbableButton>(go, "Handle");
			handle.transform.localPosition = new Vector3(0, 170, 0);
			// The handle, 170 up, sits just above the panel's top edge at 150 and has its own
			// collider, so it can be grabbed apart from the page.
			handle.gameObject.AddComponent<BoxCollider>().size = new Vector3(100, 40, 10);
			handle.gameObject.AddComponent<Interactable>();
			StandIn.Set(handle, "m_Grabbable", grabbable);

			Manual manual = go.gameObject.AddComponent<Manual>();
			StandIn.Set(manual, "m_Grabbable", grabbable);
			StandIn.Set(manual, "m_Shrinkable", shrinkable);
			StandIn.Set(manual, "m_TabletAnchor", anchor);
			// it is out when the player starts, its toggle on
			go.localPosition = anchor.localPosition;
			Toggle toggle = TabletToggle(inTablet, "ManualToggle", new Vector3(400, 220, 0));
			// m_IsOn is written before any listener is added, so starting on calls nothing.
			StandIn.Set(toggle, "m_IsOn", true);
			StandIn.Set(manual, "m_TabletToggle", toggle);
			StandIn.AddPersistentListener<bool>(toggle.onValueChanged, manual.SetVisible);
			BuildManualPages(go);
			return manual;
		}

		/// <summary>
		/// The page count sets the content width, the page positions, the scrollbar's steps and the
		/// handle's width.
		/// </summary>
		private const int ManualPages = 4;

		/// <summary>The manual's pages side by side in a view a page wide, and the scrollbar a hand steps or drags through them.</summary>
		static private void BuildManualPages(RectTransform inManual)
		{
			ScrollRect scroll = UI<ScrollRect>(inManual, "Pages");
			scroll.horizontal = true;
			scroll.vertical = false;
			scroll.viewport = UI<RectTransform>(scroll.transform, "Viewport");
			scroll.viewport.sizeDelta = new Vector2(400, 260);
			RectTransform content = UI<RectTransform>(scroll.viewport, "Content");
			content.sizeDelta = new Vector2(400 * ManualPages, 260);
			// With 4 pages the content is 1600 wide and shifted 600 right, and the pages sit at
			// -600, -200, 200 and 600 inside it, so page 0 lands at the viewport's centre.
			content.localPosition = new Vector3(200 * (ManualPages - 1), 0, 0);
			for (int i = 0; i < ManualPages; i++)
				UI<Image>(content, "Page" + i).transform.localPosition = new Vector3(400 * i - 200 * (ManualPages - 1), 0, 0);
			scroll.content = content;

			RectTransform area = UI<RectTransform>(inManual, "Scrollbar");
			area.localPosition = new Vector3(0, -140, 0);
			area.sizeDelta = new Vector2(400, 20);
			area.gameObject.AddComponent<BoxCollider>().size = new Vector3(400, 20, 10);
			area.gameObject.AddComponent<Interactable>();
			Scrollbar bar = area.gameObject.AddComponent<Scrollbar>();
			// With four steps the scrollbar's value snaps to 0, 1/3, 2/3 and 1, one stop per page.
			bar.numberOfSteps = ManualPages;
			bar.handleRect = UI<RectTransform>(area, "Handle");
			// 400 / ManualPages is integer division, giving 100 for four pages; a count that does
			// not divide 400 is rounded down.
			bar.handleRect.sizeDelta = new Vector2(400 / ManualPages, 20);
			scroll.horizontalScrollbar = bar;
			UIScrollbar handle = area.gameObject.AddComponent<UIScrollbar>();
			handle.sliderArea = area;
			handle.scrollView = scroll;
			StandIn.Set(handle, "m_Scrollbar", bar);
			BoxCollider handleCollider = bar.handleRect.gameObject.AddComponent<BoxCollider>();
			handleCollider.size = new Vector3(400 / ManualPages, 20, 10);
			// The handle's collider is a trigger, so it detects the hand without pushing it.
			handleCollider.isTrigger = true;
			StandIn.Set(handle, "m_HandleCollider", handleCollider);
			StandIn.Set(handle, "m_HandleColor", bar.handleRect.gameObject.AddComponent<ColorPropertyBlock>());
		}

		#endregion // Manual

		/// <summary>
		/// The panel that follows the player's head: its start button (a hand touches it, or its laser meets it), shown until
		/// pressed, then the panel it pops in; set where the player stood when they pressed it.
		/// </summary>
		static private VRFollowUI BuildFollowUI(GameObject inFollowUI)
		{
			// The follow UI stays inactive while its component is added and filled, and is
			// switched on at the end.
			inFollowUI.SetActive(false);
			VRFollowUI follow = inFollowUI.AddComponent<VRFollowUI>();
			RectTransform start = UI<RectTransform>(inFollowUI.transform, "StartUI");
			// At a scale of 0.001, 1000 canvas units make one world unit.
			start.localScale = Vector3.one * 0.001f;
			StandIn.Set(follow, "m_StartUI", start.gameObject);
			Button startButton = UI<Button>(start, "StartButton");
			TargetableField(startButton);
			StandIn.Set(follow, "m_StartButton", startButton);
			RectTransform panel = UI<RectTransform>(inFollowUI.transform, "Panel");
			panel.localScale = Vector3.one * 0.001f;
			StandIn.Set(follow, "m_Tablet", panel.gameObject);
			inFollowUI.SetActive(true);
			return follow;
		}

		/// <summary>What the editor shows of a serialized field.</summary>
		static private object SerializedValue(object inTarget, string inField)
		{
			// Only non-public instance fields declared on the object's own runtime type are found.
			// A missing name makes GetField return null, and GetValue then throws a
			// NullReferenceException.
			return inTarget.GetType().GetField(inField, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(inTarget);
		}

		/// <summary>The hand's transmitter model takes the colour of the transmitter it shows, on the model's body.</summary>
		static private void ColorizeTransmitterModel(VRHandBase inHand)
		{
			// The search includes inactive children and takes the first VRTransmitterModel found;
			// its body renderer must be a child named Body.
			VRTransmitterModel model = inHand.GetComponentInChildren<VRTransmitterModel>(true);
			TransmitterColorizer colorizer = model.gameObject.AddComponent<TransmitterColorizer>();
			StandIn.Set(colorizer, "m_PartMaterial", Child<Materials.LorbetorMaterialRenderer>(model.gameObject, "Body"));
			StandIn.Set(model, "m_Colorizer", colorizer);
		}
	}
}
