/*
 * Wires the desktop player's screen in a fixed order: the inventory and part screens, then the
 * confirm panels, top bar, part tabs, context menu, camera gizmo, resize label, trash can,
 * feedback and layout. The order matters wherever a later step searches for what an earlier one
 * made. BuildTopBar reads the panels off DesktopUI and finds the robot browser toggle that
 * BuildRobotBrowser adds under the bar. BuildScreenFeedback looks for the top bar and the trash
 * slot. The context menu's entries each get a created data asset holding the action's localization
 * term and its hot key.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor.Host
{
	/// <summary>
	/// The desktop screen of every playable scene, wired as the editor would: the top bar with its tabs (inventory, paint,
	/// constructs, properties, controls), the robot browser and its opener, the clear-robot button, the confirm panels,
	/// the right-click menu, the camera gizmo, the resize readout; and the trash can beside the build zone.
	/// </summary>
	static public partial class Scenes
	{
		/// <summary>Builds the desktop player's screen, and the scene pieces it drives under the scene's root.</summary>
		static public void BuildDesktopScreen(GameObject inRoot, DesktopPlayer inPlayer)
		{
			DesktopUI ui = inPlayer.UI;
			GameObject go = ui.gameObject;
			BuildInventoryUI(inPlayer);
			// The robot manager is searched including inactive children and is passed on as found.
			RobotManager robots = inRoot.GetComponentInChildren<RobotManager>(true);
			BuildPartScreens(inPlayer, robots);
			ConfirmPanelGetter panels = BuildConfirmPanels(go);
			// The paint theme panel is set on the panels getter after BuildConfirmPanels returns
			// it.
			StandIn.Set(panels, "m_PaintThemePanel", PaintThemePanel(panels.transform));
			// BuildTopBar must run after the screens above exist, since it reads their panels off
			// DesktopUI; its returned bar is not needed here.
			BuildTopBar(ui);
			HangPartTabs(ui, robots);
			BuildContextMenu(go);
			BuildCameraGizmo(go, inPlayer.GetComponentInChildren<DesktopCamera>(true));
			ResizeUI resize = UI<ResizeUI>(go.transform, "ResizeLabel");
			RectTransform holder = UI<RectTransform>(resize.transform, "Holder");
			StandIn.Set(resize, "m_Holder", holder);
			StandIn.Set(resize, "m_Label", UI<TextMeshProUGUI>(holder, "Size"));
			BuildTrashCan(inRoot);
			// BuildScreenFeedback runs after BuildTopBar and BuildTrashCan because it searches for
			// the top bar and the trash slot and skips each one it does not find.
			BuildScreenFeedback(inRoot, ui);
			// Layout comes last, once every piece it could place exists.
			LayOutDesktopScreen(ui);
		}

		/// <summary>
		/// The top bar: a tab toggle for each of the screen's tab panels (the inventory open at the start), the robot
		/// browser's opener and the clear-robot button.
		/// </summary>
		static private TopBarUI BuildTopBar(DesktopUI inUI)
		{
			TopBarUI bar = UI<TopBarUI>(inUI.transform, "TopBar");
			ToggleTabGroup group = bar.gameObject.AddComponent<ToggleTabGroup>();
			List<ToggleTabGroup.Tab> tabs = new List<ToggleTabGroup.Tab>();
			List<BadgedToggleItem> toggles = new List<BadgedToggleItem>();
			// Panels and names are parallel arrays: index i of one goes with index i of the other,
			// so a new tab must go into both at the same place.
			Component[] panels = { inUI.partsUI, inUI.GetComponentInChildren<PaintTabUI>(true), inUI.constructsUI, inUI.propertiesUI, inUI.controlsUI };
			string[] names = { "InventoryTab", "PaintTab", "ConstructsTab", "PropertiesTab", "ControlsTab" };
			for (int i = 0; i < panels.Length; i++)
			{
				// A missing panel gets no toggle, but i still advances, so the names stay paired;
				// startOn is true only for index 0, so with no inventory panel no tab starts on.
				if (panels[i] == null)
					continue;
				BadgedToggleItem toggle = ToggleItem(bar.gameObject, names[i]);
				toggles.Add(toggle);
				tabs.Add(new ToggleTabGroup.Tab() { toggle = toggle.selectable, gameObject = panels[i].gameObject, startOn = i == 0 });
				// an inventory shown by the game (the parts as a challenge starts) opens through its tab, which closes the others
				if (panels[i] is PartsUI || panels[i] is ConstructsUI)
					StandIn.Set(panels[i], "m_Toggle", toggle);
			}
			StandIn.Set(group, "m_Tabs", tabs.ToArray());
			StandIn.Set(inUI, "m_TopToggleTabGroup", group);

			BuildRobotBrowser(inUI.gameObject, bar.gameObject);
			// The robot browser's toggle is found by name once BuildRobotBrowser has made it, and
			// it goes last in the toggles, after the tab toggles; Find returns null if it is
			// absent, and GetComponent then throws.
			toggles.Add(bar.transform.Find("RobotBrowserToggle").GetComponent<BadgedToggleItem>());
			StandIn.Set(bar, "m_Toggles", toggles.ToArray());
			// The clear-robot button is the bar's only button.
			StandIn.Set(bar, "m_Buttons", new BadgedButtonItem[] { BuildClearButton(bar.gameObject) });
			return bar;
		}

		/// <summary>
		/// A top-bar item whose selectable is a new Toggle added on the item's own object.
		/// </summary>
		static private BadgedToggleItem ToggleItem(GameObject inParent, string inName)
		{
			BadgedToggleItem item = UI<BadgedToggleItem>(inParent.transform, inName);
			StandIn.Set(item, "m_Selectable", item.gameObject.AddComponent<Toggle>());
			return item;
		}

		/// <summary>
		/// The right-click menu: an item template, the actions on a clicked part (copy, paste, delete, group, ungroup,
		/// detach, focus, properties, controls) and on nothing (select all, paste, undo, redo, camera reset, clear scene).
		/// </summary>
		static private ContextHotkeyMenu BuildContextMenu(GameObject inParent)
		{
			ContextHotkeyMenu menu = UI<ContextHotkeyMenu>(inParent.transform, "ContextMenu");
			// the items hang down and right of the spot clicked, clear of it
			RectTransform holder = UI<RectTransform>(menu.transform, "Holder");
			holder.pivot = new Vector2(0, 1);
			// The holder's layout group pads its items 4 units on every side.
			holder.gameObject.AddComponent<VerticalLayoutGroup>().padding = new RectOffset(4, 4, 4, 4);
			ContextHotkeyMenuItem item = UI<ContextHotkeyMenuItem>(menu.transform, "Item");
			StandIn.Set(item, "m_Toggle", item.gameObject.AddComponent<Toggle>());
			StandIn.Set(item, "m_ActionText", UI<TextMeshProUGUI>(item.transform, "Action"));
			StandIn.Set(item, "m_HotkeyShortcutText", UI<TextMeshProUGUI>(item.transform, "Shortcut"));
			StandIn.Set(item, "m_SubMenuArrow", UI<Image>(item.transform, "Arrow").gameObject);
			// an enabled item's words and shortcut as the texts' own colour, a disabled one's greyed
			StandIn.Set(item, "m_TextInterativeColor", Color.white);
			StandIn.Set(item, "m_TextDisabledColor", Color.gray);
			// Shortcuts are a dimmer 0.8 grey than the white action text, and both drop to
			// Color.gray (0.5) when disabled.
			StandIn.Set(item, "m_ShortcutInterativeColor", new Color(0.8f, 0.8f, 0.8f));
			StandIn.Set(item, "m_ShortcutDisabledColor", Color.gray);
			StandIn.Set(menu, "m_Holder", holder);
			StandIn.Set(menu, "m_ItemTemplate", item);
			// Paste is in both lists, so it is offered whether or not a part was right-clicked.
			StandIn.Set(menu, "m_SelectableEntries", MenuEntries(
				ContextHotKeyMenuData.HotKeyMenuAction.Copy, ContextHotKeyMenuData.HotKeyMenuAction.Paste, ContextHotKeyMenuData.HotKeyMenuAction.Clear,
				ContextHotKeyMenuData.HotKeyMenuAction.GroupSelection, ContextHotKeyMenuData.HotKeyMenuAction.UngroupSelection, ContextHotKeyMenuData.HotKeyMenuAction.Detach,
				ContextHotKeyMenuData.HotKeyMenuAction.FocusCamera, ContextHotKeyMenuData.HotKeyMenuAction.PropertiesPanel, ContextHotKeyMenuData.HotKeyMenuAction.ControlsPanel));
			StandIn.Set(menu, "m_VoidEntries", MenuEntries(
				ContextHotKeyMenuData.HotKeyMenuAction.SelectAll, ContextHotKeyMenuData.HotKeyMenuAction.Paste, ContextHotKeyMenuData.HotKeyMenuAction.Undo,
				ContextHotKeyMenuData.HotKeyMenuAction.Redo, ContextHotKeyMenuData.HotKeyMenuAction.CameraReset, ContextHotKeyMenuData.HotKeyMenuAction.ClearScene));
			return menu;
		}

		/// <summary>The menu's entries, each with its item's data: its text (the action's name) and the hot key it shows.</summary>
		static private ContextHotkeyMenu.Entry[] MenuEntries(params ContextHotKeyMenuData.HotKeyMenuAction[] inActions)
		{
			ContextHotkeyMenu.Entry[] entries = new ContextHotkeyMenu.Entry[inActions.Length];
			for (int i = 0; i < inActions.Length; i++)
			{
				ContextHotKeyMenuData.HotKeyMenuAction action = inActions[i];
				// Only four actions have a shortcut: Copy gets C, Paste V, Clear Delete and
				// SelectAll SelectAll; every other action gets HotKeyCode.Null, which makes
				// m_HasShortcut false.
				HotKeyCode key = action == ContextHotKeyMenuData.HotKeyMenuAction.Copy ? HotKeyCode.C
					: action == ContextHotKeyMenuData.HotKeyMenuAction.Paste ? HotKeyCode.V
					: action == ContextHotKeyMenuData.HotKeyMenuAction.Clear ? HotKeyCode.Delete
					: action == ContextHotKeyMenuData.HotKeyMenuAction.SelectAll ? HotKeyCode.SelectAll : HotKeyCode.Null;
				entries[i].action = action;
				// The lambda captures action and key, which are declared inside the loop body, so
				// each asset gets its own action's values; for Copy the localization term is
				// context/copy.
				entries[i].data = StandIn.CreateAsset<ContextHotKeyMenuData>((data) => {
					StandIn.Set(data, "m_ActionLocalizationText", new I2.Loc.LocalizedString("context/" + action.ToString().ToLowerInvariant()));
					StandIn.Set(data, "m_HasShortcut", key != HotKeyCode.Null);
					StandIn.Set(data, "m_ShortcutHotKeyCode", key);
				});
			}
			return entries;
		}

		/// <summary>
		/// The camera gizmo in the screen's corner: its own camera looks at a handle for each axis each way and a reset
		/// handle (the gizmo turns them with the view); a click on one turns the desktop camera to look along it.
		/// </summary>
		static private DesktopCameraGizmo BuildCameraGizmo(GameObject inParent, DesktopCamera inCamera)
		{
			DesktopCameraGizmo gizmo = UI<DesktopCameraGizmo>(inParent.transform, "CameraGizmo");
			// the view shows what the gizmo's camera draws into its texture, of the view's size; the pointer finds it
			RawImage view = UI<RawImage>(gizmo.transform, "View");
			view.rectTransform.sizeDelta = new Vector2(100, 100);
			// The render texture matches the view's 100 by 100 and has a 16-bit depth buffer.
			view.texture = new RenderTexture(100, 100, 16);
			GameObject space = Child(gizmo.gameObject, "Space");
			// The gizmo's space sits 1000 units back along local z, and its camera is a further 5
			// back from the handles, which lie one unit from the centre.
			space.transform.localPosition = new Vector3(0, 0, -1000);
			Camera cam = Child<Camera>(space, "Camera");
			cam.targetTexture = (RenderTexture) view.texture;
			// Unity does not render a disabled camera on its own each frame.
			cam.enabled = false;
			cam.transform.localPosition = new Vector3(0, 0, -5);
			Transform handles = Child(space, "Handles").transform;
			Vector3[] axes = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
			foreach (Vector3 axis in axes)
			{
				// a handle looks back along its axis at the center: the camera then looks along the axis at the view
				DesktopCameraGizmoHandle handle = CameraGizmoHandle(handles, axis.ToString());
				handle.transform.localPosition = axis;
				// LookRotation needs an up vector that is not parallel to the forward direction,
				// so the up and down handles, whose forward is vertical, use forward as their up;
				// for Vector3.right the handle faces (-1, 0, 0) with world up.
				handle.transform.localRotation = Quaternion.LookRotation(-axis, Mathf.Abs(axis.y) > 0.5f ? Vector3.forward : Vector3.up);
			}
			StandIn.Set(gizmo, "m_GizmoTransform", handles);
			StandIn.Set(gizmo, "m_DesktopCamera", inCamera);
			StandIn.Set(gizmo, "m_GizmoCamera", cam);
			StandIn.Set(gizmo, "m_RenderView", view.rectTransform);
			// The reset handle is made after the loop and stays at the local origin, the centre of
			// the six axis handles.
			StandIn.Set(gizmo, "m_ResetHandle", CameraGizmoHandle(handles, "Reset"));
			return gizmo;
		}

		/// <summary>
		/// A gizmo handle on the desktop UI layer, hit through a sphere collider of radius 0.3; the
		/// MeshRenderer and the ColorPropertyBlock both go on the handle's own object.
		/// </summary>
		static private DesktopCameraGizmoHandle CameraGizmoHandle(Transform inParent, string inName)
		{
			GameObject go = Child(inParent.gameObject, inName);
			go.layer = Layers.desktopUI;
			SphereCollider collider = go.AddComponent<SphereCollider>();
			collider.radius = 0.3f;
			DesktopCameraGizmoHandle handle = go.AddComponent<DesktopCameraGizmoHandle>();
			StandIn.Set(handle, "m_Collider", collider);
			StandIn.Set(handle, "m_ColorProperty", go.AddComponent<MeshRenderer>().gameObject.AddComponent<ColorPropertyBlock>());
			// Every handle except the one named Reset auto-hides; the check is on the name alone,
			// so the reset handle must be created as exactly Reset.
			StandIn.Set(handle, "m_AutoHide", inName != "Reset");
			return handle;
		}
	}
}
