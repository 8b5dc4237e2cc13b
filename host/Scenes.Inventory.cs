/*
 * Builds the desktop inventory's screen in code. Every piece is a new RectTransform object made by
 * UI<T>, its references are handed over by field name through StandIn.Set, and the LayOut methods
 * then anchor and size the pieces by finding them again by name, so a name changed in a builder
 * must change there too. BuildInventoryUI ties the parts and constructs pages, the badge nodes,
 * the tooltip and the paint tab to the desktop UI and the player's hand. The paint page reuses
 * builders for pickers, theme lists and items, and both inventory pages share the category,
 * filter, page and button builders. Popups and some pages start inactive.
 */
using System.Collections.Generic;
using Filament.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor.Host
{
	/// <summary>
	/// The inventory's part of the desktop screen (Scenes.Desktop.cs): the parts and constructs pages, the paint tab,
	/// the badge nodes and the tooltip.
	/// </summary>
	static public partial class Scenes
	{
		/// <summary>
		/// The desktop screen's inventory: the badge nodes, the parts tab, and the tooltip the mouse hand opens.
		/// </summary>
		static public void BuildInventoryUI(DesktopPlayer player)
		{
			DesktopUI ui = player.UI;
			// Each builder parents its piece under the desktop UI's transform, and its result goes
			// to the UI by field name.
			StandIn.Set(ui, "m_BadgeNodeManager", BuildBadgeNodeManager(ui.transform));
			StandIn.Set(ui, "m_PartsUI", BuildPartsUI(ui.transform, PlatformMode.Desktop));
			StandIn.Set(ui, "m_ConstructsUI", BuildConstructsUI(ui.transform, PlatformMode.Desktop));
			// The tooltip belongs to the player's hand, not the UI, though it is parented under
			// the UI's transform.
			StandIn.Set(player.hand, "m_TooltipUI", BuildTooltipUI(ui.transform, PlatformMode.Desktop));
			BuildPaintTab(ui.transform);
			// Runs last, once both pages are built and handed to the UI; the paint tab is not
			// passed, so it stays usable in live mode.
			OffWhileLive(ui.partsUI, ui.constructsUI);
		}

		/// <summary>Live, no part is taken from a player's inventories (the desktop screen's, the tablet's pages): their controls are off and let the pointer through until back in edit mode.</summary>
		static private void OffWhileLive(params Component[] inInventories)
		{
			foreach (Component inventory in inInventories)
			{
				// One CanvasGroup per inventory: its interactable and blocksRaycasts decide
				// whether the page's controls take input and whether they catch the pointer.
				CanvasGroup group = inventory.gameObject.AddComponent<CanvasGroup>();
				LiveModeChanged live = inventory.gameObject.AddComponent<LiveModeChanged>();
				foreach (string property in new[] { "set_interactable", "set_blocksRaycasts" })
				{
					// CreateDelegate binds the named property setter on this very group, so the
					// listener's target is the CanvasGroup itself; a misspelt name makes
					// CreateDelegate throw.
					UnityEngine.Events.UnityAction<bool> set = (UnityEngine.Events.UnityAction<bool>) System.Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction<bool>), group, property);
					// Worked: two setters, each given false on onLiveMode and true on onEditMode,
					// make four persistent listeners per inventory, eight for the two pages.
					StandIn.AddPersistentListener(live.onLiveMode, set, false);
					StandIn.AddPersistentListener(live.onEditMode, set, true);
				}
			}
		}

		#region Paint

		/// <summary>The desktop screen's paint tab (closed): its page, and the PaintTabUI that opens it on a paint undo.</summary>
		static public PaintTabUI BuildPaintTab(Transform parent)
		{
			PaintTabUI tab = UI<PaintTabUI>(parent, "PaintTab");
			// The page is built inside the tab's own object; the popups it creates there then get
			// the desktop platform mode, with true so that inactive pickers are found too.
			StandIn.Set(tab, "m_PaintThemeUIPanel", BuildPaintPage(tab.transform));
			// on the desktop a press of the mouse outside a picker closes it
			foreach (PopUp popup in tab.GetComponentsInChildren<PopUp>(true))
				StandIn.Set(popup, "m_PlatformMode", PlatformMode.Desktop);
			return tab;
		}

		/// <summary>
		/// A paint tab's page (closed): the paint theme panel and the paint tool's mode bar, with their pickers.
		/// </summary>
		static public PaintThemeUI BuildPaintPage(Transform tab)
		{
			// Deactivating the tab first means nothing added below it wakes until it is opened:
			// Unity holds back Awake in an inactive hierarchy, so every reference is wired before
			// any component runs.
			tab.gameObject.SetActive(false);
			ColorPalettePickerUI palette = BuildPalette(tab.transform);
			ThemeTexturePickerUI textures = BuildTexturePicker(tab.transform);
			// BuildThemePicker moves this library into the load picker; each button picker gets a
			// library of its own.
			PaintSavedThemeLibraryUI library = BuildThemeLibrary(tab.transform);
			ThemePickerUI picker = BuildThemePicker(tab.transform, "ThemePicker", library);
			// the load theme picker closes on the theme it loads
			StandIn.Set(picker, "m_CloseOnThemeSelect", true);

			PaintThemeUI themes = UI<PaintThemeUI>(tab.transform, "Themes");
			// The theme list is the panel's only theme item so far, so GroupThemes groups just its
			// template.
			StandIn.Set(themes, "m_ThemeListUI", ThemeList(themes.transform, "ThemeList"));
			GroupThemes(tab, themes.transform);
			StandIn.Set(themes, "m_ThemePresetPickerUI", picker);
			StandIn.Set(themes, "m_SavedThemeLibraryUI", library);
			StandIn.Set(themes, "m_ColorPalletePicker", palette);
			StandIn.Set(themes, "m_TexturePickerUI", textures);
			StandIn.Set(themes, "m_ThemeOptionsPanel", UI<RectTransform>(themes.transform, "Options").gameObject);
			StandIn.Set(themes, "m_ThemeNameInputField", Field(themes.transform, "Name", Keyboard.Mode.Standard));
			// Worked: NewTheme makes a Button object named NewTheme, set as m_NewThemeButton; each
			// name must match a field of the panel.
			foreach (string button in new[] { "NewTheme", "EditThemeName", "DuplicateTheme", "SaveTheme", "ResetTheme", "DeleteTheme", "ApplyThemeToSelection", "RemoveThemesFromPartSelection" })
				StandIn.Set(themes, "m_" + button + "Button", UI<Button>(themes.transform, button));
			StandIn.Set(themes, "m_SelectPartsWithTheme", UI<Button>(themes.transform, "SelectPartsWithTheme"));
			Toggle loadTheme = UI<Toggle>(themes.transform, "LoadTheme");
			StandIn.Set(themes, "m_LoadThemeButton", loadTheme);
			// the theme picker's toggle: a press on it is not outside the picker, the toggle itself closes it
			StandIn.Set(picker.GetComponent<PopUp>(), "m_ControlToggle", loadTheme);
			StandIn.Set(themes, "m_ApplyCosmeticsToggle", UI<Toggle>(themes.transform, "ApplyCosmetics"));
			// Worked: Primary makes a ColorPickerButton named PrimaryColor, set as
			// m_PrimaryColorToggle.
			foreach (string slot in new[] { "Primary", "Secondary", "Tertiary", "Rods", "Mechanical" })
				StandIn.Set(themes, "m_" + slot + "ColorToggle", ColorButton(themes.transform, slot + "Color"));
			StandIn.Set(themes, "m_TexturePickerToggle", TextureButton(themes.transform));
			StandIn.Set(themes, "m_NewThemeItemString", new I2.Loc.LocalizedString("paint/new_theme"));
			StandIn.Set(themes, "m_DeleteRobotThemeMessage", new I2.Loc.LocalizedString("paint/delete_theme"));
			StandIn.Set(themes, "m_DeleteRobotThemeInUseWarningMsg", new I2.Loc.LocalizedString("paint/delete_theme_in_use"));

			PaintModeUI modes = UI<PaintModeUI>(tab.transform, "PaintModes");
			EventToggleGroup group = modes.gameObject.AddComponent<EventToggleGroup>();
			Toggle[] toggles = new Toggle[4];
			string[] modeNames = { "PaintRoller", "VertexFill", "VertexBrush", "TextureBrush" };
			// toggles and modeNames must stay the same length: the loop runs to toggles.Length and
			// indexes modeNames with it, and the same array then becomes the group's toggles.
			for (int i = 0; i < toggles.Length; i++)
			{
				toggles[i] = UI<Toggle>(modes.transform, modeNames[i]);
				StandIn.Set(modes, "m_" + modeNames[i] + "Button", toggles[i]);
			}
			StandIn.Set(group, "m_Toggles", toggles);
			StandIn.Set(modes, "m_ToggleGroup", group);
			StandIn.Set(modes, "m_ColorPalettePickerUI", palette);
			StandIn.Set(modes, "m_ColorPickerToolItem", UI<RectTransform>(modes.transform, "ColorItem").gameObject);
			StandIn.Set(modes, "m_ColorPickerButton", ColorButton(modes.transform, "Color"));
			StandIn.Set(modes, "m_ThemePickerToolItem", UI<RectTransform>(modes.transform, "ThemeItem").gameObject);
			// The mode's Theme button is made before its picker; ButtonThemePicker parents that
			// picker under the tab, not the mode bar, where LayOutPaintPage finds it by name.
			ThemePickerButton themeButton = ThemeButton(modes.transform);
			StandIn.Set(modes, "m_ThemePickerUI", ButtonThemePicker(tab.transform, "RollerThemePicker"));
			StandIn.Set(modes, "m_ThemePickerButton", themeButton);
			StandIn.Set(modes, "m_TexturePickerUI", textures);
			StandIn.Set(modes, "m_TexturePickerToolItem", UI<RectTransform>(modes.transform, "TextureItem").gameObject);
			StandIn.Set(modes, "m_TexturePickerButton", TextureButton(modes.transform));
			StandIn.Set(modes, "m_HotbarToolIcon", UI<Image>(modes.transform, "ToolIcon"));

			// The spawn theme gets its own button and picker, so the page holds three theme
			// pickers and three libraries in all.
			ThemeSpawnPartUI spawnTheme = UI<ThemeSpawnPartUI>(tab.transform, "SpawnTheme");
			ThemePickerButton spawnButton = ThemeButton(spawnTheme.transform);
			StandIn.Set(spawnTheme, "m_ThemePickerUI", ButtonThemePicker(tab.transform, "SpawnThemePicker"));
			StandIn.Set(spawnTheme, "m_ThemePickerButton", spawnButton);
			BuildWeightMaterials(tab.transform);
			// Layout runs last because it finds every piece by name; Transform.Find returns null
			// for a name not built above.
			LayOutPaintPage(tab.transform);
			// Returns the theme panel, not the tab, for the tab's m_PaintThemeUIPanel.
			return themes;
		}

		/// <summary>
		/// Where the paint page's pieces sit: the theme list at the top, the theme's buttons in a grid below it, then the paint
		/// modes, the spawn theme and the weight materials in grids (a button's preview inside it, letting the pointer through to
		/// it); the pickers pop up over the page, the eyedropper's
		/// blocker covers the screen.
		/// </summary>
		static private void LayOutPaintPage(Transform inTab)
		{
			// Pieces hang from the tab's top centre; cell is the 90 by 40 button size shared by
			// the grids.
			Vector2 top = new Vector2(0.5f, 1), cell = new Vector2(90, 40);
			Transform themes = Place(inTab.Find("Themes"), top, new Vector2(0, -200), new Vector2(380, 380));
			// ignoreLayout keeps the grid added next from placing the list; the grid's 124 of top
			// padding then starts the buttons below the 110-high list set 60 down.
			Place(themes.Find("ThemeList"), top, new Vector2(0, -60), new Vector2(380, 110)).gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
			Grid(themes, cell, 4).padding = new RectOffset(0, 0, 124, 0);
			// Worked: the sections sit at 200, 470, 570 and 700 below the tab's top, each 380
			// wide.
			Grid(Place(inTab.Find("PaintModes"), top, new Vector2(0, -470), new Vector2(380, 140)), cell, 4);
			Line(Place(inTab.Find("SpawnTheme"), top, new Vector2(0, -570), new Vector2(380, 44)), new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero, new Vector2(200, 40), "Theme");
			Grid(Place(inTab.Find("WeightMaterials"), top, new Vector2(0, -700), new Vector2(380, 200)), cell, 4);
			// a button's preview item shows what it picked, inside it: the press goes to the button
			foreach (Transform button in new[] { inTab.Find("Themes/Texture"), inTab.Find("PaintModes/Theme"), inTab.Find("PaintModes/Texture"), inTab.Find("SpawnTheme/Theme") })
				Fill(button.Find("Preview")).gameObject.AddComponent<Image>().raycastTarget = false;

			// the pickers open from the corner of the button that opens them (their top left there), drawn over the page
			Vector2 beside = new Vector2(1, 0.5f), popup = new Vector2(360, 400);
			foreach (string popupName in new[] { "Palette", "TexturePicker", "ThemePicker", "RollerThemePicker", "SpawnThemePicker" })
			{
				((RectTransform) inTab.Find(popupName)).pivot = new Vector2(0, 1);
				// A top-left pivot means each popup's position, set below, is its top left corner;
				// SetAsLastSibling makes it the tab's last child.
				inTab.Find(popupName).SetAsLastSibling();
			}
			// Each popup is anchored at the tab's right middle, shifted 190 right and sized 360 by
			// 400.
			Transform palette = Place(inTab.Find("Palette"), beside, new Vector2(190, 0), popup);
			Grid(Place(palette.Find("Colors"), top, new Vector2(0, -50), new Vector2(340, 80)), new Vector2(50, 36), 4);
			Line(palette, top, new Vector2(-110, -120), new Vector2(110, 0), cell, "Reset", "EyedropperButton");
			Transform advanced = Place(palette.Find("Advanced"), top, new Vector2(0, -280), new Vector2(340, 220));
			Line(advanced, top, new Vector2(-90, -40), new Vector2(180, 0), new Vector2(160, 60), "Picker", "Eyedropper");
			// the blocker is three screens wide and high: wherever the palette opens, it covers the screen
			RectTransform blocker = (RectTransform) palette.Find("VertexEyedropper/InputBlocker");
			// Worked on a 1920 by 1080 screen: the blocker is 5760 by 3240, centred at (960,540),
			// reaching 1920 past each side and 1080 past the top and bottom. The size is taken
			// from Screen when this runs.
			blocker.sizeDelta = new Vector2(Screen.width, Screen.height) * 3;
			blocker.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0);
			// The texture list fills its popup and lays the textures out in 80 by 80 cells, four
			// across.
			Grid(Fill(Place(inTab.Find("TexturePicker"), beside, new Vector2(190, 0), popup).Find("Textures"), 10), new Vector2(80, 80), 4);
			foreach (string pickerName in new[] { "ThemePicker", "RollerThemePicker", "SpawnThemePicker" })
			{
				Transform picker = Place(inTab.Find(pickerName), beside, new Vector2(190, 0), popup);
				// In each picker the built-in list, the robot list and the library step down the
				// popup, each 340 by 120.
				Line(picker, top, new Vector2(0, -60), new Vector2(0, -130), new Vector2(340, 120), "BuiltIn", "Robot", "ThemeLibrary");
				Transform library = picker.Find("ThemeLibrary");
				// The library's search field and its clear button share a row, and the saved
				// themes sit below at 80 down.
				Line(library, top, new Vector2(-50, -20), Vector2.zero, new Vector2(240, 36), "Search");
				Line(library, top, new Vector2(120, -20), Vector2.zero, new Vector2(80, 36), "ClearSearch");
				Place(library.Find("SavedThemes"), top, new Vector2(0, -80), new Vector2(340, 80));
			}
		}

		/// <summary>
		/// The weight-material picker: an item for each built-in material (light, medium, heavy) and one for the first
		/// custom one; the picked material's options (pattern, mass multiplier) and its buttons.
		/// </summary>
		static private WeightMaterialUI BuildWeightMaterials(Transform parent)
		{
			WeightMaterialUI materials = UI<WeightMaterialUI>(parent, "WeightMaterials");
			foreach (string item in new[] { "Light", "Medium", "Heavy", "FirstCustom" })
			{
				WeightMaterialItem wm = UI<WeightMaterialItem>(materials.transform, item);
				StandIn.Set(wm, "m_Toggle", wm.gameObject.AddComponent<Toggle>());
				StandIn.Set(wm, "m_PatternImage", UI<RawImage>(wm.transform, "Pattern"));
				StandIn.Set(wm, "m_NameText", UI<TextMeshProUGUI>(wm.transform, "Name"));
				// Worked: Light is set as m_LightMaterial, Heavy as m_HeavyMaterial, while
				// FirstCustom alone is set as m_FirstCustomItem.
				StandIn.Set(materials, item == "FirstCustom" ? "m_FirstCustomItem" : "m_" + item + "Material", wm);
			}
			StandIn.Set(materials, "m_PatternPreviewImage", UI<RawImage>(materials.transform, "Pattern"));
			StandIn.Set(materials, "m_MassMultiplierText", UI<TMP_InputField>(materials.transform, "MassMultiplier"));
			// Worked: NewMaterial is set as m_NewMaterialButton.
			foreach (string button in new[] { "NewMaterial", "ApplyToSelection", "DeleteMaterial", "SelectPartsWithMaterial" })
				StandIn.Set(materials, "m_" + button + "Button", UI<Button>(materials.transform, button));
			return materials;
		}

		/// <summary>
		/// The colour palette popup: a few colours, a reset button, the advanced picker and the vertex colour eyedropper.
		/// </summary>
		static private ColorPalettePickerUI BuildPalette(Transform parent)
		{
			ColorPalettePickerUI palette = UI<ColorPalettePickerUI>(parent, "Palette");
			// The palette is a PopUp and starts closed.
			palette.gameObject.AddComponent<PopUp>();
			palette.gameObject.SetActive(false);
			StandIn.Set(palette, "m_CurrentColorImage", UI<Image>(palette.transform, "Current"));
			RectTransform colors = UI<RectTransform>(palette.transform, "Colors");
			Color[] swatches = { Color.red, Color.green, Color.blue, Color.yellow, Color.white, Color.black };
			PaletteColorButton[] buttons = new PaletteColorButton[swatches.Length];
			for (int i = 0; i < swatches.Length; i++)
			{
				// Each swatch's object is named by ColorUtility's RGB hex, so red becomes FF0000,
				// and its Image is tinted to the swatch.
				buttons[i] = UI<PaletteColorButton>(colors, ColorUtility.ToHtmlStringRGB(swatches[i]));
				buttons[i].GetComponent<Image>().color = swatches[i];
			}
			StandIn.Set(palette, "m_ColorButtons", buttons);
			StandIn.Set(palette, "m_ResetColorButton", UI<Button>(palette.transform, "Reset"));
			StandIn.Set(palette, "m_ResetButtonCircle", UI<RectTransform>(palette.transform, "ResetCircle"));
			StandIn.Set(palette, "m_CurrentSelected", UI<RectTransform>(palette.transform, "Selected").gameObject);
			// The advanced popup starts closed inside the palette.
			PopUp advanced = UI<PopUp>(palette.transform, "Advanced");
			advanced.gameObject.SetActive(false);
			StandIn.Set(palette, "m_AdvancedPopup", advanced);
			// One advanced picker is shared: the vertex eyedropper below gets it as m_Picker too.
			AdvancedColorPicker.ColorPicker picker = UI<AdvancedColorPicker.ColorPicker>(advanced.transform, "Picker");
			StandIn.Set(palette, "m_AdvColorPicker", picker);
			StandIn.Set(palette, "m_AdvColorEyedropper", UI<AdvancedColorPicker.ColorEyedropper>(advanced.transform, "Eyedropper"));
			StandIn.Set(palette, "m_EyeDropperButton", UI<Button>(palette.transform, "EyedropperButton"));

			VertexColorEyedropper eyedropper = UI<VertexColorEyedropper>(palette.transform, "VertexEyedropper");
			StandIn.Set(eyedropper, "m_Picker", picker);
			Button blocker = UI<Button>(eyedropper.transform, "InputBlocker");
			// The input blocker starts inactive; LayOutPaintPage later sizes it to cover the
			// screen.
			blocker.gameObject.SetActive(false);
			StandIn.Set(eyedropper, "m_InputBlocker", blocker);
			RectTransform preview = UI<RectTransform>(eyedropper.transform, "Preview");
			StandIn.Set(eyedropper, "m_PreviewImageContainer", preview);
			StandIn.Set(eyedropper, "m_PreviewImage", UI<Image>(preview, "Color"));
			StandIn.Set(eyedropper, "m_DebugText", UI<TextMeshProUGUI>(eyedropper.transform, "Debug"));
			StandIn.Set(palette, "m_VertexColorEyedropper", eyedropper);
			return palette;
		}

		/// <summary>
		/// A colour button: the Toggle is added to its object, and its Preview image is handed to
		/// it.
		/// </summary>
		static private ColorPickerButton ColorButton(Transform parent, string name)
		{
			ColorPickerButton button = UI<ColorPickerButton>(parent, name);
			button.gameObject.AddComponent<Toggle>();
			StandIn.Set(button, "m_ColorPreviewImage", UI<Image>(button.transform, "Preview"));
			return button;
		}

		/// <summary>
		/// The texture picker popup, starting closed: its list lays its items out in a grid, copied
		/// from a Texture item template.
		/// </summary>
		static private ThemeTexturePickerUI BuildTexturePicker(Transform parent)
		{
			ThemeTexturePickerUI picker = UI<ThemeTexturePickerUI>(parent, "TexturePicker");
			picker.gameObject.AddComponent<PopUp>();
			picker.gameObject.SetActive(false);
			ThemeTextureListUI list = UI<ThemeTextureListUI>(picker.transform, "Textures");
			list.gameObject.AddComponent<GridLayoutGroup>();
			StandIn.Set(list, "m_ItemTemplate", TextureItem(list.transform, "Texture"));
			StandIn.Set(picker, "m_ThemeTexListUI", list);
			return picker;
		}

		/// <summary>
		/// A texture item, a toggle and a raw image for its pattern, used both as a list's template
		/// and as a button's preview.
		/// </summary>
		static private ThemeTextureItem TextureItem(Transform parent, string name)
		{
			ThemeTextureItem item = UI<ThemeTextureItem>(parent, name);
			StandIn.Set(item, "m_Toggle", item.gameObject.AddComponent<Toggle>());
			StandIn.Set(item, "m_PatternImage", UI<RawImage>(item.transform, "Pattern"));
			return item;
		}

		/// <summary>
		/// The button is always named Texture, the name LayOutPaintPage finds under Themes and
		/// PaintModes.
		/// </summary>
		static private TexturePickerButton TextureButton(Transform parent)
		{
			TexturePickerButton button = UI<TexturePickerButton>(parent, "Texture");
			StandIn.Set(button, "m_Toggle", button.gameObject.AddComponent<Toggle>());
			StandIn.Set(button, "m_PreviewItem", TextureItem(button.transform, "Preview"));
			return button;
		}

		static private ThemeListUI ThemeList(Transform parent, string name, bool deletable = false)
		{
			ThemeListUI list = UI<ThemeListUI>(parent, name);
			// a scroll view, the wheel a row at a time, that shows its rows inside it only
			ScrollRect scroll = list.gameObject.AddComponent<ScrollRect>();
			// 30 matches the 30-unit height given to the template row below.
			StandIn.Set(scroll, "m_ScrollSensitivity", 30f);
			// RectMask2D clips any row scrolled outside the list's rect.
			list.gameObject.AddComponent<RectMask2D>();
			PaintThemeItem template = ThemeItem(ScrollRows(scroll, "Rows"), "Theme", deletable);
			((RectTransform) template.transform).sizeDelta = new Vector2(340, 30);
			StandIn.Set(list, "m_ItemTemplate", template);
			return list;
		}

		/// <summary>A vertical scroll view's content: its rows, laid out down from its top, as tall as they are.</summary>
		static private RectTransform ScrollRows(ScrollRect scroll, string name)
		{
			RectTransform rows = UI<RectTransform>(scroll.transform, name);
			// A top pivot means the rows grow downward as the fitter makes them taller.
			rows.pivot = new Vector2(0.5f, 1);
			// Anchored across the top, (0,1) to (1,1): the width follows the scroll view, and the
			// height comes from the fitter below.
			Anchor(rows, Vector2.up, Vector2.one, Vector2.zero, Vector2.zero);
			rows.gameObject.AddComponent<VerticalLayoutGroup>();
			rows.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
			scroll.content = rows;
			scroll.horizontal = false;
			return rows;
		}

		/// <summary>
		/// A theme's item: toggle, name over its left half and its five colours in a row across its right half; a deletable
		/// one (a saved theme's) ends in its delete button, after its colours.
		/// </summary>
		static private PaintThemeItem ThemeItem(Transform parent, string name, bool deletable = false)
		{
			PaintThemeItem item = UI<PaintThemeItem>(parent, name);
			// its frame behind the rest, lit while it is the one selected
			Toggle toggle = item.gameObject.AddComponent<Toggle>();
			toggle.graphic = UI<Image>(item.transform, "Selected");
			Fill(toggle.graphic.transform).SetAsFirstSibling();
			StandIn.Set(item, "m_NameText", UI<TextMeshProUGUI>(item.transform, "Name"));
			Image[] colors = new Image[5];
			// Worked: a plain item has step (1-0.5)/5 = 0.1, colours from 0.5-0.6 up to 0.9-1.0; a
			// deletable one has (0.9-0.5)/5 = 0.08, its last colour ending at 0.9 so 0.9 to 1.0 is
			// left for the delete button.
			float step = ((deletable ? 0.9f : 1) - 0.5f) / colors.Length;
			for (int i = 0; i < colors.Length; i++)
			{
				colors[i] = UI<Image>(item.transform, "Color" + (i + 1));
				// The colours take the middle 60 percent of the item's height, 0.2 to 0.8.
				Anchor(colors[i].rectTransform, new Vector2(0.5f + step * i, 0.2f), new Vector2(0.5f + step * (i + 1), 0.8f), Vector2.zero, Vector2.zero);
			}
			// The name is found again by name and anchored over the left half, 0 to 0.5.
			Anchor((RectTransform) item.transform.Find("Name"), Vector2.zero, new Vector2(0.5f, 1), Vector2.zero, Vector2.zero);
			StandIn.Set(item, "m_ColorImages", colors);
			if (deletable)
			{
				Image icon = UI<Image>(item.transform, "DeleteTheme");
				Button delete = icon.gameObject.AddComponent<Button>();
				delete.targetGraphic = icon;
				Anchor(icon.rectTransform, new Vector2(0.9f, 0), Vector2.one, Vector2.zero, Vector2.zero);
				StandIn.Set(item, "m_DeleteThemeButton", delete);
			}
			return item;
		}

		/// <summary>
		/// One theme selected among the theme items of the panel's lists, a click on the selected one keeping it (its list told
		/// again), as the editor groups their toggles; the group on the page, awake before the panel first shows: one that starts
		/// with none of its toggles on turns on its first, which would pick that theme.
		/// </summary>
		static private void GroupThemes(Transform page, Transform panel)
		{
			ToggleGroup group = page.gameObject.AddComponent<ToggleGroup>();
			// true reaches items under the inactive tab and pickers; only PaintThemeItems under
			// panel are touched.
			foreach (PaintThemeItem theme in panel.GetComponentsInChildren<PaintThemeItem>(true))
				theme.GetComponent<Toggle>().group = group;
		}

		/// <summary>
		/// A saved-theme library: a deletable theme list, a text for when none are saved, a search
		/// field with its clear button, and its localized prompts.
		/// </summary>
		static private PaintSavedThemeLibraryUI BuildThemeLibrary(Transform parent)
		{
			PaintSavedThemeLibraryUI library = UI<PaintSavedThemeLibraryUI>(parent, "ThemeLibrary");
			StandIn.Set(library, "m_ThemeListUI", ThemeList(library.transform, "SavedThemes", true));
			StandIn.Set(library, "m_NoSavedThemesText", UI<TextMeshProUGUI>(library.transform, "NoSavedThemes"));
			StandIn.Set(library, "m_SearchNameField", Field(library.transform, "Search", Keyboard.Mode.Standard));
			StandIn.Set(library, "m_ClearSearchButton", UI<Button>(library.transform, "ClearSearch"));
			StandIn.Set(library, "m_TrashThemeMessage", new I2.Loc.LocalizedString("paint/delete_saved_theme"));
			StandIn.Set(library, "m_OverwriteMessage", new I2.Loc.LocalizedString("paint/overwrite_theme"));
			StandIn.Set(library, "m_SaveAsPresetMessage", new I2.Loc.LocalizedString("paint/save_theme"));
			StandIn.Set(library, "m_RecommendedThemeName", new I2.Loc.LocalizedString("paint/new_theme"));
			return library;
		}

		/// <summary>A theme picker popup: the built-in themes, the robot's themes and the saved theme library.</summary>
		static private ThemePickerUI BuildThemePicker(Transform parent, string name, PaintSavedThemeLibraryUI library)
		{
			ThemePickerUI picker = UI<ThemePickerUI>(parent, name);
			picker.gameObject.AddComponent<PopUp>();
			picker.gameObject.SetActive(false);
			StandIn.Set(picker, "m_BuiltInColorThemesUI", ThemeList(picker.transform, "BuiltIn"));
			StandIn.Set(picker, "m_RobotThemesUI", ThemeList(picker.transform, "Robot"));
			// worldPositionStays false keeps the library's local layout when it moves under the
			// picker.
			library.transform.SetParent(picker.transform, false);
			StandIn.Set(picker, "m_LibraryUI", library);
			// Grouping runs after the library moves in, so its saved-theme template is grouped
			// along with the built-in and robot templates.
			GroupThemes(parent, picker.transform);
			// kept open while the library's questions are asked
			StandIn.Set(library, "m_Popup", picker.GetComponent<PopUp>());
			return picker;
		}

		/// <summary>
		/// A Theme button's own picker (a paint mode's or the spawn theme's), with a library of its own. Opened on the button's
		/// theme, it selects it and stays open (m_CloseOnThemeSelect off), after a pick too. Its PopUp has no control toggle: the
		/// button's toggle turned off does not close the picker, so a press on the button closes it as any press outside does,
		/// and the button's click then opens it again, its toggle on while it is open.
		/// </summary>
		static private ThemePickerUI ButtonThemePicker(Transform parent, string name)
		{
			// The library is built under parent and then moved into the new picker by
			// BuildThemePicker.
			return BuildThemePicker(parent, name, BuildThemeLibrary(parent));
		}

		/// <summary>A Theme button, its toggle showing the theme it picked in its preview.</summary>
		static private ThemePickerButton ThemeButton(Transform parent)
		{
			// Always named Theme, the name LayOutPaintPage finds under PaintModes and SpawnTheme.
			ThemePickerButton button = UI<ThemePickerButton>(parent, "Theme");
			button.gameObject.AddComponent<Toggle>();
			// Its preview is a full theme item with no delete button.
			StandIn.Set(button, "m_PreviewItem", ThemeItem(button.transform, "Preview"));
			return button;
		}

		/// <summary>The confirmation panel of the paint themes (ConfirmPanelGetter.currentPaintThemePanel).</summary>
		static private PaintThemeConfirmationPanel PaintThemePanel(Transform parent)
		{
			PaintThemeConfirmationPanel panel = UI<PaintThemeConfirmationPanel>(parent, "PaintThemePanel");
			// Worked: GreenConfirm is set as m_GreenConfirmButton.
			foreach (string button in new[] { "GreenConfirm", "RedConfirm", "Cancel" })
				StandIn.Set(panel, "m_" + button + "Button", UI<Button>(panel.transform, button));
			// the single theme's box in the main content, the new and old ones in the overwrite content, which the panel shows one at a time
			RectTransform main = UI<RectTransform>(panel.transform, "Main");
			RectTransform overwrite = UI<RectTransform>(panel.transform, "Overwrite");
			StandIn.Set(panel, "m_MainContentObject", main.gameObject);
			StandIn.Set(panel, "m_OverwriteContentObject", overwrite.gameObject);
			StandIn.Set(panel, "m_PaintThemeDisplay", ThemeItem(main, "Theme"));
			StandIn.Set(panel, "m_PaintThemeDisplayOverwriteNew", ThemeItem(overwrite, "NewTheme"));
			StandIn.Set(panel, "m_PaintThemeDisplayOverwriteOld", ThemeItem(overwrite, "OldTheme"));
			// the question and the theme's name belong to the main content, which the overwrite question hides, the other texts to the panel, which clears them
			foreach (string text in new[] { "PaintThemeTitle", "PaintMessageText", "TopText", "HelperText", "GreenButtonText", "RedButtonText" })
				StandIn.Set(panel, "m_" + text, UI<TextMeshProUGUI>(text == "TopText" || text == "PaintThemeTitle" ? main : panel.transform, text));
			StandIn.Set(panel, "m_SaveLabel", new I2.Loc.LocalizedString("paint/save"));
			StandIn.Set(panel, "m_OverwriteLabel", new I2.Loc.LocalizedString("paint/overwrite"));
			StandIn.Set(panel, "m_ConfirmLabel", new I2.Loc.LocalizedString("paint/confirm"));
			StandIn.Set(panel, "m_DeleteLabel", new I2.Loc.LocalizedString("paint/delete"));
			// the themes shown side by side over the buttons, letting the pointer through
			Dialog(panel.transform, "Cancel", "RedConfirm", "GreenConfirm");
			// Both contents fill the panel, so whichever one shows covers it.
			Fill(main);
			Fill(overwrite);
			// Left to right: the old theme, the single theme, then the new theme; the single box
			// sits between the two that are shown for an overwrite.
			string[] themes = { "Overwrite/OldTheme", "Main/Theme", "Overwrite/NewTheme" };
			Line(panel.transform, new Vector2(0.5f, 1), new Vector2(-200, -130), new Vector2(200, 0), new Vector2(180, 60), themes);
			foreach (string theme in themes)
				panel.transform.Find(theme).gameObject.AddComponent<Image>().raycastTarget = false;
			// the question at the top, the theme's name over its box and the message under it, the helper text where a box would be, each button's label on it
			Line(main, new Vector2(0.5f, 1), new Vector2(0, -40), new Vector2(0, -35), new Vector2(600, 34), "TopText", "PaintThemeTitle");
			Line(panel.transform, new Vector2(0.5f, 1), new Vector2(0, -130), new Vector2(0, -55), new Vector2(600, 40), "HelperText", "PaintMessageText");
			Line(panel.transform, new Vector2(0.5f, 0), new Vector2(0, 50), new Vector2(200, 0), new Vector2(180, 60), "RedButtonText", "GreenButtonText");
			return panel;
		}

		#endregion // Paint

		/// <summary>
		/// The tooltip: title, description, warning, and an asset's stats (mass, size, cost, power), tags, 3D icon and guide;
		/// it lets the pointer through to what it covers.
		/// </summary>
		static public TooltipUI BuildTooltipUI(Transform parent, PlatformMode platform)
		{
			TooltipUI tooltip = UI<TooltipUI>(parent, "Tooltip");
			// blocksRaycasts false on the group lets presses through every child of the tooltip.
			tooltip.gameObject.AddComponent<CanvasGroup>().blocksRaycasts = false;
			StandIn.Set(tooltip, "m_PlatformMode", platform);
			RectTransform holder = UI<RectTransform>(tooltip.transform, "Holder");
			StandIn.Set(tooltip, "m_Holder", holder);
			StandIn.Set(tooltip, "m_TitleText", UI<TextMeshProUGUI>(holder, "Title"));
			StandIn.Set(tooltip, "m_DescriptionText", UI<TextMeshProUGUI>(holder, "Description"));
			RectTransform warning = UI<RectTransform>(holder, "Warning");
			StandIn.Set(tooltip, "m_WarningHolder", warning.gameObject);
			StandIn.Set(tooltip, "m_WarningText", UI<TextMeshProUGUI>(warning, "Text"));

			RectTransform stats = UI<RectTransform>(holder, "Stats");
			StandIn.Set(tooltip, "m_StatsHolder", stats.gameObject);
			foreach (string stat in new[] { "Mass", "Size", "Cost", "Power" })
				StandIn.Set(tooltip, "m_" + stat + "Text", UI<TextMeshProUGUI>(UI<RectTransform>(stats, stat), "Value"));
			// The cost per unit is a text directly under the stats, not a cell with a Value child.
			TextMeshProUGUI costPerUnit = UI<TextMeshProUGUI>(stats, "CostPerUnit");
			StandIn.Set(tooltip, "m_CostPerUnitText", costPerUnit);
			StandIn.Set(tooltip, "m_CostPerUnitFormatStr", new I2.Loc.LocalizedString("inventory/cost_per_unit"));
			Animator costPerUnitAnimator = stats.gameObject.AddComponent<Animator>();
			StandIn.Set(tooltip, "m_CostPerUnitAnimator", costPerUnitAnimator);
			// its states show the cost per unit while the tooltip's bool is set
			StandIn.AnimateActive(costPerUnitAnimator, "CostPerUnit", costPerUnit.gameObject);
			StandIn.Set(tooltip, "m_IconHolder", UI<RectTransform>(holder, "Icon"));

			TooltipGuideUI guide = UI<TooltipGuideUI>(holder, "Guide");
			StandIn.Set(guide, "m_Mount", guide.transform);
			StandIn.Set(tooltip, "m_GuideUI", guide);

			InventoryTagList tags = UI<InventoryTagList>(holder, "Tags");
			StandIn.Set(tags, "m_ParentGroup", tags.gameObject.AddComponent<VerticalLayoutGroup>());
			InventoryTagItem tag = UI<InventoryTagItem>(tags.transform, "Tag");
			StandIn.Set(tag, "m_PrimaryGraphic", tag.gameObject.AddComponent<Image>());
			StandIn.Set(tag, "m_SecondaryGraphic", UI<Image>(tag.transform, "Border"));
			StandIn.Set(tag, "m_Text", UI<TextMeshProUGUI>(tag.transform, "Text"));
			StandIn.Set(tags, "m_ItemTemplate", tag);
			StandIn.Set(tooltip, "m_TagList", tags);
			// The same config that BuildFilterUI loads from Resources/Inventory/FilterConfig.
			StandIn.Set(tooltip, "m_FilterConfig", Resources.Load<InventoryFilterConfig>("Inventory/FilterConfig"));
			// Layout runs last, once every named piece under the holder exists.
			LayOutTooltip(holder);
			return tooltip;
		}

		/// <summary>
		/// Where the tooltip's texts sit down its holder: the title, the description, the warning, the stats two to a row
		/// (mass, size, cost, power, cost per unit), each value over its cell, then the tags one under another, each its
		/// border and text over it.
		/// </summary>
		static private void LayOutTooltip(RectTransform inHolder)
		{
			Vector2 top = new Vector2(0.5f, 1);
			// 320 by 280, leaving 10 on each side of the 300-wide rows.
			inHolder.sizeDelta = new Vector2(320, 280);
			// Worked: title, description and warning start 20 down and step 35 apart, each 300 by
			// 34.
			Line(inHolder, top, new Vector2(0, -20), new Vector2(0, -35), new Vector2(300, 34), "Title", "Description", "Warning");
			Fill(inHolder.Find("Warning/Text"));
			Transform stats = Place(inHolder.Find("Stats"), top, new Vector2(0, -150), new Vector2(300, 80));
			// Cells of 148 by 24 fit two to the 300-wide stats row: 296 across.
			Grid(stats, new Vector2(148, 24), 4);
			foreach (Transform stat in stats)
				Fill(stat.Find("Value"));
			Place(inHolder.Find("Tags"), top, new Vector2(0, -215), new Vector2(300, 40));
			Transform tag = inHolder.Find("Tags/Tag");
			((RectTransform) tag).sizeDelta = new Vector2(300, 24);
			Fill(tag.Find("Border"));
			Fill(tag.Find("Text"));
		}

		/// <summary>
		/// The badge manager with a pool root and a call-to-action prefab; the callback gives the
		/// prefab only a RectTransform, and NotificationBadge is added to the object CreatePrefab
		/// returns.
		/// </summary>
		static private BadgeNodeManager BuildBadgeNodeManager(Transform parent)
		{
			BadgeNodeManager manager = UI<BadgeNodeManager>(parent, "BadgeNodes");
			StandIn.Set(manager, "m_PoolRoot", UI<RectTransform>(manager.transform, "Pool"));
			StandIn.Set(manager, "m_CallToActionPrefab", StandIn.CreatePrefab("CallToActionBadge", (go) => go.AddComponent<RectTransform>()).AddComponent<NotificationBadge>());
			return manager;
		}

		/// <summary>
		/// The parts inventory: category list, filter (search, max cost and mass, flags), pages of part buttons; laid out in its panel.
		/// </summary>
		static public PartsUI BuildPartsUI(Transform parent, PlatformMode platform)
		{
			PartsUI parts = UI<PartsUI>(parent, "PartsUI");
			StandIn.Set(parts, "m_PlatformMode", platform);
			StandIn.Set(parts, "m_Title", UI<TextMeshProUGUI>(parts.transform, "Title"));

			CategoryListUI categories = UI<CategoryListUI>(parts.transform, "Categories");
			StandIn.Set(categories, "m_ToggleGroup", categories.gameObject.AddComponent<EventToggleGroup>());
			// CategoryItemTemplate also puts a vertical layout group on the category list.
			StandIn.Set(categories, "m_ItemTemplate", CategoryItemTemplate(categories.transform));
			StandIn.Set(parts, "m_CategoryListUI", categories);

			StandIn.Set(parts, "m_FilterUI", BuildFilterUI<PartFilterUI, PartFilterItem>(parts.transform));

			ItemView view = UI<ItemView>(parts.transform, "Items");
			StandIn.Set(parts, "m_ItemView", view);
			// ButtonPages gives the page a grid of 190 by 200 cells.
			StandIn.Set(parts, "m_Pages", ButtonPages(parts.transform));
			StandIn.Set(parts, "m_PoolRoot", UI<RectTransform>(parts.transform, "ButtonPool"));
			StandIn.Set(parts, "m_DummyItemParent", UI<RectTransform>(parts.transform, "DummyNodes"));
			StandIn.Set(parts, "m_DummyItemNode", StandIn.CreatePrefab("DummyNode", (go) => go.AddComponent<RectTransform>()).AddComponent<BadgeNode>());
			// Both button templates are built by BuildPartButton through CreatePrefab's callback
			// and share this page's category list.
			StandIn.Set(parts, "m_ButtonTemplate", StandIn.CreatePrefab("PartButton", (go) => BuildPartButton<PartButton>(go, categories)).GetComponent<PartButton>());
			StandIn.Set(parts, "m_SingletonButtonTemplate", StandIn.CreatePrefab("SingletonButton", (go) => BuildPartButton<SingletonButton>(go, categories)).GetComponent<SingletonButton>());
			// Layout runs last, finding Title, Categories, Filter and Pages by name.
			LayOutInventoryPanel(parts.transform);
			return parts;
		}

		/// <summary>
		/// The constructs page: category list, filter, pages of construct buttons, and the transmitter picker whose
		/// transmitter the picked construct's controls are mapped to; laid out in its panel.
		/// </summary>
		static public ConstructsUI BuildConstructsUI(Transform parent, PlatformMode platform)
		{
			ConstructsUI constructs = UI<ConstructsUI>(parent, "ConstructsUI");
			// The constructs page starts inactive; the parts page does not.
			constructs.gameObject.SetActive(false);
			StandIn.Set(constructs, "m_PlatformMode", platform);
			StandIn.Set(constructs, "m_Title", UI<TextMeshProUGUI>(constructs.transform, "Title"));
			CategoryListUI categories = UI<CategoryListUI>(constructs.transform, "Categories");
			StandIn.Set(categories, "m_ToggleGroup", categories.gameObject.AddComponent<EventToggleGroup>());
			StandIn.Set(categories, "m_ItemTemplate", CategoryItemTemplate(categories.transform));
			StandIn.Set(constructs, "m_CategoryListUI", categories);
			StandIn.Set(constructs, "m_FilterUI", BuildFilterUI<ConstructFilterUI, ConstructFilterItem>(constructs.transform));
			StandIn.Set(constructs, "m_ItemView", UI<ItemView>(constructs.transform, "Items"));
			StandIn.Set(constructs, "m_Pages", ButtonPages(constructs.transform));
			StandIn.Set(constructs, "m_PoolRoot", UI<RectTransform>(constructs.transform, "ButtonPool"));
			StandIn.Set(constructs, "m_DummyItemParent", UI<RectTransform>(constructs.transform, "DummyNodes"));
			StandIn.Set(constructs, "m_DummyItemNode", StandIn.CreatePrefab("ConstructDummyNode", (go) => go.AddComponent<RectTransform>()).AddComponent<BadgeNode>());
			StandIn.Set(constructs, "m_ButtonTemplate", StandIn.CreatePrefab("ConstructButton", (go) => BuildConstructButton(go, categories)).GetComponent<ConstructButton>());
			StandIn.Set(constructs, "m_TransmitterPicker", BuildTransmitterIDPicker(constructs.transform));
			StandIn.Set(constructs, "m_TransmitterBackground", UI<Image>(constructs.transform, "TransmitterBackground"));
			StandIn.Set(constructs, "m_TransmitterIcon", UI<Image>(constructs.transform, "TransmitterIcon"));
			LayOutInventoryPanel(constructs.transform);
			// the constructs' pages leave room above them for the transmitter picker, a row of its toggles
			Transform t = constructs.transform;
			// Worked: the pages now rise 350 from the bottom rather than LayOutInventoryPanel's
			// 460, and their cells shrink from 190 by 200 to 190 by 150; the picker, 100 high at
			// 405 up, takes the band this frees.
			Anchor((RectTransform) t.Find("Pages"), Vector2.zero, new Vector2(1, 0), Vector2.zero, new Vector2(0, 350));
			t.Find("Pages/Root/Page").GetComponent<GridLayoutGroup>().cellSize = new Vector2(190, 150);
			Grid(Place(t.Find("TransmitterPicker"), new Vector2(0.5f, 0), new Vector2(0, 405), new Vector2(380, 100)), new Vector2(56, 30), 4);
			return constructs;
		}

		/// <summary>The transmitter picker: a toggle for each hand transmitter, and the left and right hand tabs.</summary>
		static private TransmitterIDPicker BuildTransmitterIDPicker(Transform parent)
		{
			TransmitterIDPicker picker = UI<TransmitterIDPicker>(parent, "TransmitterPicker");
			EventToggleGroup group = picker.gameObject.AddComponent<EventToggleGroup>();
			List<TransmitterIDItem> items = new List<TransmitterIDItem>();
			// One item for each enum value from Left1 to Right5 inclusive, each named by its
			// value; the loop steps by one, so it walks every value between the two.
			for (TransmitterID id = TransmitterID.Left1; id <= TransmitterID.Right5; id++)
			{
				TransmitterIDItem item = UI<TransmitterIDItem>(picker.transform, id.ToString());
				item.value = id;
				Toggle toggle = item.gameObject.AddComponent<Toggle>();
				StandIn.Set(item, "m_Toggle", toggle);
				StandIn.Set(item, "m_Background", item.gameObject.AddComponent<Image>());
				items.Add(item);
			}
			// The group's toggles are read back through each item's toggle after m_Toggle was set.
			StandIn.Set(group, "m_Toggles", items.ConvertAll((i) => i.toggle).ToArray());
			StandIn.Set(picker, "m_ToggleGroup", group);
			StandIn.Set(picker, "m_Items", items.ToArray());
			// The picker starts on Left1.
			StandIn.Set(picker, "m_Value", TransmitterID.Left1);
			RectTransform indicator = UI<RectTransform>(picker.transform, "Indicator");
			StandIn.Set(picker, "m_Indicator", indicator);
			StandIn.Set(picker, "m_IndicatorIcon", UI<Image>(indicator, "Icon"));
			foreach (string hand in new[] { "Left", "Right" })
			{
				// the hand's tab shows that the picked transmitter is that hand's, as the picker sets it: it takes no pointer
				BadgedToggleItem tab = UI<BadgedToggleItem>(picker.transform, hand + "Hand");
				StandIn.Set(tab, "m_Selectable", tab.gameObject.AddComponent<Toggle>());
				tab.gameObject.AddComponent<Image>().raycastTarget = false;
				StandIn.Set(picker, "m_" + hand + "HandToggle", tab);
				StandIn.Set(picker, "m_" + hand + "HandNodeChild", UI<RectTransform>(tab.transform, "Node").gameObject);
			}
			return picker;
		}

		/// <summary>A construct button: a part button's parts, and the transmitter its controls go to, with its tooltip.</summary>
		static private void BuildConstructButton(GameObject go, CategoryListUI categories)
		{
			go.AddComponent<RectTransform>();
			ConstructButton button = go.AddComponent<ConstructButton>();
			button.targetGraphic = go.AddComponent<Image>();
			// A construct button repeats a part button's icon, lock, tooltip and category wiring,
			// without its Interactable or cosmetic lock.
			StandIn.Set(button, "m_Icon", UI<Image>(go.transform, "Icon"));
			Image locked = UI<Image>(go.transform, "Locked");
			locked.gameObject.SetActive(false);
			StandIn.Set(button, "m_LockedIcon", locked);
			StandIn.Set(button, "m_Tooltip", go.AddComponent<Tooltip>());
			StandIn.Set(button, "m_CategoryListUI", categories);
			// the transmitter's badge in the button's top right corner, clear of its middle (the badge's tooltip takes the press)
			Image transmitter = UI<Image>(go.transform, "Transmitter");
			// Anchored at the top right corner and pulled 24 in each way: a 40 by 40 badge.
			Place(transmitter.transform, Vector2.one, new Vector2(-24, -24), new Vector2(40, 40));
			StandIn.Set(button, "m_TransmitterBackground", transmitter);
			// The icon fills the badge.
			StandIn.Set(button, "m_TransmitterIcon", Fill(UI<Image>(transmitter.transform, "Icon").transform).GetComponent<Image>());
			StandIn.Set(button, "m_TransmitterTooltip", transmitter.gameObject.AddComponent<Tooltip>());
			BadgeNode node = UI<BadgeNode>(go.transform, "Badge");
			StandIn.Set(node, "m_OptionalNewBadge", Badge(node.transform, "New"));
			StandIn.Set(node, "m_OptionalGiftBadge", Badge(node.transform, "Gift"));
			StandIn.Set(node, "m_OptionalFeaturedBadge", Badge(node.transform, "Featured"));
			StandIn.Set(button, "m_Node", node);
		}

		/// <summary>
		/// An inventory panel as the editor anchors it: the title along the top, the category list under it, the filter (its
		/// fields in a row over its flags), and the pages of buttons down to the page controls at the bottom; each category's
		/// and flag's name in its own row or cell.
		/// </summary>
		static private void LayOutInventoryPanel(Transform inPanel)
		{
			// Worked: the title spans the top 40; categories from 40 to 290 down; the filter from
			// 290 to 420 down; the pages rise 460 from the bottom.
			Anchor((RectTransform) inPanel.Find("Title"), new Vector2(0, 1), Vector2.one, new Vector2(0, -40), Vector2.zero);
			Anchor((RectTransform) inPanel.Find("Categories"), new Vector2(0, 1), Vector2.one, new Vector2(0, -290), new Vector2(0, -40));
			Transform filter = inPanel.Find("Filter");
			Anchor((RectTransform) filter, new Vector2(0, 1), Vector2.one, new Vector2(0, -420), new Vector2(0, -290));
			string[] fields = { "Search", "MaxCost", "MaxMass", "Clear", "Indicator" };
			// Worked: positions step 80 from 45, so Search at 45, MaxCost 125, MaxMass 205, Clear
			// 285, Indicator 365; each is 70 wide, leaving 10 between.
			for (int i = 0; i < fields.Length; i++)
				Corner((RectTransform) filter.Find(fields[i]), new Vector2(0, 1), new Vector2(45 + 80 * i, -20)).sizeDelta = new Vector2(70, 30);
			Anchor((RectTransform) inPanel.Find("Pages"), Vector2.zero, new Vector2(1, 0), Vector2.zero, new Vector2(0, 460));
			// a category's name over its row; a flag's border over its cell, its check at its left and its name after it
			Fill(inPanel.Find("Categories/Category/Name"));
			Transform flag = inPanel.Find("Filter/Flags/Flag");
			Fill(flag.Find("Border"));
			Place(flag.Find("Check"), new Vector2(0, 0.5f), new Vector2(12, 0), new Vector2(20, 20));
			// The name starts 26 in, just past the check placed 12 in and 20 wide.
			Anchor((RectTransform) flag.Find("Name"), Vector2.zero, Vector2.one, new Vector2(26, 0), Vector2.zero);
		}

		static private CategoryItem CategoryItemTemplate(Transform parent)
		{
			// The vertical layout goes on the category list, stacking its items.
			parent.gameObject.AddComponent<VerticalLayoutGroup>();
			CategoryItem item = UI<CategoryItem>(parent, "Category");
			((RectTransform) item.transform).sizeDelta = new Vector2(200, 30);
			StandIn.Set(item, "m_Selectable", item.gameObject.AddComponent<Toggle>());
			StandIn.Set(item, "m_TextTMP", UI<TextMeshProUGUI>(item.transform, "Name"));
			StandIn.Set(item, "m_Node", UI<BadgeNode>(item.transform, "Badge"));
			// its badge at its right end
			Place(item.transform.Find("Badge"), new Vector2(1, 0.5f), new Vector2(-12, 0), new Vector2(20, 20));
			// m_BadgeNode gets the same node, read back through item.node.
			StandIn.Set(item, "m_BadgeNode", item.node);
			return item;
		}

		/// <summary>
		/// A filter of type F whose flag template is of type I, shared by the parts and constructs
		/// pages.
		/// </summary>
		static private F BuildFilterUI<F, I>(Transform parent) where F : Component where I : Component
		{
			F filter = UI<F>(parent, "Filter");
			StandIn.Set(filter, "m_SearchField", Field(filter.transform, "Search", Keyboard.Mode.Standard));
			// Cost and mass fields use the numpad keyboard, the search field the standard one.
			StandIn.Set(filter, "m_CostField", Field(filter.transform, "MaxCost", Keyboard.Mode.Numpad));
			StandIn.Set(filter, "m_MassField", Field(filter.transform, "MaxMass", Keyboard.Mode.Numpad));
			StandIn.Set(filter, "m_ClearButton", UI<Button>(filter.transform, "Clear"));
			StandIn.Set(filter, "m_FilterIndicator", UI<Image>(filter.transform, "Indicator").gameObject);
			RectTransform popup = UI<RectTransform>(filter.transform, "Flags");
			// The flags popup takes the filter's bottom 90 units, in 125 by 25 cells with 5
			// between.
			Anchor(popup, Vector2.zero, new Vector2(1, 0), Vector2.zero, new Vector2(0, 90));
			GridLayoutGroup flags = popup.gameObject.AddComponent<GridLayoutGroup>();
			flags.cellSize = new Vector2(125, 25);
			flags.spacing = new Vector2(5, 5);
			StandIn.Set(filter, "m_PopupObject", popup);
			StandIn.Set(filter, "m_InventoryFilterConfig", Resources.Load<InventoryFilterConfig>("Inventory/FilterConfig"));

			I flag = UI<I>(popup, "Flag");
			Toggle toggle = flag.gameObject.AddComponent<Toggle>();
			toggle.targetGraphic = UI<Image>(flag.transform, "Border");
			// Unity shows a toggle's graphic only while it is on, so the check appears on a set
			// flag; the border is its target graphic.
			toggle.graphic = UI<Image>(flag.transform, "Check");
			StandIn.Set(flag, "m_Toggle", toggle);
			StandIn.Set(flag, "m_Text", UI<TextMeshProUGUI>(flag.transform, "Name"));
			StandIn.Set(filter, "m_ItemTemplate", flag);
			return filter;
		}

		/// <summary>
		/// A keyboard field with its input mode and a TMP input field on the same object.
		/// </summary>
		static private KeyboardField Field(Transform parent, string name, Keyboard.Mode mode)
		{
			KeyboardField field = UI<KeyboardField>(parent, name);
			StandIn.Set(field, "m_Mode", mode);
			StandIn.Set(field, "m_InputFieldTMP", field.gameObject.AddComponent<TMP_InputField>());
			return field;
		}

		/// <summary>Pages whose buttons fill the page in cells, two to a row.</summary>
		static private PagesControl ButtonPages(Transform parent)
		{
			PagesControl pages = BuildPages<GridLayoutGroup>(parent);
			GridLayoutGroup grid = pages.transform.Find("Root/Page").GetComponent<GridLayoutGroup>();
			// Worked: two 190-wide cells with 10 between need 390 across.
			grid.cellSize = new Vector2(190, 200);
			grid.spacing = new Vector2(10, 10);
			return pages;
		}

		/// <summary>Pages whose items stack down the page.</summary>
		static private PagesControl BuildPages(Transform parent) { return BuildPages<VerticalLayoutGroup>(parent); }

		/// <summary>The pages control: its root, the page template (laid out by a group G) and the page controls along the bottom.</summary>
		static private PagesControl BuildPages<G>(Transform parent) where G : LayoutGroup
		{
			PagesControl pages = UI<PagesControl>(parent, "Pages");
			RectTransform root = UI<RectTransform>(pages.transform, "Root");
			StandIn.Set(pages, "m_Root", root);
			RectTransform page = UI<RectTransform>(root, "Page");
			StandIn.Set(pages, "m_Template", page);
			// The root leaves the bottom 40 for the controls strip anchored below it.
			Anchor(root, Vector2.zero, Vector2.one, new Vector2(0, 40), Vector2.zero);
			Anchor(page, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
			// The group type G lays out the page template that m_Template copies.
			page.gameObject.AddComponent<G>();
			GameObject controls = UI<RectTransform>(pages.transform, "Controls").gameObject;
			Anchor((RectTransform) controls.transform, Vector2.zero, new Vector2(1, 0), Vector2.zero, new Vector2(0, 40));
			StandIn.Set(pages, "m_ControlsHolder", controls);
			StandIn.Set(pages, "m_PageTextTMP", UI<TextMeshProUGUI>(controls.transform, "PageText"));
			Button next = UI<Button>(controls.transform, "Next");
			StandIn.Set(pages, "m_NextButton", next);
			StandIn.Set(pages, "m_NextButtonSounds", next.gameObject.AddComponent<ButtonSounds>());
			StandIn.Set(pages, "m_PrevButton", UI<Button>(controls.transform, "Prev"));
			// the page text in the middle, the previous and next buttons at the ends, however wide the list
			Line(controls.transform, new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero, new Vector2(50, 36), "PageText");
			// Worked: Prev sits 35 in from the left, Next 35 in from the right, each 66 by 36,
			// with the page text centred.
			Line(controls.transform, new Vector2(0, 0.5f), new Vector2(35, 0), Vector2.zero, new Vector2(66, 36), "Prev");
			Line(controls.transform, new Vector2(1, 0.5f), new Vector2(-35, 0), Vector2.zero, new Vector2(66, 36), "Next");
			return pages;
		}

		/// <summary>
		/// A part button: icon, lock icon, tooltip, badge node with its "new", "gift" and "featured" badges.
		/// </summary>
		static private void BuildPartButton<T>(GameObject go, CategoryListUI categories) where T : PartButton
		{
			go.AddComponent<RectTransform>();
			PartButton button = go.AddComponent<T>();
			// Interactable goes on the button's object along with the button type T.
			go.AddComponent<Interactable>();
			button.targetGraphic = go.AddComponent<Image>();
			StandIn.Set(button, "m_Icon", UI<Image>(go.transform, "Icon"));
			Image locked = UI<Image>(go.transform, "Locked");
			locked.gameObject.SetActive(false);
			StandIn.Set(button, "m_LockedIcon", locked);
			// The one locked image serves as both the lock icon and the cosmetic lock icon.
			StandIn.Set(button, "m_CosmeticLockedIcon", locked);
			StandIn.Set(button, "m_Tooltip", go.AddComponent<Tooltip>());
			StandIn.Set(button, "m_CategoryListUI", categories);

			BadgeNode node = UI<BadgeNode>(go.transform, "Badge");
			StandIn.Set(node, "m_OptionalNewBadge", Badge(node.transform, "New"));
			StandIn.Set(node, "m_OptionalGiftBadge", Badge(node.transform, "Gift"));
			StandIn.Set(node, "m_OptionalFeaturedBadge", Badge(node.transform, "Featured"));
			StandIn.Set(button, "m_Node", node);
		}

		/// <summary>
		/// A badge that starts hidden.
		/// </summary>
		static private SimpleBadgeAnim Badge(Transform parent, string name)
		{
			SimpleBadgeAnim badge = UI<SimpleBadgeAnim>(parent, name);
			badge.gameObject.SetActive(false);
			return badge;
		}

		static private T UI<T>(Transform parent, string name) where T : Component
		{
			// Made with a RectTransform, so UI<RectTransform> gets that one back through
			// GetOrAddComponent instead of adding a second.
			GameObject go = new GameObject(name, typeof(RectTransform));
			// SetParent with false keeps the new object's local values relative to its parent.
			go.transform.SetParent(parent, false);
			return go.transform.GetOrAddComponent<T>();
		}
	}
}
