/*
 * Builds a challenge scene's player rigs in code. BuildPlayers registers the keyboard resources,
 * makes sure an EventSystem exists, builds the desktop and VR players under an inactive
 * PlayerManager, and then builds the transform gizmo. Each builder takes its children by name
 * through Child or UI and wires their components by field name with StandIn.Set, so the strings
 * must match the components' fields. Objects are mostly kept inactive while they are wired and
 * switched on at the end, so their components wake with their references in place. The desktop
 * screen and the VR tablet share BuildBottomBar, FillToolbar and BuildPauseUI, differing only in
 * the PlatformMode passed in.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Lorbetor.Host
{
	/// <summary>
	/// The players' rigs as a challenge scene holds them: the PlayerManager with the desktop player
	/// (camera, mouse hand, screen UI with its toolbar) and the VR player (its VR and mouse-emulated fallback rigs).
	/// </summary>
	static public partial class Scenes
	{
		/// <summary>
		/// The desktop tool bar's items, in order. Each item's child name is its ToolType's
		/// ToString, and BuildToolbar sets each item's m_ToolType from the same entry.
		/// </summary>
		static public readonly DesktopTool.ToolType[] DesktopToolbarTools = {
			DesktopTool.ToolType.Grab, DesktopTool.ToolType.Translate, DesktopTool.ToolType.Rotate, DesktopTool.ToolType.Resize,
			DesktopTool.ToolType.Joint, DesktopTool.ToolType.Erase, DesktopTool.ToolType.Paint, DesktopTool.ToolType.Nil, DesktopTool.ToolType.Camera
		};

		/// <summary>The scene's EventSystem, made once.</summary>
		static public EventSystem BuildEventSystem()
		{
			// An existing current EventSystem is returned as it is, so calling this again doesn't
			// add a second one.
			if (EventSystem.current != null)
				return EventSystem.current;
			GameObject go = new GameObject("EventSystem");
			// VREventSystem serves as the EventSystem, and PlatformDragThreshold is given that
			// system through its m_EventSystem field.
			EventSystem system = go.AddComponent<VREventSystem>();
			go.AddComponent<VRInputModule>();
			StandIn.Set(go.AddComponent<PlatformDragThreshold>(), "m_EventSystem", system);
			return system;
		}

		/// <summary>The PlayerManager and both players under it; the players start inactive until the manager activates one.</summary>
		static public PlayerManager BuildPlayers()
		{
			// The KeyboardManager resource is registered before any player is built.
			// RegisterPlayerResources returns early once the path loads, so repeated builds
			// register it only once.
			RegisterPlayerResources();
			BuildEventSystem();
			GameObject root = new GameObject("Players");
			// Unity runs Awake for components on an inactive object only when it is activated.
			// PlayerManager and everything under it therefore wake only at SetActive(true), with
			// their fields already set.
			root.SetActive(false);
			PlayerManager manager = root.AddComponent<PlayerManager>();
			StandIn.Set(manager, "m_DesktopPlayer", BuildDesktopPlayer(root));
			StandIn.Set(manager, "m_VRPlayer", BuildVRPlayer(root));
			root.SetActive(true);
			// The gizmo is built on its own root, outside Players.
			BuildTransformGizmo();
			return manager;
		}

		#region Gizmo

		/// <summary>
		/// The transform gizmo of the build tools: a control per mode (translate, rotate, resize), each with its handles;
		/// the gizmo turns on the control of its mode.
		/// </summary>
		static public TransformGizmo BuildTransformGizmo()
		{
			GameObject go = new GameObject("TransformGizmo");
			// The gizmo is kept inactive until its three controls are wired, so TransformGizmo
			// wakes with them in place.
			go.SetActive(false);
			TransformGizmo gizmo = go.AddComponent<TransformGizmo>();

			TranslateGizmoControl translate = GizmoControl<TranslateGizmoControl>(gizmo, "Translate");
			// The translate handles all sit at the center (offset zero) and face along their axis;
			// GizmoHandle then pushes each arrow one unit out along that axis.
			StandIn.Set(translate, "m_XHandle", GizmoHandle(translate, "X", Vector3.zero, Vector3.right));
			StandIn.Set(translate, "m_YHandle", GizmoHandle(translate, "Y", Vector3.zero, Vector3.up));
			StandIn.Set(translate, "m_ZHandle", GizmoHandle(translate, "Z", Vector3.zero, Vector3.forward));

			RotateGizmoControl rotate = GizmoControl<RotateGizmoControl>(gizmo, "Rotate");
			// The three rings turn about X, Y and Z, each lying across its axis.
			StandIn.Set(rotate, "m_XHandle", GizmoRing(rotate, "X", Vector3.right));
			StandIn.Set(rotate, "m_YHandle", GizmoRing(rotate, "Y", Vector3.up));
			StandIn.Set(rotate, "m_ZHandle", GizmoRing(rotate, "Z", Vector3.forward));

			ResizeGizmoControl resize = GizmoControl<ResizeGizmoControl>(gizmo, "Resize");
			// Each resize handle sits one unit out along a face's direction, with offset and axis
			// the same; for example, XNeg sits at (-1, 0, 0) facing -X. Its arrow then stays at
			// its own origin.
			StandIn.Set(resize, "m_XNegHandle", GizmoHandle(resize, "XNeg", Vector3.left, Vector3.left));
			StandIn.Set(resize, "m_XPosHandle", GizmoHandle(resize, "XPos", Vector3.right, Vector3.right));
			StandIn.Set(resize, "m_YNegHandle", GizmoHandle(resize, "YNeg", Vector3.down, Vector3.down));
			StandIn.Set(resize, "m_YPosHandle", GizmoHandle(resize, "YPos", Vector3.up, Vector3.up));
			StandIn.Set(resize, "m_ZNegHandle", GizmoHandle(resize, "ZNeg", Vector3.back, Vector3.back));
			StandIn.Set(resize, "m_ZPosHandle", GizmoHandle(resize, "ZPos", Vector3.forward, Vector3.forward));

			StandIn.Set(gizmo, "m_TranslateControl", translate);
			StandIn.Set(gizmo, "m_RotateControl", rotate);
			StandIn.Set(gizmo, "m_ResizeControl", resize);
			go.SetActive(true);
			return gizmo;
		}

		static private T GizmoControl<T>(TransformGizmo inGizmo, string name) where T : GizmoControl
		{
			T control = Child<T>(inGizmo.gameObject, name);
			// Each control starts inactive, and every control gets a pivot handle at its center.
			control.gameObject.SetActive(false);
			StandIn.Set(control, "m_Gizmo", inGizmo);
			StandIn.Set(control, "m_PivotHandle", GizmoHandle(control, "Pivot", Vector3.zero, Vector3.forward));
			return control;
		}

		/// <summary>
		/// A handle of a gizmo control at the given offset, facing along the given axis; the arrow (the collider the
		/// hand hovers) lies one unit out along it. The translate arrows sit on the gizmo's center and point outwards;
		/// the pivot handle is a small ball at the center.
		/// </summary>
		static private GameObject GizmoHandle(GizmoControl inControl, string name, Vector3 inOffset, Vector3 inAxis)
		{
			GameObject go = GizmoHandle(inControl, name, inAxis);
			go.transform.localPosition = inOffset;
			GameObject arrow = Child(go, "Arrow");
			// The arrow takes the handle's layer, the Gizmo layer, since it is the collider that
			// gets hovered.
			arrow.layer = go.layer;
			bool pivot = name == "Pivot";
			// The arrow is pushed out only for a handle at the center that isn't the pivot, that
			// is, the translate arrows. It goes one unit along local forward, which the handle's
			// LookRotation has turned onto its axis. Resize handles, already one unit out, and the
			// pivot keep their arrow at their origin.
			arrow.transform.localPosition = inOffset == Vector3.zero && !pivot ? Vector3.forward : Vector3.zero;
			// A sphere of radius 0.05 is the whole hit area of a handle's arrow.
			arrow.AddComponent<SphereCollider>().radius = 0.05f;
			return go;
		}

		/// <summary>
		/// A rotate ring about the given axis, round the gizmo's center: the handle faces along the axis (the axis the
		/// control turns about) and the ring lies across it, a flat band of triangles that the hover raycast meets.
		/// </summary>
		static private GameObject GizmoRing(GizmoControl inControl, string name, Vector3 inAxis)
		{
			// The 32 segments step 2π/32 (11.25°) around the ring, each making one vertex at
			// radius 0.9 and one at 1.1, so the band is 0.2 wide around radius 1.
			const int segments = 32;
			const float inner = 0.9f, outer = 1.1f;
			GameObject go = GizmoHandle(inControl, name, inAxis);
			Vector3[] vertices = new Vector3[segments * 2];
			// Each segment takes 12 indices: the quad's two triangles once in each winding, so the
			// collider has faces on both sides. By default, Unity's raycasts don't hit a mesh
			// collider's back faces.
			int[] triangles = new int[segments * 12];
			for (int i = 0; i < segments; i++)
			{
				float angle = i * Mathf.PI * 2 / segments;
				// The ring lies in the handle's local XY plane, across the local Z that
				// LookRotation pointed along the axis.
				Vector3 dir = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0);
				vertices[i * 2] = dir * inner;
				vertices[i * 2 + 1] = dir * outer;
				// next wraps the last segment back to the first pair: for i = 31, (31 + 1) % 32 *
				// 2 = 0, which closes the ring.
				int next = (i + 1) % segments * 2;
				int[] quad = { i * 2, i * 2 + 1, next + 1, i * 2, next + 1, next, i * 2, next + 1, i * 2 + 1, i * 2, next, next + 1 };
				System.Array.Copy(quad, 0, triangles, i * 12, 12);
			}
			// The same mesh goes to the ring's MeshFilter and its MeshCollider.
			Mesh mesh = new Mesh() { name = "Ring", vertices = vertices, triangles = triangles };
			GameObject ring = Child(go, "Ring");
			ring.layer = go.layer;
			ring.AddComponent<MeshFilter>().sharedMesh = mesh;
			ring.AddComponent<MeshCollider>().sharedMesh = mesh;
			return go;
		}

		/// <summary>A gizmo handle facing along the axis, on the gizmo layer (above the parts for the hover); hovering it lights it.</summary>
		static private GameObject GizmoHandle(GizmoControl inControl, string name, Vector3 inAxis)
		{
			GameObject go = Child(inControl.gameObject, name);
			go.layer = LayerMask.NameToLayer("Gizmo");
			// LookRotation needs an up vector that isn't parallel to the forward. For an axis
			// mostly along Y (|y| > 0.5, e.g. Vector3.up) it takes forward as up; otherwise it
			// takes up.
			go.transform.localRotation = Quaternion.LookRotation(inAxis, Mathf.Abs(inAxis.y) > 0.5f ? Vector3.forward : Vector3.up);
			Interactable interactable = go.AddComponent<Interactable>();
			GizmoHandle handle = go.AddComponent<GizmoHandle>();
			StandIn.Set(handle, "m_Control", inControl);
			StandIn.Set(handle, "m_Interactable", interactable);
			// The ColorPropertyBlock goes on the same object as the MeshRenderer just added, which
			// is the handle's own.
			StandIn.Set(handle, "m_ColorProperty", go.AddComponent<MeshRenderer>().gameObject.AddComponent<ColorPropertyBlock>());
			return go;
		}

		#endregion // Gizmo

		#region Desktop

		static public DesktopPlayer BuildDesktopPlayer(GameObject parent)
		{
			GameObject go = Child(parent, "DesktopPlayer");
			DesktopPlayer player = go.AddComponent<DesktopPlayer>();

			DesktopUI ui = BuildDesktopUI(go);

			Camera cam = Child<Camera>(go, "Camera");
			// The MainCamera tag is what Unity's Camera.main looks for.
			cam.tag = "MainCamera";
			DesktopCamera desktopCam = cam.gameObject.AddComponent<DesktopCamera>();
			StandIn.Set(desktopCam, "m_Camera", cam);
			// The camera gets the viewport built by BuildDesktopUI, which is why the UI is built
			// first.
			StandIn.Set(desktopCam, "m_Viewport", ui.viewport);

			DesktopHand hand = Child<DesktopHand>(go, "Hand");
			StandIn.Set(hand, "m_Player", player);
			StandIn.Set(hand, "m_KeyboardInput", Child<KeyboardDevice>(hand.gameObject, "Keyboard"));
			StandIn.Set(hand, "m_MouseInput", Child<MouseDevice>(hand.gameObject, "Mouse"));
			// the snap volumes are for snapping, not for hovering; the VR player's controls on the parts are not the mouse's
			hand.hoverLayerMask = ~(1 << Layers.faceSnap | 1 << Layers.rodSnap | 1 << Layers.vrUI);

			StandIn.Set(player, "m_Hand", hand);
			StandIn.Set(player, "m_Camera", desktopCam);
			StandIn.Set(player, "m_DesktopUI", ui);
			return player;
		}

		static private DesktopUI BuildDesktopUI(GameObject parent)
		{
			GameObject go = Child(parent, "DesktopUI");
			ScreenCanvas(go);
			DesktopUI ui = go.AddComponent<DesktopUI>();
			StandIn.Set(ui, "m_CanvasGroup", go.AddComponent<CanvasGroup>());

			// the build view: the screen right of the tab panels, between the top and bottom bars; it takes the pointer
			DesktopViewport viewport = UI<DesktopViewport>(go.transform, "Viewport");
			// With anchors stretched over the whole screen, offsetMin moves the left edge in by
			// DesktopPanelWidth and the bottom up by DesktopBarHeight, and offsetMax brings the
			// top down by DesktopBarHeight; the right edge stays at the screen's.
			RectTransform view = viewport.GetComponent<RectTransform>();
			view.anchorMin = Vector2.zero;
			view.anchorMax = Vector2.one;
			view.offsetMin = new Vector2(DesktopPanelWidth, DesktopBarHeight);
			view.offsetMax = new Vector2(0, -DesktopBarHeight);
			// A clear Image draws nothing but is still a raycast target, which lets the viewport
			// take the pointer.
			viewport.gameObject.AddComponent<Image>().color = Color.clear;
			StandIn.Set(viewport, "m_RectTransform", view);
			StandIn.Set(ui, "m_Viewport", viewport);
			StandIn.Set(ui, "m_SelectBox", UI<RectTransform>(go.transform, "SelectBox"));

			StandIn.Set(ui, "m_BottomBar", BuildBottomBar(go, PlatformMode.Desktop));
			BuildCameraModeUI(go);
			BuildCameraFocusUI(go);
			StandIn.Set(ui, "m_PauseUI", BuildPauseUI(go));
			// The desktop screen's platform switch is given VR as its mode.
			BuildPlatformSwitch(go, PlatformMode.VR);
			return ui;
		}

		/// <summary>
		/// A player's bar of build tools (the desktop screen's, the tablet's): the platform's tool bar, play, undo and redo while
		/// building; stop, the scripts' cancel and pause while live. Its play and stop buttons switch live mode, as the editor wires them.
		/// </summary>
		static private BottomBarUI BuildBottomBar(GameObject parent, PlatformMode inPlatform)
		{
			BottomBarUI bar = UI<BottomBarUI>(parent.transform, "BottomBar");
			GameObject go = bar.gameObject;
			StandIn.Set(bar, "m_Platform", inPlatform);
			GameObject edit = UI<RectTransform>(go.transform, "Edit").gameObject;
			GameObject live = UI<RectTransform>(go.transform, "Live").gameObject;
			StandIn.Set(bar, "m_EditHolder", edit);
			StandIn.Set(bar, "m_LiveHolder", live);
			StandIn.Set(bar, "m_RaycastBlocker", UI<Image>(go.transform, "RaycastBlocker").gameObject);
			BadgedButtonItem play = ButtonItem(edit, "Play");
			StandIn.Set(bar, "m_PlayButton", play);
			StandIn.Set(bar, "m_StopButton", ButtonItem(live, "Stop"));
			// The cast gives both branches of ?: the same type. The VR bar gets the tablet's mode
			// toggles, and the desktop bar gets the ToolType items.
			StandIn.Set(bar, "m_Toolbar", inPlatform == PlatformMode.VR ? (AbstractToolBarUI) BuildVRToolbar(edit) : BuildToolbar(edit));
			StandIn.Set(bar, "m_ScriptCancelationButton", UI<ScriptCancelationButton>(live.transform, "CancelScripts"));

			// the play button warns when the robot is out of the build zone's bounds
			LiveModeButtonControl liveControl = play.gameObject.AddComponent<LiveModeButtonControl>();
			StandIn.Set(liveControl, "m_BoundsWarning", UI<Image>(play.transform, "BoundsWarning").gameObject);
			StandIn.Set(liveControl, "m_Tooltip", play.gameObject.AddComponent<Tooltip>());
			StandIn.Set(liveControl, "m_LiveModeString", new I2.Loc.LocalizedString("ui_build/live_mode"));
			StandIn.Set(liveControl, "m_OutOfBoundsString", new I2.Loc.LocalizedString("ui_build/out_of_bounds"));

			Toggle pause = UI<Toggle>(live.transform, "Pause");
			SetPaused setPaused = pause.gameObject.AddComponent<SetPaused>();
			// Toggling Pause calls SetMode with the toggle's new value, passed as a dynamic bool.
			StandIn.AddPersistentListener<bool>(pause.onValueChanged, setPaused.SetMode);
			// the toggle follows the game's pause, however it was paused or let go on
			PausedChanged pausedRelay = pause.gameObject.AddComponent<PausedChanged>();
			// SetIsOnWithoutNotify changes the toggle without raising onValueChanged, so following
			// the game's pause doesn't call SetPaused.SetMode again and start a loop.
			StandIn.AddPersistentListener(pausedRelay.onPaused, pause.SetIsOnWithoutNotify, true);
			StandIn.AddPersistentListener(pausedRelay.onUnpaused, pause.SetIsOnWithoutNotify, false);
			// back in edit mode, where the toggle hides with the live row, its pause is let go
			StandIn.AddPersistentListener(go.AddComponent<LiveModeChanged>().onEditMode, setPaused.SetMode, false);

			UndoButtonControl undo = UI<UndoButtonControl>(edit.transform, "UndoRedo");
			StandIn.Set(undo, "m_UndoButton", TooltipButtonItem(undo.gameObject, "Undo"));
			StandIn.Set(undo, "m_RedoButton", TooltipButtonItem(undo.gameObject, "Redo"));
			StandIn.Set(undo, "m_UndoString", new I2.Loc.LocalizedString("ui_build/undo"));
			StandIn.Set(undo, "m_RedoString", new I2.Loc.LocalizedString("ui_build/redo"));
			StandIn.Set(bar, "m_UndoButtons", undo);

			SetLiveMode setLive = go.AddComponent<SetLiveMode>();
			// The casts hold because ButtonItem always puts a Button in an item's m_Selectable.
			// bar.stopButton reads back the Stop item set above.
			StandIn.AddPersistentListener(((Button) play.selectable).onClick, setLive.SetMode, true);
			StandIn.AddPersistentListener(((Button) bar.stopButton.selectable).onClick, setLive.SetMode, false);
			return bar;
		}

		static private BadgedButtonItem TooltipButtonItem(GameObject parent, string name)
		{
			BadgedButtonItem item = ButtonItem(parent, name);
			StandIn.Set(item, "m_Tooltip", item.gameObject.AddComponent<Tooltip>());
			return item;
		}

		static private ToolBarUI BuildToolbar(GameObject parent)
		{
			ToolBarUI toolbar = UI<ToolBarUI>(parent.transform, "Toolbar");
			// One item per DesktopToolbarTools entry, in that order, each named by the entry's
			// ToString.
			DesktopToolItem[] items = new DesktopToolItem[DesktopToolbarTools.Length];
			for (int i = 0; i < items.Length; i++)
			{
				items[i] = UI<DesktopToolItem>(toolbar.gameObject.transform, DesktopToolbarTools[i].ToString());
				StandIn.Set(items[i], "m_ToolType", DesktopToolbarTools[i]);
			}
			StandIn.Set(toolbar, "m_Items", items);
			// The desktop tool bar's space picker gets PlatformMode.DesktopXR as its mode.
			FillToolbar(toolbar, items, PlatformMode.DesktopXR);
			return toolbar;
		}

		static public readonly VRToolMode[] VRToolbarModes = {
			VRToolMode.Select, VRToolMode.Translate, VRToolMode.Rotate, VRToolMode.Resize, VRToolMode.Joints, VRToolMode.Paint, VRToolMode.Erase
		};

		/// <summary>The tablet's tool bar: a toggle per VR tool mode.</summary>
		static private VRToolBarUI BuildVRToolbar(GameObject parent)
		{
			VRToolBarUI toolbar = UI<VRToolBarUI>(parent.transform, "Toolbar");
			VRToolItem[] items = new VRToolItem[VRToolbarModes.Length];
			for (int i = 0; i < items.Length; i++)
			{
				// One item per VRToolbarModes entry, named by the mode's ToString and given that
				// mode as m_ToolMode.
				items[i] = UI<VRToolItem>(toolbar.gameObject.transform, VRToolbarModes[i].ToString());
				StandIn.Set(items[i], "m_ToolMode", VRToolbarModes[i]);
			}
			StandIn.Set(toolbar, "m_Items", items);
			FillToolbar(toolbar, items, PlatformMode.VR);
			return toolbar;
		}

		/// <summary>What every tool bar holds: its items' toggles in one group, the gizmo space picker, the joint mask, the floor and trash buttons.</summary>
		static private void FillToolbar(AbstractToolBarUI inToolbar, BadgedToggleItem[] inItems, PlatformMode inPlatform)
		{
			GameObject go = inToolbar.gameObject;
			// One EventToggleGroup holds every item's Toggle. Each Toggle is added here on its
			// item's object and also set as that item's m_Selectable, and the group lists them in
			// the items' order.
			EventToggleGroup group = go.AddComponent<EventToggleGroup>();
			Toggle[] toggles = new Toggle[inItems.Length];
			for (int i = 0; i < inItems.Length; i++)
			{
				toggles[i] = inItems[i].gameObject.AddComponent<Toggle>();
				StandIn.Set(inItems[i], "m_Selectable", toggles[i]);
			}
			StandIn.Set(group, "m_Toggles", toggles);
			StandIn.Set(inToolbar, "m_ToggleGroup", group);

			SpaceUI space = UI<SpaceUI>(go.transform, "Space");
			EventToggleGroup spaceGroup = space.gameObject.AddComponent<EventToggleGroup>();
			// World and Self are the space picker's two toggles, in a group of their own.
			StandIn.Set(spaceGroup, "m_Toggles", new Toggle[] { UI<Toggle>(space.gameObject.transform, "World"), UI<Toggle>(space.gameObject.transform, "Self") });
			StandIn.Set(space, "m_ToggleGroup", spaceGroup);
			StandIn.Set(space, "m_CanvasGroup", space.gameObject.AddComponent<CanvasGroup>());
			StandIn.Set(space, "m_PlatformMode", inPlatform);
			StandIn.Set(inToolbar, "m_SpaceUI", space);

			JointMaskUI joints = UI<JointMaskUI>(go.transform, "JointMask");
			StandIn.Set(joints, "m_CanvasGroup", joints.gameObject.AddComponent<CanvasGroup>());
			StandIn.Set(joints, "m_GuideToggle", UI<Toggle>(joints.gameObject.transform, "Guide"));
			// The mask items are named by their JointMask flag's ToString, and each gets its own
			// Toggle and its flag.
			JointMask[] masks = { JointMask.Static, JointMask.Actuator, JointMask.Autoconfigured, JointMask.Arm };
			JointMaskItem[] maskItems = new JointMaskItem[masks.Length];
			for (int i = 0; i < masks.Length; i++)
			{
				maskItems[i] = UI<JointMaskItem>(joints.gameObject.transform, masks[i].ToString());
				StandIn.Set(maskItems[i], "m_Toggle", maskItems[i].gameObject.AddComponent<Toggle>());
				StandIn.Set(maskItems[i], "m_Flag", masks[i]);
			}
			StandIn.Set(joints, "m_Items", maskItems);
			StandIn.Set(inToolbar, "m_JointMaskUI", joints);

			StandIn.Set(inToolbar, "m_FloorButton", ButtonItem(go, "Floor"));
			StandIn.Set(inToolbar, "m_TrashButton", ButtonItem(go, "Trash"));

			// the floor button puts the selection down on the build zone's floor; the trash button deletes it
			BadgedButtonItem floor = go.transform.Find("Floor").GetComponent<BadgedButtonItem>();
			MoveToGround ground = floor.gameObject.AddComponent<MoveToGround>();
			StandIn.Set(ground, "m_Button", floor);
			// A click on Floor calls MoveToGround.Invoke, and MoveToGround gets the button through
			// its m_Button field.
			StandIn.AddPersistentListener(floor.selectable.onClick, ground.Invoke);
			// Trash gets a listener added at runtime rather than a persistent one. On each click
			// it looks up the Clear menu action, with a null argument, and calls it at once.
			go.transform.Find("Trash").GetComponent<Button>().onClick.AddListener(() => ContextHotKeyHelper.GetActionForMenuAction(ContextHotKeyMenuData.HotKeyMenuAction.Clear, null)());
		}

		/// <summary>The camera mode picker: one toggle per DesktopCameraMode from Standard on.</summary>
		static private DesktopCameraModeUI BuildCameraModeUI(GameObject parent)
		{
			DesktopCameraModeUI modeUI = UI<DesktopCameraModeUI>(parent.transform, "CameraMode");
			GameObject go = modeUI.gameObject;
			EventToggleGroup group = go.AddComponent<EventToggleGroup>();
			// Only Standard and Builder get toggles, and m_ModeIcons lists their Images in the
			// same order.
			Toggle[] toggles = { UI<Toggle>(go.transform, "Standard"), UI<Toggle>(go.transform, "Builder") };
			StandIn.Set(group, "m_Toggles", toggles);
			StandIn.Set(modeUI, "m_ToggleGroup", group);
			StandIn.Set(modeUI, "m_Icon", UI<Image>(go.transform, "Icon"));
			StandIn.Set(modeUI, "m_ModeIcons", new Image[] { toggles[0].gameObject.AddComponent<Image>(), toggles[1].gameObject.AddComponent<Image>() });
			return modeUI;
		}

		/// <summary>The picker of the RoBit the camera follows in live mode: a toggle template that it clones per RoBit.</summary>
		static private DesktopCameraFocusUI BuildCameraFocusUI(GameObject parent)
		{
			DesktopCameraFocusUI focus = UI<DesktopCameraFocusUI>(parent.transform, "CameraFocus");
			GameObject go = focus.gameObject;
			StandIn.Set(focus, "m_dropdown", UI<RectTransform>(go.transform, "Dropdown").gameObject);
			StandIn.Set(focus, "m_previewCamNumber", UI<TextMeshProUGUI>(go.transform, "CamNumber"));
			GameObject buttons = UI<RectTransform>(go.transform, "Buttons").gameObject;
			DesktopCameraFocusButton button = UI<DesktopCameraFocusButton>(buttons.transform, "Button");
			// The Toggle is added here. The button's public fields are set directly, and only its
			// label goes through StandIn.Set.
			button.toggle = button.gameObject.AddComponent<Toggle>();
			// one RoBit followed at a time: the buttons (and their clones) are a toggle group
			button.toggle.group = buttons.AddComponent<ToggleGroup>();
			button.text = UI<TextMeshProUGUI>(button.gameObject.transform, "Text");
			button.camNum = UI<TextMeshProUGUI>(button.gameObject.transform, "CamNum");
			button.isOnObject = UI<RectTransform>(button.gameObject.transform, "IsOn").gameObject;
			button.isOnRadio = UI<RectTransform>(button.gameObject.transform, "IsOnRadio").gameObject;
			StandIn.Set(button, "m_Label", new I2.Loc.LocalizedString("camera/focus_robit"));
			// The configured button is handed over as the template the focus picker clones.
			focus.ButtonToClone = button;
			return focus;
		}

		static private PauseMenuUI BuildPauseUI(GameObject parent)
		{
			PauseMenuUI pause = UI<PauseMenuUI>(parent.transform, "Pause");
			// The return button and its text live under Holder, which the pause menu keeps as
			// m_Holder.
			RectTransform holder = UI<RectTransform>(pause.gameObject.transform, "Holder");
			StandIn.Set(pause, "m_Holder", holder.gameObject);
			StandIn.Set(pause, "m_CanvasGroup", pause.gameObject.AddComponent<CanvasGroup>());
			StandIn.Set(pause, "m_ReturnToButton", UI<Button>(holder, "ReturnToButton"));
			StandIn.Set(pause, "m_ReturnToText", UI<TextMeshProUGUI>(holder, "ReturnTo"));
			return pause;
		}

		static private BadgedButtonItem ButtonItem(GameObject parent, string name)
		{
			BadgedButtonItem item = UI<BadgedButtonItem>(parent.transform, name);
			// Every ButtonItem carries a Button as its m_Selectable. The casts in BuildBottomBar
			// and the Find in FillToolbar rely on this.
			StandIn.Set(item, "m_Selectable", item.gameObject.AddComponent<Button>());
			return item;
		}


		#endregion // Desktop

		#region VR

		/// <summary>
		/// The VR player: its tracking space (the transform controller, at its base scale) holds the VR rig and the
		/// mouse-emulated fallback rig; the hands are made from VRPlayerResources when the player is activated.
		/// </summary>
		static public VRPlayer BuildVRPlayer(GameObject parent)
		{
			GameObject go = Child(parent, "VRPlayer");
			VRPlayer player = go.AddComponent<VRPlayer>();

			VRPlayerTransform space = Child<VRPlayerTransform>(go, "TrackingSpace");
			// The tracking space is scaled tenfold, so both rigs and the tablet under it are ten
			// times their local size.
			space.transform.localScale = Vector3.one * 10;

			// Each Rig keeps a root and a head transform: the VR rig's Head camera, or the
			// fallback rig's camera.
			VRPlayer.Rig vrRig = new VRPlayer.Rig() { root = Child(space.gameObject, "VRRig") };
			vrRig.hmdTransform = Child<Camera>(vrRig.root, "Head").transform;
			VRPlayer.Rig fallbackRig = new VRPlayer.Rig() { root = Child(space.gameObject, "FallbackRig") };
			Camera fallbackCam = Child<Camera>(fallbackRig.root, "Camera");
			// Only the fallback camera gets a PhysicsRaycaster, for pointer events on colliders.
			// It is also the tracking space's m_PlayerCamera and the tablet's event camera.
			fallbackCam.gameObject.AddComponent<PhysicsRaycaster>();
			fallbackRig.hmdTransform = fallbackCam.transform;

			StandIn.Set(space, "m_Player", player);
			StandIn.Set(space, "m_PlayerCamera", fallbackCam);

			VRToolResources tools = Resources.Load<VRToolResources>("VR/Tools/VRToolResources");
			VRPlayerResources resources = StandIn.CreateAsset<VRPlayerResources>((r) => {
				// The hands list puts the two fallback hands first (left as anchor, then right),
				// then the two VR hands. A missing hand defaults to the fallback controller.
				StandIn.Set(r, "m_Hands", new VRHandBase[] { FallbackHandPrefab(Handedness.Left, true, tools), FallbackHandPrefab(Handedness.Right, false, tools), VRHandPrefab(Handedness.Left, tools), VRHandPrefab(Handedness.Right, tools) });
				StandIn.Set(r, "m_InputDevices", VRInputDevicePrefabs());
				StandIn.Set(r, "m_MissingHandDefault", VRController.Fallback);
			});

			StandIn.Set(player, "m_Resources", resources);
			StandIn.Set(player, "m_VRRig", vrRig);
			StandIn.Set(player, "m_FallbackRig", fallbackRig);
			StandIn.Set(player, "m_TransformController", space);
			StandIn.Set(player, "m_FollowUI", Child(go, "FollowUI"));
			StandIn.Set(player, "m_TheatreScreen", Child(go, "TheatreScreen"));
			StandIn.Set(player, "m_AudioListener", Child(go, "AudioListener").transform);

			// The select box resizes its mesh through MeshSizeOffset and keeps the MeshFilter of
			// its Inside child.
			VRSelectBox selectBox = Child<VRSelectBox>(go, "SelectBox");
			StandIn.Set(selectBox, "m_MeshResizer", selectBox.gameObject.AddComponent<MeshSizeOffset>());
			StandIn.Set(selectBox, "m_InsideMeshFilter", Child<MeshFilter>(selectBox.gameObject, "Inside"));
			StandIn.Set(player, "m_SelectBox", selectBox);
			BuildVRPlayerPieces(player, space);

			// the tablet's canvas: a hand's width wide, held to the left of the player
			GameObject tabletGO = Child(space.gameObject, "Tablet");
			tabletGO.transform.localPosition = new Vector3(-0.3f, 0, 0.5f);
			// At 0.001 scale, 1000 canvas units make one unit of the tracking space.
			tabletGO.transform.localScale = Vector3.one * 0.001f;
			tabletGO.AddComponent<Interactable>();
			Grabbable tabletGrab = tabletGO.AddComponent<Grabbable>();
			Tablet tablet = tabletGO.AddComponent<Tablet>();
			tabletGO.AddComponent<Canvas>();
			// The tablet's raycaster uses the fallback camera as its event camera.
			StandIn.Set(tabletGO.AddComponent<VRGraphicRaycaster>(), "m_EventCamera", fallbackCam);
			StandIn.Set(tablet, "m_Grabbable", tabletGrab);
			StandIn.Set(tablet, "m_ViewRect", UI<RectTransform>(tabletGO.transform, "View"));
			// The tablet builds a whole bottom bar with the VR tool bar but keeps only its
			// toolbar; the bar itself stays under the tablet.
			StandIn.Set(tablet, "m_ToolBar", BuildBottomBar(tabletGO, PlatformMode.VR).toolbar);
			StandIn.Set(tablet, "m_PauseUI", BuildPauseUI(tabletGO));
			StandIn.Set(tablet, "m_BadgeManager", BuildBadgeNodeManager(tabletGO.transform));
			StandIn.Set(tablet, "m_PartsUI", BuildPartsUI(tabletGO.transform, PlatformMode.VR));
			StandIn.Set(player, "m_Tablet", tablet);
			BuildVRTabletPieces(player);
			return player;
		}

		/// <summary>
		/// A fallback hand as its prefab holds it: the mouse-and-keys input device, the hover sphere, the hand's
		/// button UI (a button per input, the laser pointer) and the transmitter model it shows when it holds one.
		/// The left hand is the anchor (its trigger is the space bar, its pad the arrow keys, its grip F); the right one
		/// follows the mouse (its trigger the left button, its pad I/J/K/L, its grip G).
		/// </summary>
		static private FallbackHand FallbackHandPrefab(Handedness inHandedness, bool inAnchor, VRToolResources inTools)
		{
			FallbackHand hand = null;
			StandIn.CreatePrefab("FallbackHand" + inHandedness, (go) => {
				hand = go.AddComponent<FallbackHand>();
				StandIn.Set(hand, "m_Handedness", inHandedness);
				StandIn.Set(hand, "m_Controller", VRController.Fallback);
				StandIn.Set(hand, "m_HasJoystick", false);
				// m_IsAnchor is a public field, set directly rather than through StandIn.Set.
				hand.m_IsAnchor = inAnchor;
				// the snap volumes are for snapping, not for hovering
				hand.hoverLayerMask = ~(1 << Layers.faceSnap | 1 << Layers.rodSnap);

				FallbackInputDevice input = Child<FallbackInputDevice>(go, "Input");
				// Only the anchor hand's keys are set here; the other hand keeps
				// FallbackInputDevice's own key defaults.
				if (inAnchor)
				{
					// the anchor hand's pad, grip and buttons are keys of their own
					input.leftKey = KeyCode.LeftArrow;
					input.rightKey = KeyCode.RightArrow;
					input.upKey = KeyCode.UpArrow;
					input.downKey = KeyCode.DownArrow;
					input.gripKey = KeyCode.F;
					input.button1Key = KeyCode.B;
					input.button2Key = KeyCode.V;
				}
				StandIn.Set(hand, "m_ControllerInput", input);

				BuildHandPieces(hand, inHandedness, inTools);
			});
			return hand;
		}

		static private VRToolButton ToolButton(GameObject parent, string name)
		{
			VRToolButton button = Child<VRToolButton>(parent, name);
			// A tool button's label and icon are its Label and Icon children, and its background
			// is a SpriteRenderer on its own object.
			StandIn.Set(button, "m_ButtonText", Child<TextMeshPro>(button.gameObject, "Label"));
			StandIn.Set(button, "m_ButtonIcon", Child<SpriteRenderer>(button.gameObject, "Icon"));
			StandIn.Set(button, "m_BgRenderer", button.gameObject.AddComponent<SpriteRenderer>());
			return button;
		}

		#endregion // VR

		#region Fields

		/// <summary>
		/// A text field as the game's panels hold it: the input field with its text over it, and the KeyboardField that opens the
		/// VR keyboard for it.
		/// </summary>
		static public KeyboardField BuildKeyboardField(GameObject parent, string name, Keyboard.Mode inMode, string inText)
		{
			GameObject go = new GameObject(name);
			go.AddComponent<RectTransform>();
			// The field is made inactive before its components go on, so they wake only at the
			// final SetActive(true), with their fields set. SetParent with false keeps the local
			// values instead of the world position.
			go.SetActive(false);
			go.transform.SetParent(parent.transform, false);
			((RectTransform) go.transform).sizeDelta = new Vector2(160, 30);

			KeyboardInputField input = go.AddComponent<KeyboardInputField>();
			Text text = UI<Text>(go.transform, "Text");
			Fill(text.transform);
			StandIn.Set(input, "m_TextComponent", text);
			// The input field's value and its Text are both set to inText, so the field shows its
			// starting text from the start.
			StandIn.Set(input, "m_Text", inText);
			text.text = inText;

			KeyboardField field = go.AddComponent<KeyboardField>();
			StandIn.Set(field, "m_Mode", inMode);
			StandIn.Set(field, "m_InputField", input);
			go.SetActive(true);
			return field;
		}

		/// <summary>What lets a VR hand hover and submit a field or a toggle: a collider over its rectangle, an Interactable and a UIElement.</summary>
		static public void TargetableField(Component inField)
		{
			GameObject go = inField.gameObject;
			// sizeDelta equals the rect's size only when its anchors meet at a point, as with
			// BuildKeyboardField's default centered anchors. The box is one unit deep.
			Vector2 size = ((RectTransform) go.transform).sizeDelta;
			go.AddComponent<BoxCollider>().size = new Vector3(size.x, size.y, 1);
			Interactable interactable = go.AddComponent<Interactable>();
			UIElement element = go.AddComponent<UIElement>();
			StandIn.Set(element, "m_Interactable", interactable);
		}

		#endregion // Fields

		#region Keyboards

		private const string KeyboardManagerPath = "Singletons/KeyboardManager";
		/// <summary>
		/// Each key is a 40-unit square in the pad's canvas units, and the pad's size and every
		/// key's position are counted in this unit.
		/// </summary>
		private const float KeySize = 40;

		/// <summary>
		/// The Resources prefab of the KeyboardManager singleton, with the VR keyboards it makes: a standard one and a numpad.
		/// </summary>
		static public void RegisterPlayerResources()
		{
			// If the path already loads, nothing is built again.
			if (Resources.Load(KeyboardManagerPath) != null)
				return;

			// The shifted string is read one character per key in row order, so its length must
			// equal the number of keys: 10 + 10 + 9 + 10 = 39 on both sides. For example, 'q', the
			// 11th key, pairs with the string's 11th character, 'Q'.
			KeyboardManager.KeyboardPrefabsMap standard = new KeyboardManager.KeyboardPrefabsMap() {
				mode = Keyboard.Mode.Standard,
				keyboards = new Keyboard[] { KeyboardPrefab(Keyboard.Mode.Standard, new string[] { "1234567890", "qwertyuiop", "asdfghjkl", "zxcvbnm,.-" }, "!@#$%^&*()QWERTYUIOPASDFGHJKLZXCVBNM<>_") }
			};
			KeyboardManager.KeyboardPrefabsMap numpad = new KeyboardManager.KeyboardPrefabsMap() {
				mode = Keyboard.Mode.Numpad,
				keyboards = new Keyboard[] { KeyboardPrefab(Keyboard.Mode.Numpad, new string[] { "789", "456", "123", "0.-" }, null) }
			};
			GameObject manager = StandIn.CreatePrefab("KeyboardManager", (go) => {
				StandIn.Set(go.AddComponent<KeyboardManager>(), "m_KeyboardPrefabs", new KeyboardManager.KeyboardPrefabsMap[] { standard, numpad });
			});
			StandIn.RegisterResource(KeyboardManagerPath, manager);
		}

		/// <summary>
		/// A VR keyboard: a pad of keys (one row per string, then the row of action keys) that the hands type on,
		/// in a holder that opens by the field being edited.
		/// </summary>
		static private Keyboard KeyboardPrefab(Keyboard.Mode inMode, string[] inRows, string inShifted)
		{
			Keyboard keyboard = null;
			StandIn.CreatePrefab("Keyboard" + inMode, (go) => {
				go.AddComponent<Interactable>();
				keyboard = go.AddComponent<Keyboard>();
				// An AttachGrabbable already on the object is used as it is; otherwise one is
				// added.
				AttachGrabbable attach = go.GetComponent<AttachGrabbable>() ?? go.AddComponent<AttachGrabbable>();
				StandIn.Set(keyboard, "m_Mode", inMode);
				StandIn.Set(keyboard, "m_Attach", attach);
				StandIn.Set(keyboard, "m_Transform", go.transform);

				// the keys open below the field they type into, a little toward the player
				GameObject holder = Child(go, "Holder");
				holder.transform.localPosition = new Vector3(0, -0.25f, -0.05f);
				StandIn.Set(keyboard, "m_Holder", holder.transform);

				GameObject padGO = Child(holder, "Pad");
				padGO.transform.localScale = Vector3.one * 0.001f;
				padGO.AddComponent<Interactable>();
				KeyboardPad pad = padGO.AddComponent<KeyboardPad>();

				// Ten columns hold the longest row (10 keys) and the action row (9 keys), and the
				// +1 in the height is the action row. The standard pad is 10 × 40 by (4 + 1) × 40
				// = 400 by 200.
				int columns = 10;
				RectTransform keys = UI<RectTransform>(padGO.transform, "Keys");
				keys.sizeDelta = new Vector2(columns * KeySize, (inRows.Length + 1) * KeySize);
				// a flat panel on the keys' face: a ray that hits it lands on the key drawn there, from any side
				padGO.AddComponent<BoxCollider>().size = new Vector3(keys.sizeDelta.x, keys.sizeDelta.y, 1);
				StandIn.Set(pad, "m_KeysTransform", keys);
				StandIn.Set(pad, "m_TrackpadCursor", Child(padGO, "TrackpadCursor").transform);

				// shiftIndex runs on across all rows; it is not reset for each row.
				int shiftIndex = 0;
				for (int row = 0; row < inRows.Length; row++)
				{
					for (int col = 0; col < inRows[row].Length; col++)
					{
						string c = inRows[row][col].ToString();
						string shifted = inShifted != null ? inShifted[shiftIndex++].ToString() : c;
						Key(keys, c, KeyboardKey.Behavior.Character, c, shifted, col, row, inRows.Length + 1);
					}
				}
				KeyboardKey.Behavior[] actions = { KeyboardKey.Behavior.Shift, KeyboardKey.Behavior.Character, KeyboardKey.Behavior.Backspace, KeyboardKey.Behavior.Enter,
					KeyboardKey.Behavior.Clear, KeyboardKey.Behavior.Copy, KeyboardKey.Behavior.Paste, KeyboardKey.Behavior.Cancel, KeyboardKey.Behavior.Done };
				for (int i = 0; i < actions.Length; i++)
				{
					// The space bar is the one Character among the actions: it types " " whether
					// or not shift is on. The other action keys get an empty character and take
					// their name from their Behavior.
					bool space = actions[i] == KeyboardKey.Behavior.Character;
					// Action keys fill columns 0 to 8 of the last row, whose index is
					// inRows.Length.
					Key(keys, space ? "Space" : actions[i].ToString(), actions[i], space ? " " : string.Empty, space ? " " : string.Empty, i, inRows.Length, inRows.Length + 1);
				}
				StandIn.Set(keyboard, "m_Pads", new KeyboardPad[] { pad });
			});
			return keyboard;
		}

		/// <summary>A key at the given cell of the pad's grid (row 0 at the top).</summary>
		static private KeyboardKey Key(RectTransform inKeys, string inName, KeyboardKey.Behavior inBehavior, string inChar, string inShifted, int inColumn, int inRow, int inRowCount)
		{
			KeyboardKey key = UI<KeyboardKey>(inKeys.gameObject.transform, "Key " + inName);
			RectTransform rect = (RectTransform) key.transform;
			rect.sizeDelta = new Vector2(KeySize, KeySize);
			// Positions are key centers measured from the pad's middle: x = (col + 0.5) × 40 −
			// width/2, y = height/2 − (row + 0.5) × 40. On the 400-by-200 standard pad, col 0 row
			// 0 lands at (−180, 80), and the action row (row 4) at y = −80.
			rect.localPosition = new Vector3((inColumn + 0.5f) * KeySize - inKeys.sizeDelta.x * 0.5f, inKeys.sizeDelta.y * 0.5f - (inRow + 0.5f) * KeySize, 0);
			StandIn.Set(key, "m_RectTransform", rect);
			StandIn.Set(key, "m_Behavior", inBehavior);
			StandIn.Set(key, "m_Character", inChar);
			StandIn.Set(key, "m_ShiftCharacter", inShifted);
			// Only Backspace gets m_Repeats set true.
			StandIn.Set(key, "m_Repeats", inBehavior == KeyboardKey.Behavior.Backspace);
			Text label = UI<Text>(key.gameObject.transform, "Label");
			// The label takes the key's character, so the Space key's label is a blank and the
			// other action keys' labels are empty.
			label.text = inChar;
			StandIn.Set(key, "m_Text", label);
			StandIn.Set(key, "m_Background", key.gameObject.AddComponent<Image>());
			return key;
		}

		#endregion // Keyboards
	}
}
