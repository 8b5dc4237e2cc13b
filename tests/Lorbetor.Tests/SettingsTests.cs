/*
 * Drives the options panel the way a player does. OptionsRun reaches each control through its
 * serialized field by name and clicks it, waiting a set number of frames for panels to open and
 * close. SettingsTests boots the game on a data folder, changes settings, and boots again on the
 * same folder to check what was saved; resets are checked per group. Language, resolution and
 * settings outlive a test within the process, so Dispose puts them back after each one.
 */
using System;
using System.Linq;
using I2.Loc;
using Lorbetor.Host;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Lorbetor.Tests.ChallengeRun;

namespace Lorbetor.Tests
{
	/// <summary>The options panel (host/Scenes.Options.cs) as the player opens it from the main menu or the pause menu.</summary>
	static public class OptionsRun
	{
		static public void OpenFromMainMenu()
		{
			// The button is read from MainMenuUI's serialized field, and one step lets the panel
			// open.
			Click(Field<Button>(UnityEngine.Object.FindObjectOfType<global::MainMenuUI>(), "m_OptionsButton"));
			StandIn.Step();
		}

		/// <summary>A control of the shown settings panel of the given type, by its serialized field.</summary>
		static public T Control<T>(Type inPanel, string inField)
		{
			// FindObjectOfType only finds a panel that is active, so the panel has to be on
			// screen.
			return Field<T>(UnityEngine.Object.FindObjectOfType(inPanel), inField);
		}

		static public Slider Slider(string inField)
		{
			// Each volume slider is wrapped in a PropertySlider in the audio panel; the inner
			// Slider is returned.
			return Field<Slider>(Control<PropertySlider>(typeof(AudioSettingsUI), inField), "m_Slider");
		}

		/// <summary>Answers the open confirm panel once its buttons are live, and lets it close.</summary>
		static public void Answer(bool inConfirm)
		{
			// Waits 30 frames before the click, so the buttons respond, and 30 after it, so the
			// panel closes.
			StandIn.Step(30);
			Click(Field<Button>(ConfirmPanelGetter.current, inConfirm ? "m_ConfirmButton" : "m_CancelButton"));
			StandIn.Step(30);
		}

		/// <summary>The listed row of a hot key, by its name.</summary>
		static public Transform HotKeyRow(string inName)
		{
			// Only rows carrying a HotKeyItem are checked; the first whose name matches is
			// returned, or null when none does.
			foreach (RectTransform row in Control<ItemView>(typeof(KeyBindingsUI), "m_ListView").items)
				if (row.GetComponent<HotKeyItem>() && row.Find("Name").GetComponent<TextMeshProUGUI>().text == inName)
					return row;
			return null;
		}

		/// <summary>Clicks the row's key picker and presses the key.</summary>
		static public void Pick(Transform inRow, KeyCode inKey)
		{
			// The step after the click lets the picker start waiting before the key is pressed.
			Click(inRow.Find("Picker").GetComponent<Toggle>());
			StandIn.Step();
			Press(inKey);
		}

		/// <summary>Opens the dropdown with a click and clicks the row of the option in its list.</summary>
		static public void Choose(TMP_Dropdown inDropdown, int inOption)
		{
			Click(inDropdown);
			StandIn.Step();
			// The "Dropdown List" object is found only while the dropdown is open, hence the step
			// after the click.
			Click(GameObject.Find("Dropdown List").transform.GetChild(inOption).GetComponent<Toggle>());
			StandIn.Step();
		}

		static public string KeyLabel(Transform inRow)
		{
			return inRow.Find("PickerLabel").GetComponent<TextMeshProUGUI>().text;
		}
	}

	public class SettingsTests : IDisposable
	{
		// The language and the screen live for the whole process, as for the whole run of the game: each test leaves them as it found them.
		public void Dispose()
		{
			// Sets 1920x1080 in a fullscreen window at 60 Hz.
			GameSettings.ResetAll();
			LocalizationManager.CurrentLanguageCode = "en";
			Screen.SetResolution(1920, 1080, FullScreenMode.FullScreenWindow, 60);
		}

		/// <summary>Starts the game on the data folder up to the main menu, keeping the settings saved there.</summary>
		static private void Start(string inDataRoot)
		{
			// Booting again on the same folder reads the settings saved there.
			Game.Boot(inDataRoot);
			GameRun.StepUntil(Game.AtMainMenu);
		}

