using I2.Loc;
using Lorbetor;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Lorbetor.Tests
{
	/// <summary>
	/// The options screen as a menu holds it: the audio, gameplay, view, video and key binding panels with their
	/// fields wired as the editor would, and the confirm panel that they ask through. Built inactive, then shown.
	/// </summary>
	public sealed class OptionsScreen
	{
		public GameObject root;
		public ConfirmPanel confirmPanel;
		public Button confirmButton;
		public Button cancelButton;
		public TextMeshProUGUI confirmTitle;
		public Slider soundSlider;
		public Slider musicSlider;
		public Button audioReset;
		public TMP_Dropdown languageDropdown;
		public TextMeshProUGUI restartNeeded;
		public Button hudReset;
		public Toggle tooltipGuidesToggle;
		public TMP_Dropdown shadowsDropdown;
		public Button videoReset;
		public ItemView keyList;
		public Button keysReset;

		static public OptionsScreen Open()
		{
			OptionsScreen screen = new OptionsScreen();
			GameObject root = screen.root = new GameObject("Options", typeof(RectTransform));
			root.SetActive(false);

			screen.confirmPanel = Add<ConfirmPanel>(root, "ConfirmPanel");
			StandIn.Set(screen.confirmPanel, "m_ConfirmButton", screen.confirmButton = Add<Button>(screen.confirmPanel.gameObject, "Confirm"));
			StandIn.Set(screen.confirmPanel, "m_CancelButton", screen.cancelButton = Add<Button>(screen.confirmPanel.gameObject, "Cancel"));
			StandIn.Set(screen.confirmPanel, "m_TitleText", screen.confirmTitle = Add<TextMeshProUGUI>(screen.confirmPanel.gameObject, "Title"));
			StandIn.Set(root.AddComponent<ConfirmPanelGetter>(), "m_Panel", screen.confirmPanel);

			AudioSettingsUI audio = Add<AudioSettingsUI>(root, "Audio");
			StandIn.Set(audio, "m_SoundSlider", PropertySlider(audio.gameObject, "Sound", out screen.soundSlider));
			StandIn.Set(audio, "m_MusicSlider", PropertySlider(audio.gameObject, "Music", out screen.musicSlider));
			screen.audioReset = ResetButton(audio, "settings/reset_audio");

			GameplaySettingsUI gameplay = Add<GameplaySettingsUI>(root, "Gameplay");
			StandIn.Set(gameplay, "m_LanguageDropdown", screen.languageDropdown = Add<TMP_Dropdown>(gameplay.gameObject, "Language"));
			StandIn.Set(gameplay, "m_RestartNeededText", screen.restartNeeded = Add<TextMeshProUGUI>(gameplay.gameObject, "RestartNeeded"));
			StandIn.Set(gameplay, "m_ResetHUDButton", screen.hudReset = Add<Button>(gameplay.gameObject, "ResetHUD"));
			StandIn.Set(gameplay, "m_ResetHUDMessage", new LocalizedString("settings/reset_hud"));
			ResetButton(gameplay, "settings/reset_gameplay");

			ViewOptionsUI view = Add<ViewOptionsUI>(root, "View");
			foreach (string field in new string[] { "m_ShowBoundsToggle", "m_ShowRodXRaysToggle", "m_ShowTooltipGuidesToggle", "m_CommandTipsToggle", "m_GuideLinesToggle" })
			{
				Toggle toggle = Add<Toggle>(view.gameObject, field.Substring(2));
				StandIn.Set(view, field, toggle);
				if (field == "m_ShowTooltipGuidesToggle")
					screen.tooltipGuidesToggle = toggle;
			}

			VideoSettingsUI video = Add<VideoSettingsUI>(root, "Video");
			foreach (string field in new string[] { "m_ResolutionDropdown", "m_FullScreenModeDropdown", "m_VSyncDropdown", "m_ShadowsDropdown", "m_AmbientOcclusionDropdown", "m_AntialiasingDropdown", "m_ProfileDropdown", "m_FrameRateDropdown" })
			{
				TMP_Dropdown dropdown = Add<TMP_Dropdown>(video.gameObject, field.Substring(2));
				StandIn.Set(video, field, dropdown);
				if (field == "m_ShadowsDropdown")
					screen.shadowsDropdown = dropdown;
			}
			StandIn.Set(video, "m_Metadata", Resources.Load<VideoSettingsMetadata>("Settings/VideoSettingsMetadata"));
			screen.videoReset = ResetButton(video, "settings/reset_video");

			KeyBindingsUI keys = Add<KeyBindingsUI>(root, "KeyBindings");
			StandIn.Set(keys, "m_ListView", screen.keyList = Add<ItemView>(keys.gameObject, "List"));
			StandIn.Set(keys, "m_ItemTemplate", StandIn.CreatePrefab("HotKeyItem", HotKeyItemPrefab).GetComponent<HotKeyItem>());
			StandIn.Set(keys, "m_HeaderTemplate", StandIn.CreatePrefab("Header", (go) => { go.AddComponent<RectTransform>(); go.AddComponent<TextMeshProUGUI>(); }).GetComponent<TextMeshProUGUI>());
			StandIn.Set(keys, "m_PoolRoot", Add<RectTransform>(keys.gameObject, "Pool"));
			StandIn.Set(keys, "m_Names", Resources.Load<KeyCodeNames>("Settings/KeyCodeNames"));
			screen.keysReset = ResetButton(keys, "settings/reset_keys");

			root.SetActive(true);
			return screen;
		}

		/// <summary>Answers the open confirm panel once its buttons are live, and lets it close.</summary>
		public void Answer(bool inConfirm)
		{
			StandIn.Step(30);
			ChallengeRun.Click(inConfirm ? confirmButton : cancelButton);
			StandIn.Step(30);
		}

		/// <summary>The listed row of a hot key, by its name.</summary>
		public Transform HotKeyRow(string inName)
		{
			foreach (RectTransform row in keyList.items)
				if (row.GetComponent<HotKeyItem>() && row.Find("Name").GetComponent<TextMeshProUGUI>().text == inName)
					return row;
			return null;
		}

		static private T Add<T>(GameObject parent, string name) where T : Component
		{
			GameObject go = new GameObject(name, typeof(RectTransform));
			go.transform.SetParent(parent.transform, false);
			T component = go.GetComponent<T>();
			return component != null ? component : go.AddComponent<T>();
		}

		static private Button ResetButton(MonoBehaviour panel, string message)
		{
			Button button = Add<Button>(panel.gameObject, "Reset");
			StandIn.Set(panel, "m_ResetButton", button);
			StandIn.Set(panel, "m_ResetButtonText", Add<TextMeshProUGUI>(button.gameObject, "Text"));
			StandIn.Set(panel, "m_ResetTitle", new LocalizedString("settings/reset"));
			StandIn.Set(panel, "m_ResetMessage", new LocalizedString(message));
			return button;
		}

		static private PropertySlider PropertySlider(GameObject parent, string name, out Slider slider)
		{
			PropertySlider control = Add<PropertySlider>(parent, name);
			slider = Add<Slider>(control.gameObject, "Slider");
			slider.fillRect = Add<RectTransform>(slider.gameObject, "Fill");
			slider.handleRect = Add<RectTransform>(slider.gameObject, "Handle");
			StandIn.Set(control, "m_Slider", slider);
			return control;
		}

		static private void HotKeyItemPrefab(GameObject go)
		{
			go.AddComponent<RectTransform>();
			HotKeyItem item = go.AddComponent<HotKeyItem>();
			StandIn.Set(item, "m_Picker", Picker(go, "Picker"));
			StandIn.Set(item, "m_PickerLabel", Add<TextMeshProUGUI>(go, "PickerLabel"));
			StandIn.Set(item, "m_AltPicker", Picker(go, "AltPicker"));
			StandIn.Set(item, "m_AltPickerLabel", Add<TextMeshProUGUI>(go, "AltPickerLabel"));
			StandIn.Set(item, "m_NameLabel", Add<TextMeshProUGUI>(go, "Name"));
		}

		static private HotKeyPicker Picker(GameObject parent, string name)
		{
			HotKeyPicker picker = Add<HotKeyPicker>(parent, name);
			Toggle toggle = picker.GetComponent<Toggle>();
			toggle.graphic = Add<Image>(picker.gameObject, "Pulse");
			StandIn.Set(picker, "m_Toggle", toggle);
			StandIn.Set(picker, "m_PulseGraphic", toggle.graphic);
			return picker;
		}
	}
}
