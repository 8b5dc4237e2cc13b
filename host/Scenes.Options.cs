/*
 * Builds the options panels and a few menu pieces in code. Each builder takes its children by name
 * through Menu.UI and hands components their references by field name with StandIn.Set, so the
 * field-name strings must match the components' own fields. BuildSettings fills the five settings
 * panels in turn, using ResetButton and PropertySlider for their shared parts and HotKeyItemPrefab
 * and Picker for the key bindings' row template. BuildRepairPopup returns a popup that starts
 * hidden, and WireRepairGroupCard must then be given that popup with a group card so the card can
 * show and fill it.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor.Host
{
	/// <summary>
	/// The options panel's settings (audio, gameplay, view, video, key bindings), as the main menu and the pause menu hold them,
	/// the main menu's own pieces (the quit button, the debug scene list) and the challenges screen's repair popup.
	/// </summary>
	static internal class MenuExtras
	{
		/// <summary>The settings panels and the key bindings, inside the options panel; their resets ask through the options' confirm panel.</summary>
		static public void BuildSettings(Transform inOptions)
		{
			// The audio panel's two sliders come from PropertySlider, which also wires each
			// slider's fill, handle and sound.
			AudioSettingsUI audio = Menu.UI<AudioSettingsUI>(inOptions, "Audio");
			StandIn.Set(audio, "m_SoundSlider", PropertySlider(audio.transform, "Sound"));
			StandIn.Set(audio, "m_MusicSlider", PropertySlider(audio.transform, "Music"));
			// Every panel's reset is wired the same way by ResetButton; only the message term
			// differs, here settings/reset_audio.
			ResetButton(audio, "settings/reset_audio");

			GameplaySettingsUI gameplay = Menu.UI<GameplaySettingsUI>(inOptions, "Gameplay");
			StandIn.Set(gameplay, "m_LanguageDropdown", Menu.UI<TMP_Dropdown>(gameplay.transform, "Language"));
			StandIn.Set(gameplay, "m_RestartNeededText", Menu.UI<TextMeshProUGUI>(gameplay.transform, "RestartNeeded"));
			StandIn.Set(gameplay, "m_ResetHUDButton", Menu.UI<Button>(gameplay.transform, "ResetHUD"));
			// The HUD reset asks with its own localized message, apart from the panel's reset
			// message that ResetButton sets.
			StandIn.Set(gameplay, "m_ResetHUDMessage", new LocalizedString("settings/reset_hud"));
			ResetButton(gameplay, "settings/reset_gameplay");

			ViewOptionsUI view = Menu.UI<ViewOptionsUI>(inOptions, "View");
			// Each toggle's child name is its field name without the m_ prefix:
			// "m_ShowBoundsToggle".Substring(2) gives "ShowBoundsToggle", so renaming a field also
			// renames the child it looks for.
			foreach (string field in new string[] { "m_ShowBoundsToggle", "m_ShowRodXRaysToggle", "m_ShowTooltipGuidesToggle", "m_CommandTipsToggle", "m_GuideLinesToggle" })
				StandIn.Set(view, field, Menu.UI<Toggle>(view.transform, field.Substring(2)));

			VideoSettingsUI video = Menu.UI<VideoSettingsUI>(inOptions, "Video");
			// The dropdowns follow the same naming rule as the view toggles: "m_VSyncDropdown"
			// looks for a child named VSyncDropdown.
			foreach (string field in new string[] { "m_ResolutionDropdown", "m_FullScreenModeDropdown", "m_VSyncDropdown", "m_ShadowsDropdown", "m_AmbientOcclusionDropdown", "m_AntialiasingDropdown", "m_ProfileDropdown", "m_FrameRateDropdown" })
				StandIn.Set(video, field, Menu.UI<TMP_Dropdown>(video.transform, field.Substring(2)));
			// Resources.Load returns null when no asset of that type is at the path, and the panel
			// then gets that null.
			StandIn.Set(video, "m_Metadata", Resources.Load<VideoSettingsMetadata>("Settings/VideoSettingsMetadata"));
			StandIn.Set(video, "m_ResolutionMessage", new LocalizedString("settings/resolution_confirm"));
			ResetButton(video, "settings/reset_video");

			KeyBindingsUI keys = Menu.UI<KeyBindingsUI>(inOptions, "KeyBindings");
			StandIn.Set(keys, "m_ListView", Menu.UI<ItemView>(keys.transform, "List"));
			// The list is laid out as a grid whose cells are HotKeyRowSize, the same size the row
			// and header templates give themselves.
			Scenes.Grid(keys.transform.Find("List"), HotKeyRowSize, 4);
			// The row template is a prefab built by HotKeyItemPrefab; the panel gets the prefab's
			// HotKeyItem component, not its GameObject.
			StandIn.Set(keys, "m_ItemTemplate", StandIn.CreatePrefab("HotKeyItem", HotKeyItemPrefab).GetComponent<HotKeyItem>());
			// Headers share the row size, so a header fills a grid cell just as a row does, and
			// they aren't raycast targets, so they don't catch the pointer.
			StandIn.Set(keys, "m_HeaderTemplate", StandIn.CreatePrefab("Header", (go) => { go.AddComponent<RectTransform>().sizeDelta = HotKeyRowSize; go.AddComponent<TextMeshProUGUI>().raycastTarget = false; }).GetComponent<TextMeshProUGUI>());
			StandIn.Set(keys, "m_PoolRoot", Menu.UI(keys.transform, "Pool"));
			StandIn.Set(keys, "m_Names", Resources.Load<KeyCodeNames>("Settings/KeyCodeNames"));
			ResetButton(keys, "settings/reset_keys");
		}

		static private void ResetButton(MonoBehaviour inPanel, string inMessage)
		{
			// Looks up the panel's Reset button and that button's Text child by name; the panel
			// component must have the four m_Reset fields set below.
			Button button = Menu.UI<Button>(inPanel.transform, "Reset");
			StandIn.Set(inPanel, "m_ResetButton", button);
			StandIn.Set(inPanel, "m_ResetButtonText", Menu.UI<TextMeshProUGUI>(button.transform, "Text"));
			// Every panel shares the settings/reset title; only the message term passed in tells
			// the panels apart.
			StandIn.Set(inPanel, "m_ResetTitle", new LocalizedString("settings/reset"));
			StandIn.Set(inPanel, "m_ResetMessage", new LocalizedString(inMessage));
		}

		static private PropertySlider PropertySlider(Transform inParent, string inName)
		{
			// The Slider sits under the PropertySlider's own object, and its fill and handle rects
			// come from the Fill and Handle children, which Unity's Slider moves as its value
			// changes.
			PropertySlider control = Menu.UI<PropertySlider>(inParent, inName);
			Slider slider = Menu.UI<Slider>(control.transform, "Slider");
			slider.fillRect = Menu.UI(slider.transform, "Fill");
			slider.handleRect = Menu.UI(slider.transform, "Handle");
			slider.gameObject.AddComponent<SliderAudio>();
			StandIn.Set(control, "m_Slider", slider);
			return control;
		}

		/// <summary>The size of a key binding's row (and of a header between them) in the key bindings' grid.</summary>
		static public readonly Vector2 HotKeyRowSize = new Vector2(390, 26);

		/// <summary>A key binding's row: its name, and a picker for its key and one for its other key, side by side; each picker's label over it.</summary>
		static private void HotKeyItemPrefab(GameObject inGO)
		{
			// The row takes the shared row size, so it matches the grid cells that BuildSettings
			// sets up with the same value.
			inGO.AddComponent<RectTransform>().sizeDelta = HotKeyRowSize;
			HotKeyItem item = inGO.AddComponent<HotKeyItem>();
			StandIn.Set(item, "m_Picker", Picker(inGO.transform, "Picker"));
			StandIn.Set(item, "m_PickerLabel", Menu.UI<TextMeshProUGUI>(inGO.transform, "PickerLabel"));
			StandIn.Set(item, "m_AltPicker", Picker(inGO.transform, "AltPicker"));
			StandIn.Set(item, "m_AltPickerLabel", Menu.UI<TextMeshProUGUI>(inGO.transform, "AltPickerLabel"));
			StandIn.Set(item, "m_NameLabel", Menu.UI<TextMeshProUGUI>(inGO.transform, "Name"));
			// left anchors each piece at the row's left middle; key is each picker's size, 105
			// wide and the row's 26 high.
			Vector2 left = new Vector2(0, 0.5f), key = new Vector2(105, HotKeyRowSize.y);
			Scenes.Place(inGO.transform.Find("Name"), left, new Vector2(80, 0), new Vector2(160, HotKeyRowSize.y));
			// The pickers and their labels are laid out with the same numbers (222, 112 and the
			// 105-by-26 key size), so each label takes its picker's place.
			Scenes.Line(inGO.transform, left, new Vector2(222, 0), new Vector2(112, 0), key, "Picker", "AltPicker");
			Scenes.Line(inGO.transform, left, new Vector2(222, 0), new Vector2(112, 0), key, "PickerLabel", "AltPickerLabel");
			Scenes.PointerTargets(inGO.transform);
		}

		static private HotKeyPicker Picker(Transform inParent, string inName)
		{
			HotKeyPicker picker = Menu.UI<HotKeyPicker>(inParent, inName);
			// The Toggle is taken from the picker's own object, not added. Its graphic, the Pulse
			// image, is what Unity's Toggle shows while on, and the picker keeps the same image as
			// m_PulseGraphic.
			Toggle toggle = picker.GetComponent<Toggle>();
			toggle.graphic = Menu.UI<Image>(picker.transform, "Pulse");
			StandIn.Set(picker, "m_Toggle", toggle);
			StandIn.Set(picker, "m_PulseGraphic", toggle.graphic);
			return picker;
		}

		/// <summary>
		/// The Lorbetor-repair popup of the challenges screen, shown by a repair group's card: the group's title and bits,
		/// its challenges listed, the play button and the back button that hides it.
		/// </summary>
		static public GameObject BuildRepairPopup(Transform inPanel)
		{
			// The popup starts inactive. Only a repair group card's button turns it on (see
			// WireRepairGroupCard), and its Back button turns it off.
			RectTransform go = Menu.UI(inPanel, "LorbetorRepairUI");
			go.gameObject.SetActive(false);
			LorbetorRepairPopUpUI popup = go.gameObject.AddComponent<LorbetorRepairPopUpUI>();
			StandIn.Set(popup, "m_ThumbnailImage", Menu.UI<Image>(go, "Thumbnail"));
			// titled with the campaign's repair group, which a card's click sets again; as it shows on coming back from a repair challenge
			TextMeshProUGUI title = Menu.UI<TextMeshProUGUI>(go, "Title");
			title.gameObject.AddComponent<Localize>().Term = "campaign/main/repair1";
			StandIn.Set(popup, "m_TitleText", title);
			// Three header bit icons are made up front, and the popup gets the whole array.
			ChallengeUIObjective_Anim[] bits = new ChallengeUIObjective_Anim[3];
			// as many shown as the group has challenges
			for (int i = 0; i < bits.Length; i++)
			{
				bits[i] = Menu.BitIcon(go, "HeaderBit" + i);
				bits[i].gameObject.SetActive(false);
			}
			StandIn.Set(popup, "m_HeaderBits", bits);
			// Play is off until an item is picked
			Button play = Menu.UI<Button>(go, "PlayButton");
			play.interactable = false;
			StandIn.Set(popup, "m_PlayButton", play);
			Button back = Menu.UI<Button>(go, "BackButton");
			// The Back button's persistent call sets the popup's own object inactive, the reverse
			// of the card's SetActive(true).
			StandIn.AddPersistentListener(back.onClick, go.gameObject.SetActive, false);

			ScrollRect scroll = Menu.UI<ScrollRect>(go, "Scroll");
			scroll.viewport = Menu.UI(scroll.transform, "Viewport");
			ItemView view = Menu.UI<ItemView>(scroll.viewport, "Content");
			// The scroll content is the ItemView's own rect, so the list the view fills is what
			// scrolls.
			scroll.content = (RectTransform) view.transform;
			Transform poolRoot = Menu.UI(go, "PoolRoot");
			// The select item is built once under PoolRoot. It is the same object the selection
			// source gets as m_LorbetorRepairSelectItem.
			RectTransform item = Menu.UI(poolRoot, "RepairSelectItem");
			// a click on an item picks it, its frame lit
			Toggle pick = item.gameObject.AddComponent<Toggle>();
			pick.graphic = Menu.UI<Image>(item, "Picked");
			LorbetorRepairSelectItem selectItem = item.gameObject.AddComponent<LorbetorRepairSelectItem>();
			StandIn.Set(selectItem, "m_TitleText", Menu.UI<TextMeshProUGUI>(item, "Title"));
			StandIn.Set(selectItem, "m_DescriptionText", Menu.UI<TextMeshProUGUI>(item, "Description"));
			StandIn.Set(selectItem, "m_ThumbnailImage", Menu.UI<Image>(item, "Thumbnail"));
			StandIn.Set(selectItem, "m_ScrollRect", scroll);
			// the item fills its one bit
			StandIn.Set(selectItem, "m_ObjectiveCompletion", Menu.Completion(item, 1));

			LorbetorRepairSelectionSource source = go.gameObject.AddComponent<LorbetorRepairSelectionSource>();
			StandIn.Set(source, "m_ItemView", view);
			StandIn.Set(source, "m_LorbetorRepairSelectItem", selectItem);
			StandIn.Set(source, "m_PoolRoot", poolRoot);
			StandIn.Set(source, "m_PlayButton", play);
			StandIn.Set(source, "m_BackButton", back);
			StandIn.Set(source, "m_ScrollView", scroll);
			// Each change of the item's toggle calls UpdateToggles with that toggle as its
			// argument.
			StandIn.AddPersistentListener(pick.onValueChanged, source.UpdateToggles, pick);
			return go.gameObject;
		}

		/// <summary>The repair group's card (the pool's template): its button shows the popup, then fills it with the group.</summary>
		static public void WireRepairGroupCard(LorbetorRepairSelectionGroup inCard, GameObject inPopup)
		{
			// The card must carry a Button on its own object, because its onClick is what gets the
			// two calls.
			Button select = inCard.GetComponent<Button>();
			// Persistent calls run in the order they were added, so the popup is made active
			// first. Its components have then run Awake by the time UpdateLorbetorRepairPopUp
			// fills it.
			StandIn.AddPersistentListener(select.onClick, inPopup.SetActive, true);
			StandIn.AddPersistentListener(select.onClick, inCard.UpdateLorbetorRepairPopUp);
		}

		/// <summary>The quit button of the main menu: it asks through the menu's confirm panel, then quits.</summary>
		static public void BuildQuit(Transform inPanel, ConfirmPanel inConfirm)
		{
			// The ConfirmPanelGetter goes on the panel itself and holds the menu's confirm panel.
			StandIn.Set(inPanel.gameObject.AddComponent<ConfirmPanelGetter>(), "m_Panel", inConfirm);
			Button button = Menu.UI<Button>(inPanel, "QuitButton");
			QuitApplication quit = button.gameObject.AddComponent<QuitApplication>();
			StandIn.Set(quit, "m_Message", new LocalizedString("menu/quit"));
			// The button's persistent onClick call goes straight to the QuitApplication on the
			// same object, whose message term is menu/quit.
			StandIn.AddPersistentListener(button.onClick, quit.Quit);
		}

		/// <summary>The technical scene list: a button for each scene of the build (SceneLoaderConfig) that loads it.</summary>
		static public SceneListUI BuildSceneList(Transform inCanvas)
		{
			RectTransform go = Menu.UI(inCanvas, "SceneList");
			RectTransform content = Menu.UI(go, "Content");
			// The scene buttons are laid out in the content's grid in cells of 184 by 36.
			Scenes.Grid(content, new Vector2(184, 36), 6);
			// global:: picks the LabeledButton type of the root namespace, not one under Lorbetor.
			// This one button is handed to SceneListUI as its item template.
			global::LabeledButton template = Menu.UI<global::LabeledButton>(content, "SceneButton");
			StandIn.Set(template, "m_Label", Menu.UI<Text>(template.transform, "Label"));
			SceneListUI list = go.gameObject.AddComponent<SceneListUI>();
			StandIn.Set(list, "m_ItemTemplate", template);
			// Resources.Load returns null if no SceneLoaderConfig is at that path, and the list
			// then gets that null.
			StandIn.Set(list, "m_ScenesConfig", Resources.Load<SceneLoaderConfig>("Singletons/SceneLoaderConfig"));
			return list;
		}
	}
}
