/*
 * Builds the desktop screen's control widgets in code and creates the template objects its lists
 * copy. Each widget's fields are wired through StandIn.Set, which takes the target, a field name
 * and the object built for it. BuildControlsUI runs the builders in turn under the player's UI.
 * BuildControlsTab loads one TransmitterResources asset and passes it down to the category pop-up
 * and to every key picker it makes. The builders only create and connect objects; LayOutControls
 * then positions them by finding children through the names given here, so a name changed on one
 * side must change on the other. In uGUI later siblings draw over earlier ones, which is why
 * backgrounds are moved to first sibling.
 */
using Filament.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor.Host
{
	/// <summary>
	/// The controls UI of the build and live screens: the controls tab (transmitters, their actions, the parts each
	/// action signals), the live-input list and the battery meter, with their templates, as the build screen's canvas holds them.
	/// </summary>
	static public partial class Scenes
	{
		/// <summary>
		/// Resources.Load reads this path relative to a Resources folder, without a file extension,
		/// and returns null when no TransmitterResources asset is found there.
		/// </summary>
		public const string TransmitterResourcesPath = "Transmitters/TransmitterResources";

		/// <summary>
		/// The desktop screen's controls: the transmitter bar (a toggle per transmitter, live), the controls tab,
		/// the live-input list and the battery meter; and the hand's two keyboard halves that stand for the hand controllers.
		/// </summary>
		static public void BuildControlsUI(DesktopPlayer player)
		{
			DesktopUI ui = player.UI;
			StandIn.Set(ui, "m_TransmitterBar", BuildTransmitterBar(ui.transform));
			// Built before the controls tab, so the tab's panel comes after the list among the
			// UI's children and draws over it, as the list's summary says.
			BuildLiveInputList(ui.transform);
			StandIn.Set(ui, "m_ControlsUI", BuildControlsTab(ui.transform));
			BuildPowerUI(ui.transform);
			// Both keyboard halves are the same component type under the hand, told apart only by
			// their names and by the field each fills.
			StandIn.Set(player.hand, "m_LeftKeyboardInput", UI<HandKeyboardDevice>(player.hand.transform, "LeftKeyboard"));
			StandIn.Set(player.hand, "m_RightKeyboardInput", UI<HandKeyboardDevice>(player.hand.transform, "RightKeyboard"));
		}

		/// <summary>The transmitter bar: the transmitters' toggles, left hand, keyboard and mouse, right hand.</summary>
		static public TransmitterBarUI BuildTransmitterBar(Transform parent)
		{
			TransmitterBarUI bar = UI<TransmitterBarUI>(parent, "TransmitterBar");
			StandIn.Set(bar, "m_PlatformMode", PlatformMode.Desktop);
			StandIn.Set(bar, "m_LeftParent", UI<HorizontalLayoutGroup>(bar.transform, "Left").transform);
			Transform center = UI<HorizontalLayoutGroup>(bar.transform, "Center").transform;
			StandIn.Set(bar, "m_CenterParent", center);
			StandIn.Set(bar, "m_RightParent", UI<HorizontalLayoutGroup>(bar.transform, "Right").transform);
			// The bar's toggle template is made inside its centre group by the same
			// TransmitterToggle that makes the controls tab's list items, so transmitters look
			// alike in both places.
			StandIn.Set(bar, "m_Template", TransmitterToggle(center));
			return bar;
		}

		/// <summary>
		/// The controls tab's panel: the transmitter list, the pop-up that adds a transmitter by category, the transmitter
		/// panel (actions, controllable parts, signals, action properties), and last the tab that drives them (its lists
		/// are awake when it opens). Built closed: the tab opens it.
		/// </summary>
		static public ControlsTabUI BuildControlsTab(Transform parent)
		{
			// Loaded once here and handed to the pop-up, each action slot's key picker and the
			// properties' key template; a null load reaches all of them.
			TransmitterResources resources = Resources.Load<TransmitterResources>(TransmitterResourcesPath);
			Transform panel = UI<RectTransform>(parent, "ControlsPanel");
			TransmitterListUI transmitters = BuildTransmitterList(panel);
			TransmitterCategoryListPopUp add = BuildCategoryPopUp(panel, resources);
			TransmitterUI transmitter = BuildTransmitterPanel(panel, resources);
			// Created after the three parts it drives, so its fields can be filled at once with
			// objects that already exist.
			ControlsTabUI tab = UI<ControlsTabUI>(panel, "ControlsTab");
			StandIn.Set(tab, "m_TransmittersListUI", transmitters);
			StandIn.Set(tab, "m_CategoryPopUp", add);
			StandIn.Set(tab, "m_TransmitterUI", transmitter);
			// Deactivated only after every reference is set, so the tab's fields are complete
			// before it is first opened.
			tab.gameObject.SetActive(false);
			return tab;
		}

		/// <summary>
		/// The list of the live robot's inputs, by transmitter, with the names of their actions: a row down its scroll view per
		/// transmitter category and per input, an input's key (or name) at its left, its actions beside it. Drawn behind the controls tab's panel.
		/// </summary>
		static public LiveInputListUI BuildLiveInputList(Transform parent)
		{
			LiveInputListUI list = UI<LiveInputListUI>(parent, "LiveInputs");
			StandIn.Set(list, "m_PlatformMode", PlatformMode.Desktop);
			// The pool is the parent of the action, input and category templates built below.
			Transform pool = UI<RectTransform>(list.transform, "Pool");
			StandIn.Set(list, "m_PoolRoot", pool);
			ScrollRect scroll = UI<ScrollRect>(list.transform, "Scroll");
			StandIn.Set(list, "m_ScrollView", scroll);
			// the list's own dark background behind its rows, so that their names read over whatever the view shows
			scroll.gameObject.AddComponent<Image>().color = new Color(0.12f, 0.12f, 0.14f);
			// the scroll view along the list's bottom, which the list sizes to its rows (at most its own height, scrolled to
			// the last row)
			((RectTransform) scroll.transform).pivot = new Vector2(0.5f, 0);
			// Anchors run across the list's bottom edge with zero offsets, so the view spans the
			// full width and has zero height until the list sizes it.
			Anchor((RectTransform) scroll.transform, Vector2.zero, new Vector2(1, 0), Vector2.zero, Vector2.zero);
			RectTransform rows = ScrollRows(scroll, "List");
			rows.GetComponent<VerticalLayoutGroup>().spacing = 4;
			StandIn.Set(list, "m_ListRoot", rows);

			TextMeshProUGUI action = UI<TextMeshProUGUI>(pool, "Action");
			// three names beside the key in a row, for the hands of a side bound to one input
			action.rectTransform.sizeDelta = new Vector2(70, 30);
			StandIn.Set(list, "m_ActionItemTemplate", action);
			LiveInputItem input = UI<LiveInputItem>(pool, "Input");
			((RectTransform) input.transform).sizeDelta = new Vector2(300, 36);
			HorizontalLayoutGroup row = input.gameObject.AddComponent<HorizontalLayoutGroup>();
			// The 90 of padding equals the lit background's width (centred at 45, 90 wide, so 0 to
			// 90), so anything the group arranges starts just right of the key.
			row.padding.left = 90;
			row.childAlignment = TextAnchor.MiddleLeft;
			StandIn.Set(input, "m_HotKeyLabel", Label(input.transform, "Key"));
			StandIn.Set(input, "m_InputNameTextTMP", UI<TextMeshProUGUI>(input.transform, "Name"));
			Image lit = UI<Image>(input.transform, "Background");
			lit.color = new Color(0.15f, 0.45f, 0.85f);
			StandIn.Set(input, "m_BG", lit);
			// the input's name white, dark on its lit background while pressed; a hand's key stays white, which reads on
			// the background's mid blue as the dark name does; the background behind the key only, clear of the action
			// names beside it in their transmitter's colours
			StandIn.Set(input, "m_Normal", Color.white);
			StandIn.Set(input, "m_Pressed", Color.black);
			// Moved to first sibling so the key and name, made before it, draw over it.
			Place(input.transform.Find("Background"), new Vector2(0, 0.5f), new Vector2(45, 0), new Vector2(90, 36)).SetAsFirstSibling();
			// A zero step puts Key and Name at the same spot, both centred 45 from the left, 80 by
			// 30 inside the 90 by 36 background.
			Line(input.transform, new Vector2(0, 0.5f), new Vector2(45, 0), Vector2.zero, new Vector2(80, 30), "Key", "Name");
			// Key, Name and Background are all kept out of the horizontal layout, so the group
			// arranges only children added after this loop, from the 90 padding onward.
			foreach (Transform piece in input.transform)
				piece.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
			StandIn.Set(list, "m_InputItemTemplate", input);
			// The category template comes from the same CategoryItem builder the add pop-up uses.
			StandIn.Set(list, "m_CategoryItemTemplate", CategoryItem(pool));
			// shown while live: it reloads when shown, and on a transmitter turned on or off only while live
			LiveModeChanged shown = parent.gameObject.AddComponent<LiveModeChanged>();
			// Each persistent listener is stored with a fixed bool argument: true for live mode,
			// false for edit mode.
			StandIn.AddPersistentListener(shown.onLiveMode, list.gameObject.SetActive, true);
			StandIn.AddPersistentListener(shown.onEditMode, list.gameObject.SetActive, false);
			return list;
		}

		/// <summary>The battery meter of the live robot: a fill bar and its charge as text.</summary>
		static public PowerUI BuildPowerUI(Transform parent)
		{
			PowerUI power = UI<PowerUI>(parent, "Power");
			RectTransform bar = UI<RectTransform>(power.transform, "Bar");
			// The fill child is created inside this 100 by 10 bar.
			bar.sizeDelta = new Vector2(100, 10);
			StandIn.Set(power, "m_FillBar", UI<RectTransform>(bar, "Fill"));
			StandIn.Set(power, "m_Text", UI<Text>(power.transform, "Charge"));
			return power;
		}

		#region Controls tab

		static private TransmitterListUI BuildTransmitterList(Transform parent)
		{
			TransmitterListUI list = UI<TransmitterListUI>(parent, "Transmitters");
			Transform pool = UI<RectTransform>(list.transform, "Pool");
			StandIn.Set(list, "m_PoolRoot", pool);
			StandIn.Set(list, "m_ListView", UI<ItemView>(list.transform, "View"));
			StandIn.Set(list, "m_ToggleGroup", UI<SelectionToggleGroup>(list.transform, "Toggles"));
			// the transmitters' page: two rows of three
			PagesControl pages = BuildPages<GridLayoutGroup>(list.transform);
			// Finding Root/Page relies on the names BuildPages gives; if that lookup returns null,
			// GetComponent throws. The 130 by 45 cell matches the item size and the Grid call in
			// LayOutControls: three 130 columns take 390 of 430, and two 45 rows take 90 of the
			// view's 100 (140 minus its 40 bottom offset).
			pages.transform.Find("Root/Page").GetComponent<GridLayoutGroup>().cellSize = new Vector2(130, 45);
			StandIn.Set(list, "m_Pages", pages);

			// The list's item template is kept in its pool, apart from the rows shown.
			StandIn.Set(list, "m_ItemTemplate", TransmitterToggle(pool));
			return list;
		}

		static private TransmitterItem TransmitterToggle(Transform parent)
		{
			TransmitterItem item = UI<TransmitterItem>(parent, "Transmitter");
			((RectTransform) item.transform).sizeDelta = new Vector2(130, 45);
			// The Toggle sits on the item itself, so a click anywhere on the item flips it.
			Toggle toggle = item.gameObject.AddComponent<Toggle>();
			StandIn.Set(item, "m_Toggle", toggle);
			StandIn.Set(item, "m_Icon", UI<Image>(item.transform, "Icon"));
			StandIn.Set(item, "m_ColorBar", UI<Image>(item.transform, "ColorBar"));
			StandIn.Set(item, "m_HotKeyLabel", Label(item.transform, "HotKey"));
			StandIn.Set(item, "m_Tooltip", item.gameObject.AddComponent<Tooltip>());
			// its background in its transmitter's colour, half seen, lit while its toggle is on
			Image lit = UI<Image>(item.transform, "Background");
			lit.color = new Color(1, 1, 1, 0.5f);
			toggle.graphic = lit;
			StandIn.Set(item, "m_Background", lit);
			// its background behind the rest, its icon at its left, its colour along its bottom
			Fill(lit.transform).SetAsFirstSibling();
			// The icon is centred 22 from the left and 36 wide, so it spans 4 to 40.
			Place(item.transform.Find("Icon"), new Vector2(0, 0.5f), new Vector2(22, 0), new Vector2(36, 36));
			// Anchors run across the bottom edge and the top offset is 6, giving a full-width
			// strip 6 high.
			Anchor((RectTransform) item.transform.Find("ColorBar"), Vector2.zero, new Vector2(1, 0), Vector2.zero, new Vector2(0, 6));
			return item;
		}

		static private TransmitterCategoryListPopUp BuildCategoryPopUp(Transform parent, TransmitterResources resources)
		{
			TransmitterCategoryListPopUp popup = UI<TransmitterCategoryListPopUp>(parent, "AddTransmitter");
			StandIn.Set(popup, "m_Resources", resources);
			StandIn.Set(popup, "m_OpenButton", UI<Button>(popup.transform, "Open"));
			RectTransform list = UI<RectTransform>(popup.transform, "Categories");
			// The group stacks the category items one below another.
			list.gameObject.AddComponent<VerticalLayoutGroup>();
			StandIn.Set(popup, "m_ListRoot", list);
			// Here the template is made inside the list root itself, not in a separate pool.
			StandIn.Set(popup, "m_ItemTemplate", CategoryItem(list));
			return popup;
		}

		static private TransmitterCategoryItem CategoryItem(Transform parent)
		{
			TransmitterCategoryItem item = UI<TransmitterCategoryItem>(parent, "Category");
			((RectTransform) item.transform).sizeDelta = new Vector2(200, 36);
			StandIn.Set(item, "m_Button", item.gameObject.AddComponent<Button>());
			StandIn.Set(item, "m_Text", UI<TextMeshProUGUI>(item.transform, "Name"));
			StandIn.Set(item, "m_Icon", UI<Image>(item.transform, "Icon"));
			// its icon at its left, its name after it
			Place(item.transform.Find("Icon"), new Vector2(0, 0.5f), new Vector2(18, 0), new Vector2(30, 30));
			Anchor((RectTransform) item.transform.Find("Name"), Vector2.zero, Vector2.one, new Vector2(36, 0), Vector2.zero);
			return item;
		}

		static private TransmitterUI BuildTransmitterPanel(Transform parent, TransmitterResources resources)
		{
			TransmitterUI panel = UI<TransmitterUI>(parent, "Transmitter");
			StandIn.Set(panel, "m_ActionList", BuildActionList(panel.transform, resources));
			// The signals root holds both the part list and the signal list, so whatever
			// TransmitterUI does with this one object reaches both.
			GameObject signals = UI<RectTransform>(panel.transform, "Signals").gameObject;
			StandIn.Set(panel, "m_SignalsRoot", signals);
			StandIn.Set(panel, "m_PartList", BuildControllableList(signals.transform));
			StandIn.Set(panel, "m_SignalList", BuildSignalList(signals.transform));
			StandIn.Set(panel, "m_Properties", BuildControlProperties(panel.transform, resources));
			return panel;
		}

		static private TransmitterActionListUI BuildActionList(Transform parent, TransmitterResources resources)
		{
			TransmitterActionListUI list = UI<TransmitterActionListUI>(parent, "Actions");
			StandIn.Set(list, "m_Pages", BuildPages(list.transform));
			StandIn.Set(list, "m_ClearParent", UI<RectTransform>(list.transform, "Cleared"));
			StandIn.Set(list, "m_DeselectButton", UI<Button>(list.transform, "Deselect"));
			// no action's options open at first, nor once its action is deselected
			EventToggleGroup options = list.gameObject.AddComponent<EventToggleGroup>();
			options.allowSwitchOff = true;
			StandIn.Set(list, "m_OptionsToggleGroup", options);

			// The slot is the action list's item template; it holds the key picker, the action and
			// the add button.
			TransmitterActionItemSlot slot = UI<TransmitterActionItemSlot>(list.transform, "Slot");
			((RectTransform) slot.transform).sizeDelta = new Vector2(280, 28);
			// Every slot gets its own key picker, each given the shared resources.
			StandIn.Set(slot, "m_InputPicker", InputCodeControl(slot.transform, resources));
			TransmitterActionItem item = UI<TransmitterActionItem>(slot.transform, "Action");
			StandIn.Set(item, "m_SelectToggle", item.gameObject.AddComponent<Toggle>());
			StandIn.Set(item, "m_OptionsToggle", UI<Toggle>(item.transform, "Options"));
			StandIn.Set(item, "m_Background", UI<Image>(item.transform, "Background"));
			StandIn.Set(item, "m_SelectedBackground", UI<Image>(item.transform, "Selected"));
			StandIn.Set(item, "m_OptionsBackground", UI<Image>(item.transform, "OptionsBackground"));
			StandIn.Set(item, "m_NameText", UI<TextMeshProUGUI>(item.transform, "Name"));
			StandIn.Set(slot, "m_Item", item);
			Button add = UI<Button>(slot.transform, "Add");
			StandIn.Set(slot, "m_AddButton", add);
			StandIn.Set(slot, "m_AddButtonText", UI<TextMeshProUGUI>(add.transform, "Text"));
			StandIn.Set(list, "m_ItemTemplate", slot);
			return list;
		}

		/// <summary>The key of an action: its name, and the picker that takes the next key pressed.</summary>
		static private InputCodePropertyControl InputCodeControl(Transform parent, TransmitterResources resources)
		{
			InputCodePropertyControl control = UI<InputCodePropertyControl>(parent, "Input");
			StandIn.Set(control, "m_Label", UI<TextMeshProUGUI>(control.transform, "Label"));
			StandIn.Set(control, "m_KeyText", UI<TextMeshProUGUI>(control.transform, "Key"));
			StandIn.Set(control, "m_TransmitterResources", resources);
			HotKeyPicker picker = UI<HotKeyPicker>(control.transform, "Picker");
			Toggle toggle = picker.GetOrAddComponent<Toggle>();
			// Unity's Toggle fades its graphic in only while it is on, so the pulse shows only
			// while the picker's toggle is on.
			toggle.graphic = UI<Image>(picker.transform, "Pulse");
			// the picker (its pulse filling it) behind the title and the key
			Fill(toggle.graphic.transform);
			// First sibling, so the label and key, made before the picker, draw over it.
			picker.transform.SetAsFirstSibling();
			StandIn.Set(picker, "m_Toggle", toggle);
			StandIn.Set(picker, "m_PulseGraphic", toggle.graphic);
			StandIn.Set(control, "m_KeyPicker", picker);
			return control;
		}

		static private ControllablePartListUI BuildControllableList(Transform parent)
		{
			// PartList makes the list together with its item template; LayOutControls finds them
			// under Parts/Part, and the lines below add the signal pieces to that template.
			ControllablePartListUI list = PartList<ControllablePartListUI, ControllableItem>(parent, 4, out ControllableItem item);
			StandIn.Set(item, "m_SelectedBackground", UI<Image>(item.transform, "Selected"));
			StandIn.Set(item, "m_SignalBar", UI<Image>(item.transform, "SignalBar"));
			Image iconBackground = UI<Image>(item.transform, "SignalIconBackground");
			StandIn.Set(item, "m_IconBackground", iconBackground);
			StandIn.Set(item, "m_SignalIcon", UI<Image>(iconBackground.transform, "SignalIcon"));
			return list;
		}

		static private SignalListUI BuildSignalList(Transform parent)
		{
			SignalListUI list = UI<SignalListUI>(parent, "SignalList");
			// The group stacks the signal rows; the template is a child of the list.
			list.gameObject.AddComponent<VerticalLayoutGroup>();
			SignalItem item = UI<SignalItem>(list.transform, "Signal");
			((RectTransform) item.transform).sizeDelta = new Vector2(180, 30);
			StandIn.Set(item, "m_Toggle", item.gameObject.AddComponent<Toggle>());
			StandIn.Set(item, "m_NameText", UI<TextMeshProUGUI>(item.transform, "Name"));
			StandIn.Set(item, "m_SelectedBackground", UI<Image>(item.transform, "Selected"));
			StandIn.Set(item, "m_Icon", UI<Image>(item.transform, "Icon"));
			StandIn.Set(list, "m_ItemTemplate", item);
			return list;
		}

		static private ControlPropertiesUI BuildControlProperties(Transform parent, TransmitterResources resources)
		{
			ControlPropertiesUI properties = UI<ControlPropertiesUI>(parent, "ActionProperties");
			Transform pool = UI<RectTransform>(properties.transform, "Pool");
			StandIn.Set(properties, "m_PoolRoot", pool);
			StandIn.Set(properties, "m_ControlRoot", UI<RectTransform>(properties.transform, "Controls"));
			StandIn.Set(properties, "m_DeleteButton", UI<Button>(properties.transform, "Delete"));

			PropertyInputField field = UI<PropertyInputField>(pool, "Field");
			((RectTransform) field.transform).sizeDelta = new Vector2(100, 40);
			StandIn.Set(field, "m_Label", UI<TextMeshProUGUI>(field.transform, "Label"));
			KeyboardField input = UI<KeyboardField>(field.transform, "Input");
			// The TMP_InputField goes on the same object as the KeyboardField that refers to it.
			StandIn.Set(input, "m_InputFieldTMP", input.gameObject.AddComponent<TMP_InputField>());
			StandIn.Set(field, "m_InputField", input);
			StandIn.Set(properties, "m_FieldTemplate", field);
			// A second key control, built by the same method as each slot's, kept in the pool
			// under the name Input; LayOutControls finds it as Pool/Input.
			StandIn.Set(properties, "m_KeyCodeControlTemplate", InputCodeControl(pool, resources));
			return properties;
		}

		/// <summary>
		/// Where the transmitter panel's pieces sit in it: the add button at its top left (its pop-up's categories hanging
		/// below it), the transmitters' pages beside it; below them the actions' slots (each: its key picker, its action with
		/// its options toggle, its add button), the parts and signals, and the action's properties with the delete button.
		/// The transmitter bar holds its left, centre and right groups along its length.
		/// </summary>
		static public void LayOutControls(Transform inPanel, Transform inBar)
		{
			Vector2 topLeft = new Vector2(0, 1), left = new Vector2(0, 0.5f), top = new Vector2(0.5f, 1), bottom = new Vector2(0.5f, 0);
			// Anchored top left and centred at (60, -25), 110 by 40, the add button spans 5 to 115
			// across and -5 to -45 down.
			Transform add = Place(inPanel.Find("AddTransmitter"), topLeft, new Vector2(60, -25), new Vector2(110, 40));
			Fill(add.Find("Open"));
			// Anchored at the button's bottom-left corner and centred 110 down with a height of
			// 220, the categories' top edge sits at the button's bottom, so the list hangs just
			// below it.
			Place(add.Find("Categories"), Vector2.zero, new Vector2(100, -110), new Vector2(200, 220));
			// Centred 335 from the left and 430 wide, the transmitter list spans 120 to 550, right
			// of the add button, which ends at 115.
			Transform transmitters = Place(inPanel.Find("Transmitters"), topLeft, new Vector2(335, -70), new Vector2(430, 140));
			Grid(Anchor((RectTransform) transmitters.Find("View"), Vector2.zero, Vector2.one, new Vector2(0, 40), Vector2.zero), new Vector2(130, 45), 0);
			Fill(transmitters.Find("Pages"));
			// Centred at (280, 180) from its bottom-left anchor, 560 by 360, the panel spans 0 to
			// 560 and 0 to 360.
			Transform transmitter = Place(inPanel.Find("Transmitter"), Vector2.zero, new Vector2(280, 180), new Vector2(560, 360));
			// Taking each position as a centre, the three columns tile the panel's 560: actions 0
			// to 280, signals 280 to 460 (centre 370, width 180), properties 460 to 560 (centre
			// 510, width 100).
			Transform actions = Place(transmitter.Find("Actions"), topLeft, new Vector2(140, -180), new Vector2(280, 360));
			// The pages stop 40 short of the top, which leaves room for Deselect, centred 20 down
			// and 36 high.
			Anchor((RectTransform) actions.Find("Pages"), Vector2.zero, Vector2.one, Vector2.zero, new Vector2(0, -40));
			Place(actions.Find("Deselect"), top, new Vector2(0, -20), new Vector2(200, 36));
			Transform slot = actions.Find("Slot");
			// a slot's key picker behind its title and key, its action's backgrounds behind its name and options toggle
			Place(slot.Find("Input"), left, new Vector2(45, 0), new Vector2(90, 28));
			Fill(slot.Find("Input/Picker"));
			// Label is centred at 22 and Key one 45 step later at 67, each 44 wide: 0 to 44 and 45
			// to 89 of the 90-wide input.
			Line(slot.Find("Input"), left, new Vector2(22, 0), new Vector2(45, 0), new Vector2(44, 28), "Label", "Key");
			Line(slot, left, new Vector2(162, 0), Vector2.zero, new Vector2(140, 28), "Action");
			Line(slot, left, new Vector2(258, 0), Vector2.zero, new Vector2(44, 28), "Add");
			Fill(slot.Find("Add/Text"));
			// Each background is moved to first in turn, so the final order is Background,
			// Selected, OptionsBackground, then the rest; Background draws lowest.
			foreach (string background in new[] { "OptionsBackground", "Selected", "Background" })
				Fill(slot.Find("Action/" + background)).SetAsFirstSibling();
			// The name is inset 30 on the right, the width of the options toggle placed at the
			// right edge (centred at -15, 30 wide).
			Anchor((RectTransform) slot.Find("Action/Name"), Vector2.zero, Vector2.one, new Vector2(6, 0), new Vector2(-30, 0));
			Place(slot.Find("Action/Options"), new Vector2(1, 0.5f), new Vector2(-15, 0), new Vector2(30, 28));
			Transform signals = Place(transmitter.Find("Signals"), topLeft, new Vector2(370, -180), new Vector2(180, 360));
			// The 360-high column splits in two: parts fill the top 180 and signals the bottom
			// 180.
			Place(signals.Find("Parts"), top, new Vector2(0, -90), new Vector2(180, 180));
			Place(signals.Find("SignalList"), bottom, new Vector2(0, 90), new Vector2(180, 180));
			// a part's and a signal's selection behind its row, a part's signal bar along its right edge and its signal's icon beside it, a signal's icon at its right
			Transform part = signals.Find("Parts/Part");
			Fill(part.Find("Selected")).SetAsFirstSibling();
			// The signal bar is 4 wide along the right edge; the icon background, centred at -19
			// and 30 wide, spans -34 to -4, just left of the bar.
			Anchor((RectTransform) part.Find("SignalBar"), new Vector2(1, 0), Vector2.one, new Vector2(-4, 0), Vector2.zero);
			Place(part.Find("SignalIconBackground"), new Vector2(1, 0.5f), new Vector2(-19, 0), new Vector2(30, 30));
			Fill(part.Find("SignalIconBackground/SignalIcon"));
			Transform signal = signals.Find("SignalList/Signal");
			Fill(signal.Find("Selected")).SetAsFirstSibling();
			Fill(signal.Find("Name"));
			Place(signal.Find("Icon"), new Vector2(1, 0.5f), new Vector2(-15, 0), new Vector2(30, 30));
			Transform properties = Place(transmitter.Find("ActionProperties"), topLeft, new Vector2(510, -180), new Vector2(100, 360));
			// Delete, centred 25 up and 40 high, spans 5 to 45; the controls area, 300 high from
			// the top of 360, ends at 60, clear of it.
			Place(properties.Find("Delete"), bottom, new Vector2(0, 25), new Vector2(90, 40));
			Place(properties.Find("Controls"), top, new Vector2(0, -150), new Vector2(100, 300)).gameObject.AddComponent<VerticalLayoutGroup>();
			Transform key = Place(properties.Find("Pool/Input"), top, Vector2.zero, new Vector2(100, 40));
			// Label is centred at -10 and Key at -30, each 20 high, so together they fill the
			// control's 40 height.
			Line(key, top, new Vector2(0, -10), new Vector2(0, -20), new Vector2(100, 20), "Label", "Key");
			Fill(key.Find("Picker"));
			Line(properties.Find("Pool/Field"), top, new Vector2(0, -10), new Vector2(0, -20), new Vector2(100, 20), "Label", "Input");

			// Left is centred 200 in and 380 wide (10 to 390); Right mirrors it from the right
			// edge; Center is 500 wide about the middle.
			Line(inBar, left, new Vector2(200, 0), Vector2.zero, new Vector2(380, 70), "Left");
			Line(inBar, new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero, new Vector2(500, 70), "Center");
			Line(inBar, new Vector2(1, 0.5f), new Vector2(-200, 0), Vector2.zero, new Vector2(380, 70), "Right");
		}

		#endregion // Controls tab


		/// <summary>
		/// The text component goes on the label's own object; the same helper makes the live list's
		/// keys and the transmitters' hot keys.
		/// </summary>
		static private HotKeyLabel Label(Transform parent, string name)
		{
			HotKeyLabel label = UI<HotKeyLabel>(parent, name);
			StandIn.Set(label, "m_TextTMP", label.gameObject.AddComponent<TextMeshProUGUI>());
			return label;
		}

	}
}