		[Fact]
		public void VolumesAndLanguageChosenInTheOptionsApplyAtTheNextStartUntilReset()
		{
			string data = GameRun.NewDataRoot();
			Start(data);
			OptionsRun.OpenFromMainMenu();
			Slide(OptionsRun.Slider("m_SoundSlider"), 0.25f);
			Slide(OptionsRun.Slider("m_MusicSlider"), 0.5f);
			// The music's volume follows the slider straight away, before any restart.
			Assert.Equal(0.5f, MenuMusic().GetOutputVolume());
			OptionsRun.Choose(OptionsRun.Control<TMP_Dropdown>(typeof(GameplaySettingsUI), "m_LanguageDropdown"), 1);
			// A new language needs a restart: a notice shows and the code stays "en".
			Assert.True(OptionsRun.Control<TMP_Text>(typeof(GameplaySettingsUI), "m_RestartNeededText").gameObject.activeSelf);
			Assert.Equal("en", LocalizationManager.CurrentLanguageCode);

			Start(data);
			Assert.Equal(0.25f, AudioListener.volume);
			Assert.Equal(0.5f, MenuMusic().GetOutputVolume());
			Click(Field<Button>(UnityEngine.Object.FindObjectOfType<global::MainMenuUI>(), "m_ChallengeButton"));
			// After the restart the challenge cards show in the chosen language.
			GameRun.StepUntil(() => Card("Première livraison") != null);
			Assert.Equal("Formation des robots", Field<TMP_Text>(UnityEngine.Object.FindObjectOfType<ChallengeSelectSource>(), "m_TitleText").text);
			Click(Field<Button>(UnityEngine.Object.FindObjectOfType<ChallengesUI>(), "m_BackButton"));
			StandIn.Step(60);
			OptionsRun.OpenFromMainMenu();
			Assert.Equal(0.25f, OptionsRun.Slider("m_SoundSlider").value);
			Assert.Equal(0.5f, OptionsRun.Slider("m_MusicSlider").value);

			// Audio and gameplay are each reset, and each reset is confirmed.
			Click(OptionsRun.Control<Button>(typeof(AudioSettingsUI), "m_ResetButton"));
			OptionsRun.Answer(true);
			Click(OptionsRun.Control<Button>(typeof(GameplaySettingsUI), "m_ResetButton"));
			OptionsRun.Answer(true);
			Assert.Equal(1f, OptionsRun.Slider("m_MusicSlider").value);
			Assert.Equal(1f, AudioListener.volume);
			Assert.Equal(1f, MenuMusic().GetOutputVolume());
			// After the resets, a restart finds English and full sound volume saved.
			Start(data);
			Assert.Equal("en", LocalizationManager.CurrentLanguageCode);
			Assert.Equal(1f, GameSettings.properties.soundVolume.Value);
		}
	
		/// <summary>The main menu's music, as the audio device plays it.</summary>
		static private Beaudio.AudioHandle MenuMusic()
		{
			return Field<Beaudio.AudioHandle>(UnityEngine.Object.FindObjectOfType<MainMenuMusic>(), "m_Music");
		}

		/// <summary>The hint that the loader shows, while it shows one.</summary>
		static private string Hint()
		{
			LoadingHintUI hint = UnityEngine.Object.FindObjectOfType<LoadingHintUI>();
			// Null whenever no loader hint is on screen.
			return hint != null ? hint.GetComponentInChildren<TextMeshProUGUI>().text : null;
		}

		[Fact]
		public void KeysReboundInTheOptionsActInTheSandboxAndShowInTheLoadingHints()
		{
			Boot();
			OptionsRun.OpenFromMainMenu();
			StandIn.Step();
			Transform move = OptionsRun.HotKeyRow("Move Tool");
			Transform hide = OptionsRun.HotKeyRow("Hide Interface");
			string moveKey = OptionsRun.KeyLabel(move);

			// 3 is the Rotate Tool's key: the picker offers to use it here too, and cancelling keeps the key
			OptionsRun.Pick(move, KeyCode.Alpha3);
			Assert.True(ConfirmPanelGetter.current.isOpen);
			OptionsRun.Answer(false);
			Assert.Equal("3 is already bound to Rotate Tool. Use it here too?", Field<TMP_Text>(ConfirmPanelGetter.current, "m_TitleText").text);
			Assert.Equal(moveKey, OptionsRun.KeyLabel(move));
			OptionsRun.Pick(move, KeyCode.F6);
			OptionsRun.Pick(hide, KeyCode.F7);
			Assert.Equal("F6", OptionsRun.KeyLabel(move));
			Assert.Equal("F7", OptionsRun.KeyLabel(hide));
			Click(ButtonNamed("BackButton"));

			// every trip through the loader shows one of its hints, at random: some name the new keys
			string hinted = null;
			// A hint is picked at random, so up to 12 trips to the sandbox are made, stopping once
			// a hint names F6 or F7.
			for (int trip = 0; trip < 12 && hinted == null; trip++)
			{
				Click(ButtonNamed("SandboxButton"));
				// Watches every loading frame for a hint, and stops once the sandbox session has
				// started.
				GameRun.StepUntil(() => { string h = Hint(); if (h != null && (h.Contains("F6") || h.Contains("F7"))) hinted = h; return Session() is ChallengeSession; });
				// The keys are only tried on the first trip: F6 picks the Translate tool, F7 hides
				// the interface and a second F7 shows it again.
				if (trip == 0)
				{
					Press(KeyCode.F6);
					Assert.Equal(DesktopTool.ToolType.Translate, PlayerManager.desktopPlayer.tool.toolType);
					Press(KeyCode.F7);
					Assert.False(PlayerManager.desktopPlayer.UI.visible);
					Press(KeyCode.F7);
				}
				ReturnFromPauseMenu();
				GameRun.StepUntil(() => { string h = Hint(); if (h != null && (h.Contains("F6") || h.Contains("F7"))) hinted = h; return Game.AtMainMenu(); });
				StandIn.Step(60);
			}
			// Accepts either of the two hints that name the rebound keys.
			Assert.True(hinted == "Press F7 to hide the interface and admire your robot." || hinted.StartsWith("Press 1 to grab parts, F6 to move them"), hinted);

			OptionsRun.OpenFromMainMenu();
			StandIn.Step();
			Click(OptionsRun.Control<Button>(typeof(KeyBindingsUI), "m_ResetButton"));
			OptionsRun.Answer(true);
			Assert.Equal(moveKey, OptionsRun.KeyLabel(OptionsRun.HotKeyRow("Move Tool")));
			// Resetting restores the Move Tool's key and puts the binding under HotKeyCode.H back
			// on KeyCode.H.
			Assert.Equal(KeyCode.H, GameSettings.hotKeyBindings.Get(HotKeyCode.H).Value.key);
		}
	
