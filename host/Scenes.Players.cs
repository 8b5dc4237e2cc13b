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
		static public readonly DesktopTool.ToolType[] DesktopToolbarTools = {
			DesktopTool.ToolType.Grab, DesktopTool.ToolType.Translate, DesktopTool.ToolType.Rotate, DesktopTool.ToolType.Resize,
			DesktopTool.ToolType.Joint, DesktopTool.ToolType.Erase, DesktopTool.ToolType.Paint, DesktopTool.ToolType.Nil, DesktopTool.ToolType.Camera
		};

		/// <summary>The scene's EventSystem, made once.</summary>
		static public EventSystem BuildEventSystem()
		{
			if (EventSystem.current != null)
				return EventSystem.current;
			GameObject go = new GameObject("EventSystem");
			return go.AddComponent<VREventSystem>();
		}

		/// <summary>The PlayerManager and both players under it; the players start inactive until the manager activates one.</summary>
		static public PlayerManager BuildPlayers()
		{
			BuildEventSystem();
			GameObject root = new GameObject("Players");
			root.SetActive(false);
			PlayerManager manager = root.AddComponent<PlayerManager>();
			StandIn.Set(manager, "m_DesktopPlayer", BuildDesktopPlayer(root));
			StandIn.Set(manager, "m_VRPlayer", BuildVRPlayer(root));
			root.SetActive(true);
			return manager;
		}

		#region Desktop

		static public DesktopPlayer BuildDesktopPlayer(GameObject parent)
		{
			GameObject go = Child(parent, "DesktopPlayer");
			DesktopPlayer player = go.AddComponent<DesktopPlayer>();

			DesktopUI ui = BuildDesktopUI(go);

			Camera cam = Child<Camera>(go, "Camera");
			DesktopCamera desktopCam = cam.gameObject.AddComponent<DesktopCamera>();
			StandIn.Set(desktopCam, "m_Camera", cam);
			StandIn.Set(desktopCam, "m_Viewport", ui.viewport);

			DesktopHand hand = Child<DesktopHand>(go, "Hand");
			StandIn.Set(hand, "m_Player", player);
			StandIn.Set(hand, "m_KeyboardInput", Child<KeyboardDevice>(hand.gameObject, "Keyboard"));
			StandIn.Set(hand, "m_MouseInput", Child<MouseDevice>(hand.gameObject, "Mouse"));

			StandIn.Set(player, "m_Hand", hand);
			StandIn.Set(player, "m_Camera", desktopCam);
			StandIn.Set(player, "m_DesktopUI", ui);
			return player;
		}

		static private DesktopUI BuildDesktopUI(GameObject parent)
		{
			GameObject go = Child(parent, "DesktopUI");
			go.AddComponent<RectTransform>();
			go.AddComponent<Canvas>();
			DesktopUI ui = go.AddComponent<DesktopUI>();
			StandIn.Set(ui, "m_CanvasGroup", go.AddComponent<CanvasGroup>());

			DesktopViewport viewport = UIChild<DesktopViewport>(go, "Viewport");
			StandIn.Set(viewport, "m_RectTransform", viewport.GetComponent<RectTransform>());
			StandIn.Set(ui, "m_Viewport", viewport);
			StandIn.Set(ui, "m_SelectBox", UIChild<RectTransform>(go, "SelectBox"));

			StandIn.Set(ui, "m_BottomBar", BuildBottomBar(go));
			BuildCameraModeUI(go);
			StandIn.Set(ui, "m_PauseUI", BuildPauseUI(go));
			return ui;
		}

		static private BottomBarUI BuildBottomBar(GameObject parent)
		{
			BottomBarUI bar = UIChild<BottomBarUI>(parent, "BottomBar");
			GameObject go = bar.gameObject;
			StandIn.Set(bar, "m_Platform", PlatformMode.Desktop);
			GameObject edit = UIChild<RectTransform>(go, "Edit").gameObject;
			GameObject live = UIChild<RectTransform>(go, "Live").gameObject;
			StandIn.Set(bar, "m_EditHolder", edit);
			StandIn.Set(bar, "m_LiveHolder", live);
			StandIn.Set(bar, "m_RaycastBlocker", UIChild<Image>(go, "RaycastBlocker").gameObject);
			StandIn.Set(bar, "m_PlayButton", ButtonItem(edit, "Play"));
			StandIn.Set(bar, "m_StopButton", ButtonItem(live, "Stop"));
			StandIn.Set(bar, "m_Toolbar", BuildToolbar(edit));
			StandIn.Set(bar, "m_ScriptCancelationButton", UIChild<ScriptCancelationButton>(live, "CancelScripts"));
			return bar;
		}

		static private ToolBarUI BuildToolbar(GameObject parent)
		{
			ToolBarUI toolbar = UIChild<ToolBarUI>(parent, "Toolbar");
			GameObject go = toolbar.gameObject;

			EventToggleGroup group = go.AddComponent<EventToggleGroup>();
			DesktopToolItem[] items = new DesktopToolItem[DesktopToolbarTools.Length];
			Toggle[] toggles = new Toggle[items.Length];
			for (int i = 0; i < items.Length; i++)
			{
				DesktopToolItem item = UIChild<DesktopToolItem>(go, DesktopToolbarTools[i].ToString());
				Toggle toggle = item.gameObject.AddComponent<Toggle>();
				StandIn.Set(item, "m_Selectable", toggle);
				StandIn.Set(item, "m_ToolType", DesktopToolbarTools[i]);
				items[i] = item;
				toggles[i] = toggle;
			}
			StandIn.Set(group, "m_Toggles", toggles);
			StandIn.Set(toolbar, "m_Items", items);
			StandIn.Set(toolbar, "m_ToggleGroup", group);

			SpaceUI space = UIChild<SpaceUI>(go, "Space");
			EventToggleGroup spaceGroup = space.gameObject.AddComponent<EventToggleGroup>();
			StandIn.Set(spaceGroup, "m_Toggles", new Toggle[] { UIChild<Toggle>(space.gameObject, "World"), UIChild<Toggle>(space.gameObject, "Self") });
			StandIn.Set(space, "m_ToggleGroup", spaceGroup);
			StandIn.Set(space, "m_CanvasGroup", space.gameObject.AddComponent<CanvasGroup>());
			StandIn.Set(toolbar, "m_SpaceUI", space);

			JointMaskUI joints = UIChild<JointMaskUI>(go, "JointMask");
			StandIn.Set(joints, "m_CanvasGroup", joints.gameObject.AddComponent<CanvasGroup>());
			StandIn.Set(joints, "m_GuideToggle", UIChild<Toggle>(joints.gameObject, "Guide"));
			StandIn.Set(toolbar, "m_JointMaskUI", joints);

			StandIn.Set(toolbar, "m_FloorButton", ButtonItem(go, "Floor"));
			StandIn.Set(toolbar, "m_TrashButton", ButtonItem(go, "Trash"));
			return toolbar;
		}

		/// <summary>The camera mode picker: one toggle per DesktopCameraMode from Standard on.</summary>
		static private DesktopCameraModeUI BuildCameraModeUI(GameObject parent)
		{
			DesktopCameraModeUI modeUI = UIChild<DesktopCameraModeUI>(parent, "CameraMode");
			GameObject go = modeUI.gameObject;
			EventToggleGroup group = go.AddComponent<EventToggleGroup>();
			Toggle[] toggles = { UIChild<Toggle>(go, "Standard"), UIChild<Toggle>(go, "Builder") };
			StandIn.Set(group, "m_Toggles", toggles);
			StandIn.Set(modeUI, "m_ToggleGroup", group);
			StandIn.Set(modeUI, "m_Icon", UIChild<Image>(go, "Icon"));
			StandIn.Set(modeUI, "m_ModeIcons", new Image[] { toggles[0].gameObject.AddComponent<Image>(), toggles[1].gameObject.AddComponent<Image>() });
			return modeUI;
		}

		static private PauseMenuUI BuildPauseUI(GameObject parent)
		{
			PauseMenuUI pause = UIChild<PauseMenuUI>(parent, "Pause");
			StandIn.Set(pause, "m_Holder", UIChild<RectTransform>(pause.gameObject, "Holder").gameObject);
			StandIn.Set(pause, "m_CanvasGroup", pause.gameObject.AddComponent<CanvasGroup>());
			StandIn.Set(pause, "m_ReturnToText", UIChild<TextMeshProUGUI>(pause.gameObject, "ReturnTo"));
			StandIn.Set(pause, "m_ReturnToButton", UIChild<Button>(pause.gameObject, "ReturnToButton"));
			return pause;
		}

		static private BadgedButtonItem ButtonItem(GameObject parent, string name)
		{
			BadgedButtonItem item = UIChild<BadgedButtonItem>(parent, name);
			StandIn.Set(item, "m_Selectable", item.gameObject.AddComponent<Button>());
			return item;
		}

		static private T UIChild<T>(GameObject parent, string name) where T : Component
		{
			GameObject go = new GameObject(name);
			go.AddComponent<RectTransform>();
			go.transform.SetParent(parent.transform, false);
			return go.GetComponent<T>() ?? go.AddComponent<T>();
		}

		#endregion // Desktop

		#region VR

		static public VRPlayer BuildVRPlayer(GameObject parent)
		{
			GameObject go = Child(parent, "VRPlayer");
			VRPlayer player = go.AddComponent<VRPlayer>();
			return player;
		}

		#endregion // VR
	}
}
