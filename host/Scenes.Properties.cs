/*
 * Builds the desktop screen's part tools in code: the properties tab, its list of parts, and the
 * hidden templates of each property control. Every piece is made as a named UI child, and its
 * component fields are filled by name, so each template arrives with its label, tooltip, layout
 * height and inner widgets already linked. BuildPartScreens creates the tab and the scripting
 * objects. HangPartTabs then wires the tabs to the top bar's toggles, so it needs the tab and the
 * controls UI to exist already. Every control passes through one shared helper, which sets its
 * height and a fixed width of 370 so that it fits the 380-wide pages.
 */
using Filament.Utils;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Lorbetor.Host
{
	/// <summary>
	/// The desktop screen's properties tab: the list of the robots' parts that have properties, and the selected parts'
	/// properties, one control of each kind (field, slider, toggle, flip, angle limits, read-only value, script hub),
	/// cloned from its template per property.
	/// </summary>
	static public partial class Scenes
	{
		/// <summary>
		/// What the desktop screen holds for the robots' parts: the controls (transmitter bar, controls tab, live
		/// inputs, battery), the properties tab, and the scripting objects (console, port assignment, script preview).
		/// </summary>
		static public void BuildPartScreens(DesktopPlayer inPlayer, RobotManager inManager)
		{
			DesktopUI ui = inPlayer.UI;
			// The controls UI is built before the properties tab; HangPartTabs later reads both of
			// them through the UI.
			BuildControlsUI(inPlayer);
			StandIn.Set(ui, "m_PropertiesUI", BuildPropertiesTab(ui.transform, PlatformMode.Desktop));
			AddScripting(ui.gameObject, inManager);
		}

		/// <summary>
		/// Hangs the properties and controls tabs on their toggles in the top bar: a tab shown by the game turns its
		/// toggle on, and the port assignment brings the properties tab back when it ends. The controls tab's panel, with
		/// its pieces, shows and hides with its toggle.
		/// </summary>
		static public void HangPartTabs(DesktopUI inUI, RobotManager inManager)
		{
			// This runs after BuildPartScreens, because it reads the properties and controls UIs
			// that were built there, and it looks up the tab toggles by their names in the top
			// bar.
			Transform bar = inUI.transform.Find("TopBar");
			StandIn.Set(inUI.propertiesUI, "m_Toggle", bar.Find("PropertiesTab").GetComponent<BadgedToggleItem>());
			BadgedToggleItem controls = bar.Find("ControlsTab").GetComponent<BadgedToggleItem>();
			StandIn.Set(inUI.controlsUI, "m_Toggle", controls);
			GameObject panel = inUI.controlsUI.transform.parent.gameObject;
			// The panel starts hidden, and from then on it follows the controls toggle's value, so
			// it shows only while that tab is on.
			panel.SetActive(false);
			StandIn.AddPersistentListener<bool>(controls.selectable.onValueChanged, panel.SetActive);
			PortAssignmentManager ports = inManager.GetComponentInChildren<PortAssignmentManager>(true);
			// The tab group must already hold a toggle for the properties tab's object, because
			// the port assignment keeps that toggle to bring the tab back.
			StandIn.Set(ports, "m_PropertiesTab", inUI.topToggleTabGroup.FindToggle(inUI.propertiesUI.gameObject));
			// a pick locks the screen but for the properties tab, its ports and its list of parts
			StandIn.Set(ports, "m_CanvasGroupsToDisable", new[] { inUI.GetComponent<CanvasGroup>() });
			// The properties tab gets its own canvas group here, and the port assignment holds it
			// as the one group exempt from the lock on the whole screen.
			StandIn.Set(ports, "m_CanvasGroupsToIgnoreParent", new[] { inUI.propertiesUI.gameObject.AddComponent<CanvasGroup>() });
		}

		/// <summary>
		/// The properties tab: the list of configurable parts, the pages of controls with the advanced toggle and the message
		/// line, and the hidden templates of the controls. Built open, so that it and its pages wake with the scene; its tab
		/// group closes it.
		/// </summary>
		static public PropertiesTabUI BuildPropertiesTab(Transform parent, PlatformMode inPlatform)
		{
			GameObject go = new GameObject("PropertiesTab", typeof(RectTransform));
			go.transform.SetParent(parent, false);
			PropertiesTabUI tab = go.AddComponent<PropertiesTabUI>();
			StandIn.Set(tab, "m_PlatformMode", inPlatform);
			// The part list shows six parts to a page. Its item template is thrown away here,
			// because the list keeps its own reference to it.
			StandIn.Set(tab, "m_PartListUIField", PartList<ConfigurablePartListUI, PartItem>(go.transform, 6, out PartItem _));

			VerticalLayoutGroup layout = UI<VerticalLayoutGroup>(go.transform, "Properties");
			((RectTransform) layout.transform).sizeDelta = new Vector2(300, 600);
			StandIn.Set(tab, "m_LayoutGroup", layout);
			// The pages are built inside the layout group, and the property controls are cloned
			// onto them.
			StandIn.Set(tab, "m_PropertyPages", BuildPages(layout.transform));
			StandIn.Set(tab, "m_AdvancedToggle", UI<Toggle>(go.transform, "Advanced"));
			StandIn.Set(tab, "m_MessageText", UI<TextMeshProUGUI>(go.transform, "Message"));
			StandIn.Set(tab, "m_NoSelectionString", new LocalizedString("properties/no_selection"));
			StandIn.Set(tab, "m_NoMultiEditString", new LocalizedString("properties/no_multi_edit"));
			StandIn.Set(tab, "m_NoPropertiesString", new LocalizedString("properties/no_properties"));
			StandIn.Set(tab, "m_BasicTitleString", new LocalizedString("properties/basic"));
			StandIn.Set(tab, "m_AdvancedTitleString", new LocalizedString("properties/advanced"));

			// Every template is made under this holder, and the tab keeps a reference to it.
			Transform hidden = UI<RectTransform>(go.transform, "HiddenControls");
			StandIn.Set(tab, "m_HiddenControls", hidden);
			// The title template is built by hand rather than through Control, so it gets no label
			// or tooltip, only a text and a 30-high layout.
			LayoutText title = UI<LayoutText>(hidden, "Title");
			StandIn.Set(title, "m_Text", title.gameObject.AddComponent<TextMeshProUGUI>());
			StandIn.Set(title, "m_LayoutElement", Layout(title, 30));
			StandIn.Set(tab, "m_TitleTemplate", title);
			StandIn.Set(tab, "m_FieldTemplate", FieldControl(hidden));
			StandIn.Set(tab, "m_SliderTemplate", SliderControl(hidden));
			StandIn.Set(tab, "m_ToggleTemplate", ToggleControl<PropertyToggle>(hidden, "Toggle"));
			FlipPropertyToggle flip = ToggleControl<FlipPropertyToggle>(hidden, "Flip");
			StandIn.Set(flip, "m_FlipButton", UI<Button>(flip.transform, "FlipButton"));
			// The flip button sits left of the toggle on the same row. The toggle is 40 wide at
			// -30 from the top right, and the button is 60 wide at -90 from the same corner.
			Place(flip.transform.Find("FlipButton"), Vector2.one, new Vector2(-90, -20), new Vector2(60, 30));
			StandIn.Set(tab, "m_FlipToggleTemplate", flip);
			StandIn.Set(tab, "m_AnglesSliderTemplate", AnglesControl(hidden));
			PropertyReadOnlyFloat readOnly = Control<PropertyReadOnlyFloat>(hidden, "ReadOnlyFloat", 40);
			StandIn.Set(readOnly, "m_ValueText", UI<TextMeshProUGUI>(readOnly.transform, "Value"));
			StandIn.Set(tab, "m_ReadOnlyFloatTemplate", readOnly);
			// The hub is built elsewhere and then passed through the shared Control at a height of
			// 300. That helper adds a label only when the hub has none yet.
			PropertyScriptHub hub = BuildScriptHubControl(hidden.gameObject);
			Control(hub, 300);
			StandIn.Set(tab, "m_ScriptHubTemplate", hub);
			// the controls not shown wait in the hidden holder; the part list at the top, the advanced toggle under it, the pages below
			hidden.gameObject.SetActive(false);
			Vector2 top = new Vector2(0.5f, 1);
			// The part list, the advanced toggle and the message line are offset down from the
			// tab's top at -130, -275 and -315. The pages are offset up from the bottom.
			Place(go.transform.Find("Parts"), top, new Vector2(0, -130), new Vector2(380, 240));
			Place(go.transform.Find("Advanced"), top, new Vector2(0, -275), new Vector2(380, 36));
			Place(go.transform.Find("Message"), top, new Vector2(0, -315), new Vector2(380, 36));
			Place(layout.transform, new Vector2(0.5f, 0), new Vector2(0, 285), new Vector2(380, 550));
			((RectTransform) layout.transform.Find("Pages")).sizeDelta = new Vector2(380, 550);
			return tab;
		}

		/// <summary>
		/// A list of the robots' parts, by pages filling it, as many items to a page as its height takes; its toggles in one
		/// group; its item template, a toggle with the part's icon and name, comes out with it.
		/// </summary>
		static private L PartList<L, I>(Transform parent, int inItemsPerPage, out I outItem) where L : Component where I : Component
		{
			L list = UI<L>(parent, "Parts");
			// The list pages through its parts with its own pages control, which fills the whole
			// list.
			PagesControl pages = BuildPages(list.transform);
			Fill(pages.transform);
			StandIn.Set(list, "m_Pages", pages);
			// The number of items per page is passed in by the caller; the properties tab uses
			// six.
			StandIn.Set(list, "m_ItemsPerPage", inItemsPerPage);
			StandIn.Set(list, "m_ClearParent", UI<RectTransform>(list.transform, "Cleared"));
			StandIn.Set(list, "m_ToggleGroup", UI<SelectionToggleGroup>(list.transform, "Toggles"));

			// Each item is 180 by 30. Its icon is 30 square at x 15, and its name is 120 wide at x
			// 90, both vertically centred on the left edge.
			outItem = UI<I>(list.transform, "Part");
			((RectTransform) outItem.transform).sizeDelta = new Vector2(180, 30);
			StandIn.Set(outItem, "m_Toggle", outItem.gameObject.AddComponent<Toggle>());
			StandIn.Set(outItem, "m_Icon", UI<Image>(outItem.transform, "Icon"));
			StandIn.Set(outItem, "m_Text", UI<TextMeshProUGUI>(outItem.transform, "Name"));
			// its icon at its left, its name after it
			Place(outItem.transform.Find("Icon"), new Vector2(0, 0.5f), new Vector2(15, 0), new Vector2(30, 30));
			Place(outItem.transform.Find("Name"), new Vector2(0, 0.5f), new Vector2(90, 0), new Vector2(120, 30));
			StandIn.Set(list, "m_ItemTemplate", outItem);
			return list;
		}

		#region Controls

		/// <summary>A property control: its label, its tooltip and its height in the pages.</summary>
		static private T Control<T>(Transform parent, string name, float inHeight) where T : Component
		{
			T control = UI<T>(parent, name);
			Control(control, inHeight);
			return control;
		}

		/// <summary>
		/// This is shared by every property control. It adds the label only if the control has
		/// none, so a control built with its own label keeps just that one.
		/// </summary>
		static private void Control(Component inControl, float inHeight)
		{
			if (inControl.transform.Find("Label") == null)
				StandIn.Set(inControl, "m_Label", UI<TextMeshProUGUI>(inControl.transform, "Label"));
			StandIn.Set(inControl, "m_Tooltip", inControl.gameObject.AddComponent<Tooltip>());
			StandIn.Set(inControl, "m_LayoutElement", Layout(inControl, inHeight));
		}

		static private LayoutElement Layout(Component inControl, float inHeight)
		{
			// An existing LayoutElement is reused rather than doubled. The width is always 370 and
			// only the height varies: 30 for titles, 40 for fields, toggles and read-only values,
			// 50 for sliders, 200 for angles and 300 for the script hub.
			LayoutElement element = inControl.GetOrAddComponent<LayoutElement>();
			element.preferredHeight = inHeight;
			element.preferredWidth = 370;
			// the label along the control's top left
			Place(inControl.transform.Find("Label"), new Vector2(0, 1), new Vector2(70, -15), new Vector2(130, 30));
			return element;
		}

		static private PropertyInputField FieldControl(Transform parent)
		{
			// A field is 40 high, with a standard-keyboard input 200 by 30 at the top right.
			PropertyInputField field = Control<PropertyInputField>(parent, "Field", 40);
			StandIn.Set(field, "m_InputField", BuildKeyboardField(field.gameObject, "Input", Keyboard.Mode.Standard, ""));
			Place(field.transform.Find("Input"), Vector2.one, new Vector2(-110, -20), new Vector2(200, 30));
			return field;
		}

		/// <summary>A slider with its typed value, and the hand's copy, paste and increments on it.</summary>
		static private PropertySlider SliderControl(Transform parent)
		{
			PropertySlider control = Control<PropertySlider>(parent, "Slider", 50);
			Slider slider = UI<Slider>(control.transform, "Slider");
			slider.fillRect = UI<RectTransform>(slider.transform, "Fill");
			slider.handleRect = UI<RectTransform>(slider.transform, "Handle");
			// The event trigger catches pointer events on the slider itself, and the
			// copy-and-paste component gets that same slider.
			StandIn.Set(control, "m_PointerEvents", slider.gameObject.AddComponent<EventTrigger>());
			StandIn.Set(control, "m_Slider", slider);
			StandIn.Set(slider.gameObject.AddComponent<SliderCopyPaste>(), "m_Slider", slider);
			// The typed value uses the numeric keypad and sits 70 wide at the top right, beside
			// the 150-wide slider.
			StandIn.Set(control, "m_InputField", BuildKeyboardField(control.gameObject, "Value", Keyboard.Mode.Numpad, ""));
			Place(slider.transform, new Vector2(0, 1), new Vector2(215, -25), new Vector2(150, 30));
			Place(control.transform.Find("Value"), Vector2.one, new Vector2(-40, -25), new Vector2(70, 30));
			return control;
		}

		static private T ToggleControl<T>(Transform parent, string name) where T : PropertyToggle
		{
			// Every toggle control is 40 high. Its toggle carries the on and off images and a dash
			// for the mixed state, and PropertyToggle and FlipPropertyToggle share this
			// construction.
			T control = Control<T>(parent, name, 40);
			Toggle toggle = UI<Toggle>(control.transform, "Toggle");
			StandIn.Set(control, "m_Toggle", toggle);
			StandIn.Set(control, "m_OnImage", UI<Image>(toggle.transform, "On"));
			StandIn.Set(control, "m_OffImage", UI<Image>(toggle.transform, "Off"));
			StandIn.Set(control, "m_MixedDash", UI<RectTransform>(toggle.transform, "Mixed").gameObject);
			Place(toggle.transform, Vector2.one, new Vector2(-30, -20), new Vector2(40, 30));
			return control;
		}

		/// <summary>The angle limits: a dial with a handle for each limit, its fills, and each limit typed.</summary>
		static private PropertyAnglesSlider AnglesControl(Transform parent)
		{
			// The angles control is 200 high, so the 120 by 120 dial can sit at its centre.
			PropertyAnglesSlider control = Control<PropertyAnglesSlider>(parent, "Angles", 200);
			AnglesSlider dial = UI<AnglesSlider>(control.transform, "Dial");
			StandIn.Set(dial, "m_MinHandle", UI<RectTransform>(dial.transform, "MinHandle"));
			StandIn.Set(dial, "m_MaxHandle", UI<RectTransform>(dial.transform, "MaxHandle"));
			StandIn.Set(dial, "m_MinFill", UI<Image>(dial.transform, "MinFill"));
			StandIn.Set(dial, "m_MaxFill", UI<Image>(dial.transform, "MaxFill"));
			StandIn.Set(control, "m_Slider", dial);
			StandIn.Set(control, "m_MinLabel", UI<TextMeshProUGUI>(control.transform, "MinLabel"));
			// Each limit has its own label and numeric-keypad field, one for min and one for max.
			StandIn.Set(control, "m_MinInputField", BuildKeyboardField(control.gameObject, "Min", Keyboard.Mode.Numpad, ""));
			StandIn.Set(control, "m_MaxLabel", UI<TextMeshProUGUI>(control.transform, "MaxLabel"));
			StandIn.Set(control, "m_MaxInputField", BuildKeyboardField(control.gameObject, "Max", Keyboard.Mode.Numpad, ""));
			StandIn.Set(control, "m_FlipButton", UI<Button>(control.transform, "Flip"));
			Place(dial.transform, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(120, 120));
			// Min and Max share one row along the bottom. Flip is placed separately, centred along
			// the bottom edge.
			Line(control.transform, Vector2.zero, new Vector2(50, 20), new Vector2(270, 0), new Vector2(80, 30), "Min", "Max");
			Line(control.transform, new Vector2(0.5f, 0), new Vector2(0, 20), Vector2.zero, new Vector2(60, 30), "Flip");
			return control;
		}

		#endregion // Controls
	}
}