		[Fact]
		public void ResettingAGroupBringsBackOnlyItsDefaults()
		{
			Boot();
			// in a window of a size that the list lacks, the list starts with that size
			Screen.SetResolution(1366, 768, FullScreenMode.FullScreenWindow, 60);
			OptionsRun.OpenFromMainMenu();
			// at 1600x900 the screens follow the resolution: the options' Back and the main menu's buttons are on the screen and take a click
			OptionsRun.Choose(OptionsRun.Control<TMP_Dropdown>(typeof(VideoSettingsUI), "m_ResolutionDropdown"), 2);
			OptionsRun.Answer(true);
			Assert.Equal(900, Screen.height);
			GameObject options = Field<GameObject[]>(UnityEngine.Object.FindObjectOfType<PauseMenuUI>(), "m_OptionsEnable")[0];
			foreach (RectTransform row in OptionsRun.Control<ItemView>(typeof(KeyBindingsUI), "m_ListView").items.Where((r) => r.GetComponent<HotKeyItem>()))
			{
				// Each picker's row: the pointer is put on its settled position and must be over
				// the picker, with y above 0 so that it is on screen; the row's name is the
				// failure message.
				Input.mousePosition = Settled(row.Find("Picker"));
				StandIn.Step();
				Assert.True(Over(row.Find("Picker")) && Input.mousePosition.y > 0, row.Find("Name").GetComponent<TextMeshProUGUI>().text);
			}
			Transform back = options.transform.Find("BackButton");
			Assert.True(Settled(back).y < Screen.height);
			Click(back);
			Assert.False(options.activeInHierarchy);
			Assert.True(Settled(ButtonNamed("OptionsButton")).y < Screen.height);
			ShowChallenges();
			Click(Field<Button>(UnityEngine.Object.FindObjectOfType<ChallengesUI>(), "m_BackButton"));
			StandIn.Step(60);
			OptionsRun.OpenFromMainMenu();
			GameSettingsProperties settings = GameSettings.properties;
			Toggle tooltipGuides = OptionsRun.Control<Toggle>(typeof(ViewOptionsUI), "m_ShowTooltipGuidesToggle");
			TMP_Dropdown shadows = OptionsRun.Control<TMP_Dropdown>(typeof(VideoSettingsUI), "m_ShadowsDropdown");
			// One setting is changed in each of three groups (sound, tooltip guides and shadows),
			// so that each reset below can be checked against the others.
			Slide(OptionsRun.Slider("m_SoundSlider"), 0.25f);
			Click(tooltipGuides);
			OptionsRun.Choose(shadows, 1);

			Button resetAudio = OptionsRun.Control<Button>(typeof(AudioSettingsUI), "m_ResetButton");
			Assert.Equal("Reset", resetAudio.GetComponentInChildren<TextMeshProUGUI>().text);
			Click(resetAudio);
			OptionsRun.Answer(false);
			Assert.Equal("Reset the audio settings to their defaults?", Field<TMP_Text>(ConfirmPanelGetter.current, "m_TitleText").text);
			// Cancelling the reset keeps the sound volume at 0.25.
			Assert.Equal(0.25f, settings.soundVolume.Value);
			Click(OptionsRun.Control<Button>(typeof(AudioSettingsUI), "m_ResetButton"));
			OptionsRun.Answer(true);
			Assert.Equal(1f, OptionsRun.Slider("m_SoundSlider").value);
			// The audio reset leaves the view and video changes alone.
			Assert.False(tooltipGuides.isOn);
			Assert.Equal(Quality.Low, settings.shadowQuality.Value);

			Click(OptionsRun.Control<Button>(typeof(GameplaySettingsUI), "m_ResetHUDButton"));
			OptionsRun.Answer(true);
			Click(OptionsRun.Control<Button>(typeof(VideoSettingsUI), "m_ResetButton"));
			OptionsRun.Answer(true);
			// The HUD reset brings back tooltip guides, and the video reset brings shadows back to
			// High and to ShadowQuality.All.
			Assert.True(tooltipGuides.isOn);
			Assert.Equal("High", shadows.options[shadows.value].text);
			Assert.Equal(ShadowQuality.All, QualitySettings.shadows);
		}

