/*
 * Builds the debug console's tools under a DebugTools child: an FPS counter, an objectives list
 * and a column of settings toggles switched as two tabs, the green screen with its turntable,
 * rule-script commands and the follow and record cameras. BuildDebugObjectiveList returns its list
 * object, so BuildDebugTools can give it to the tab group as the objectives page. BuildPlayerLog
 * builds a separate screen canvas with a pooled item template for the PlayerLogUI component, which
 * is added by type name.
 */
using Lorbetor.Scripting;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor.Host
{
	static public partial class Scenes
	{
		/// <summary>
		/// The debug tools beside the debug console: the FPS counter, the player log, the objectives' debug list and the debug
		/// settings' toggles on two tabs, the green screen, the rule-script commands, and the follow and record cameras.
		/// </summary>
		static public void BuildDebugTools(GameObject inConsole)
		{
			GameObject tools = Menu.UI(inConsole.transform, "DebugTools").gameObject;
			FPSCounter fps = Child<FPSCounter>(tools, "FPSCounter");
			// The counter's text goes to a TextMesh added on the counter's own object.
			fps.tm = fps.gameObject.AddComponent<TextMesh>();
			GameObject objectives = BuildDebugObjectiveList(tools);
			GameObject settings = Menu.UI(tools.transform, "Settings").gameObject;
			// Each name is both the toggle's object name and its DebugSettingsToggle's property
			// name, and the same array lays out the column below, so a setting added here gets its
			// toggle, its binding and its place together.
			string[] names = { "skipRobotValidation", "requireMicrocontrollers", "requireBatteries", "enforceBuildZoneBounds", "showExportButtons", "greenScreen" };
			foreach (string setting in names)
				Menu.UI<Toggle>(settings.transform, setting).gameObject.AddComponent<DebugSettingsToggle>().m_PropertyName = setting;

			// the objectives and the settings are two tabs, the selection mark moving to the open one
			ToggleTabGroupMoveSelection tabs = Menu.UI<ToggleTabGroupMoveSelection>(tools.transform, "Tabs");
			StandIn.Set(tabs, "m_Selection", Child(tabs.gameObject, "Selection").transform);
			StandIn.Set(tabs, "m_SelectionImage", Child<Image>(tabs.gameObject, "SelectionImage"));
			// Only the objectives tab sets startOn; the settings tab keeps the default false, so
			// the objectives page is the one open at first.
			StandIn.Set(tabs, "m_Tabs", new ToggleTabGroupMoveSelection.Tab[] {
				new ToggleTabGroupMoveSelection.Tab() { toggle = Menu.UI<Toggle>(tabs.transform, "ObjectivesTab"), gameObject = objectives, startOn = true },
				new ToggleTabGroupMoveSelection.Tab() { toggle = Menu.UI<Toggle>(tabs.transform, "SettingsTab"), gameObject = settings },
			});
			// the tabs side by side above the console's middle, the settings' toggles in a column below them; the mouse clicks
			// them, the console's canvas over the desktop screen's
			Line(tabs.transform, new Vector2(0.5f, 0.5f), new Vector2(-100, 200), new Vector2(200, 0), new Vector2(180, 40), "ObjectivesTab", "SettingsTab");
			Line(settings.transform, new Vector2(0.5f, 0.5f), new Vector2(0, 140), new Vector2(0, -50), new Vector2(300, 40), names);
			PointerTargets(inConsole.transform);
			// Sorting order 100 is above the 90 that BuildPlayerLog gives the player log's canvas.
			inConsole.GetComponent<Canvas>().sortingOrder = 100;

			GreenScreenUI greenScreen = Child<GreenScreenUI>(tools, "GreenScreen");
			// GreenScreenUI's fields are named root and turntable, without the m_ prefix, and the
			// names passed must match them exactly.
			StandIn.Set(greenScreen, "root", Child(greenScreen.gameObject, "Backdrop"));
			Turntable turntable = Menu.UI<Turntable>(greenScreen.transform, "Turntable");
			StandIn.Set(turntable, "m_Mount", Child(turntable.gameObject, "Mount").transform);
			// The turntable's collider is a new BoxCollider with Unity's default unit size.
			StandIn.Set(turntable, "m_BoxCollider", turntable.gameObject.AddComponent<BoxCollider>());
			StandIn.Set(greenScreen, "turntable", turntable);

			tools.AddComponent<RuleScriptCommands>();
			Child<FollowRobot>(tools, "FollowRobot");
			Child<RecordCam>(tools, "RecordCam");
		}

		/// <summary>
		/// The player log: the messages that the game logs for the player, one fading item each, on a screen of its own over
		/// the game's, shown whether the debug console is open or not; stacked down from above the view's middle, beside the
		/// script preview, they let the pointer through.
		/// </summary>
		static private void BuildPlayerLog(GameObject inParent)
		{
			RectTransform log = ScreenCanvas(Menu.UI(inParent.transform, "PlayerLog").gameObject);
			// The log sorts at 90, under the debug console's 100.
			log.GetComponent<Canvas>().sortingOrder = 90;
			RectTransform list = Place(Menu.UI(log, "List"), new Vector2(0.5f, 0.5f), new Vector2(200, 90), new Vector2(600, 180));
			list.gameObject.AddComponent<VerticalLayoutGroup>();
			// The item template lives under Pool, outside the list, so the list's
			// VerticalLayoutGroup never lays it out as a line; PlayerLogUI gets both roots and the
			// template.
			GameObject pool = Child(log.gameObject, "Pool");
			PlayerLogInternal.PlayerLogItem item = Menu.UI<PlayerLogInternal.PlayerLogItem>(pool.transform, "Item");
			((RectTransform) item.transform).sizeDelta = new Vector2(600, 36);
			TextMeshProUGUI text = Menu.UI<TextMeshProUGUI>(item.transform, "Text");
			Anchor(text.rectTransform, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
			StandIn.Set(item, "m_Text", text);
			StandIn.Set(item, "m_CanvasGroup", item.gameObject.AddComponent<CanvasGroup>());
			// PlayerLogUI is added by its full type name and comes back as a plain Component, so
			// its fields can only be set by name.
			Component ui = Menu.Add(log.gameObject, "Lorbetor.PlayerLogInternal.PlayerLogUI");
			StandIn.Set(ui, "m_ListRoot", list);
			StandIn.Set(ui, "m_PoolRoot", pool.transform);
			StandIn.Set(ui, "m_ItemTemplate", item);
			PointerTargets(log);
		}

		/// <summary>The objectives' debug list: a row per objective (complete it, set its counter) and per penalty (invoke it).</summary>
		static private GameObject BuildDebugObjectiveList(GameObject inParent)
		{
			GameObject list = Child(inParent, "DebugObjectives");
			// One item template is built and wired with its title, toggle, counter buttons and
			// amount buttons; it goes to DebugObjectiveListUI as m_ItemTemplate.
			DebugObjectiveItem item = Child<DebugObjectiveItem>(list, "Item");
			GameObject go = item.gameObject;
			StandIn.Set(item, "m_Title", Child<TextMeshProUGUI>(go, "Title"));
			StandIn.Set(item, "m_Toggle", Child<Toggle>(go, "Toggle"));
			DebugCounterButtons counter = Child<DebugCounterButtons>(go, "Counter");
			StandIn.Set(counter, "m_MinusButton", Child<Button>(counter.gameObject, "Minus"));
			StandIn.Set(counter, "m_PlusButton", Child<Button>(counter.gameObject, "Plus"));
			StandIn.Set(counter, "m_ValueText", Child<TextMeshProUGUI>(counter.gameObject, "Value"));
			StandIn.Set(item, "m_CounterButtons", counter);
			DebugNumberList numbers = Child<DebugNumberList>(go, "Amounts");
			StandIn.Set(numbers, "m_ButtonTemplate", Child<Button>(numbers.gameObject, "Amount"));
			StandIn.Set(item, "m_NumberList", numbers);

			// The CanvasGroup is added before DebugObjectiveListUI and fetched again with
			// GetComponent, so the list component receives that same group.
			list.AddComponent<CanvasGroup>();
			DebugObjectiveListUI ui = list.AddComponent<DebugObjectiveListUI>();
			StandIn.Set(ui, "m_ItemTemplate", item);
			StandIn.Set(ui, "m_CanvasGroup", list.GetComponent<CanvasGroup>());
			// Penalty rows get buttons for the amounts 1 and 5.
			StandIn.Set(ui, "m_PenaltyButtonAmounts", new int[] { 1, 5 });
			return list;
		}
	}
}