		[Fact]
		public void RestartedAt1280x720TheSandboxsPlayTakesAClick()
		{
			string data = GameRun.NewDataRoot();
			Start(data);
			OptionsRun.OpenFromMainMenu();
			OptionsRun.Choose(OptionsRun.Control<TMP_Dropdown>(typeof(VideoSettingsUI), "m_ResolutionDropdown"), 2);
			OptionsRun.Answer(true);
			// The restart keeps the resolution that was chosen before it.
			Start(data);
			Assert.Equal(1280, Screen.width);

			Click(ButtonNamed("SandboxButton"));
			GameRun.StepUntil(() => Session() is ChallengeSession);
			// The Play button sits inside the screen's width, so it can take a click.
			Assert.True(Settled(PlayerManager.desktopPlayer.UI.bottomBar.playButton.selectable).x < Screen.width);
			LiveRig.SetLive(true);
			Assert.True(Playspace.liveMode);
		}

		[Fact]
		public void ThePickerKeepsTheKeyOnEscapeAndSavesModifiers()
		{
			string data = GameRun.NewDataRoot();
			Start(data);
			OptionsRun.OpenFromMainMenu();
			StandIn.Step();
			Transform delete = OptionsRun.HotKeyRow("Delete");

			// Escape cancels the pick: the key stays Delete and the label shows again.
			OptionsRun.Pick(delete, KeyCode.Escape);
			Assert.Equal(KeyCode.Delete, GameSettings.hotKeyBindings.Get(HotKeyCode.Delete).Value.key);
			Assert.True(delete.Find("PickerLabel").gameObject.activeSelf);

			Click(delete.Find("Picker").GetComponent<Toggle>());
			StandIn.Step();
			// Ctrl is held while K is pressed, so the binding saves the modifier too.
			StandIn.PressKey(KeyCode.LeftControl);
			Press(KeyCode.K);
			StandIn.ReleaseKey(KeyCode.LeftControl);
			StandIn.Step();
			Assert.Equal("Ctrl+K", OptionsRun.KeyLabel(delete));

			Start(data);
			HotKey restarted = GameSettings.hotKeyBindings.Get(HotKeyCode.Delete).Value;
			Assert.Equal(KeyCode.K, restarted.key);
			Assert.Equal(ModifierMask.Control, restarted.modifiers);
			// The alternate key is kept while the main key changes.
			Assert.Equal(KeyCode.Backspace, restarted.altKey);
		}
	
		[Fact]
		public void ThePauseMenusOptionsHoldTheSamePanels()
		{
			Boot();
			Click(ButtonNamed("SandboxButton"));
			GameRun.StepUntil(() => Session() is ChallengeSession);
			// BackQuote opens the pause menu before its Options button is clicked.
			Press(KeyCode.BackQuote);
			Click(ButtonNamed("OptionsButton"));
			StandIn.Step();

			Transform options = Field<GameObject[]>(PlayerManager.activePlayer.playerUI.pauseUI, "m_OptionsEnable")[0].transform;
			// Every settings panel found must sit under the pause menu's options object.
			foreach (Type panel in new[] { typeof(AudioSettingsUI), typeof(GameplaySettingsUI), typeof(ViewOptionsUI), typeof(VideoSettingsUI), typeof(KeyBindingsUI) })
				Assert.True(((Component) UnityEngine.Object.FindObjectOfType(panel)).transform.IsChildOf(options));
			Slide(OptionsRun.Slider("m_MusicSlider"), 0.5f);
			Assert.Equal(0.5f, GameSettings.properties.musicVolume.Value);
			// The Back hot key's label reads "Esc".
			Assert.Equal("Esc", OptionsRun.KeyLabel(OptionsRun.HotKeyRow("Back")));
		}
	}
}
