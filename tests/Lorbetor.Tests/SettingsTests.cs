using System;
using System.Linq;
using I2.Loc;
using Lorbetor.Host;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Lorbetor.Tests
{
	public class SettingsTests : IDisposable
	{
		// The settings live for the whole process, as for the whole run of the game: each test leaves them as it found them.
		public void Dispose()
		{
			GameSettings.ResetAll();
			LocalizationManager.CurrentLanguageCode = "en";
		}

		static private void Tap(KeyCode key)
		{
			StandIn.PressKey(key);
			StandIn.Step();
			StandIn.ReleaseKey(key);
			StandIn.Step();
		}

		[Fact]
		public void OptionsChangedOnTheScreenAreKeptAfterARestart()
		{
			string data = GameRun.NewDataRoot();
			Game.Boot(data);
			GameRun.StepUntil(Game.AtMainMenu);
			OptionsScreen options = OptionsScreen.Open();

			options.soundSlider.value = 0.25f;
			ChallengeRun.Click(options.tooltipGuidesToggle);
			options.languageDropdown.value = 1;
			options.shadowsDropdown.value = 1;
			Assert.True(options.restartNeeded.gameObject.activeSelf);
			Assert.Equal("en", LocalizationManager.CurrentLanguageCode);

			Game.Boot(data);
			GameSettingsProperties restarted = new GameSettingsProperties();
			restarted.Load();

			Assert.Equal(0.25f, restarted.soundVolume.Value);
			Assert.False(restarted.showTooltipGuides.Value);
			Assert.Equal("fr", restarted.languageCode.Value);
			Assert.Equal("fr", LocalizationManager.CurrentLanguageCode);
			Assert.Equal(Quality.Low, restarted.shadowQuality.Value);
		}

		[Fact]
		public void ResettingAGroupBringsBackOnlyItsDefaults()
		{
			GameRun.BootToMainMenu();
			OptionsScreen options = OptionsScreen.Open();
			GameSettingsProperties settings = GameSettings.properties;
			options.soundSlider.value = 0.25f;
			options.musicSlider.value = 0.5f;
			ChallengeRun.Click(options.tooltipGuidesToggle);
			options.shadowsDropdown.value = 1;

			ChallengeRun.Click(options.audioReset);
			options.Answer(false);
			Assert.Equal(0.25f, settings.soundVolume.Value);

			ChallengeRun.Click(options.audioReset);
			options.Answer(true);
			Assert.Equal(1f, options.soundSlider.value);
			Assert.Equal(1f, settings.musicVolume.Value);
			Assert.False(options.tooltipGuidesToggle.isOn);
			Assert.Equal(Quality.Low, settings.shadowQuality.Value);

			ChallengeRun.Click(options.hudReset);
			options.Answer(true);
			ChallengeRun.Click(options.videoReset);
			options.Answer(true);
			Assert.True(options.tooltipGuidesToggle.isOn);
			Assert.Equal(Quality.High, settings.shadowQuality.Value);
			Assert.Equal("High", options.shadowsDropdown.options[options.shadowsDropdown.value].text);
			Assert.Equal(ShadowQuality.All, QualitySettings.shadows);

			GameSettingsProperties restarted = new GameSettingsProperties();
			restarted.Load();
			Assert.Equal(1f, restarted.soundVolume.Value);
			Assert.True(restarted.showTooltipGuides.Value);
		}

		[Fact]
		public void RebindingAHotKeyAsksOnAConflictAndTheNewKeyFiresTheAction()
		{
			GameRun.BootToMainMenu();
			OptionsScreen options = OptionsScreen.Open();
			StandIn.Step();
			Transform back = options.HotKeyRow("Back");
			TextMeshProUGUI label = back.Find("PickerLabel").GetComponent<TextMeshProUGUI>();
			Assert.Equal("Esc", label.text);

			// R is already the key of "Results: Replay": the picker asks first
			ChallengeRun.Click(back.Find("Picker").GetComponent<Toggle>());
			StandIn.Step();
			Tap(KeyCode.R);
			Assert.True(options.confirmPanel.isOpen);
			options.Answer(true);
			Assert.Equal("R is already bound to Results: Replay. Use it here instead?", options.confirmTitle.text);
			Assert.Equal("R", label.text);

			// Back cancels a confirm panel: now with R, no longer with Escape
			ChallengeRun.Click(options.keysReset);
			StandIn.Step(30);
			Tap(KeyCode.Escape);
			Assert.True(options.confirmPanel.isOpen);
			Tap(KeyCode.R);
			StandIn.Step(30);
			Assert.False(options.confirmPanel.isOpen);
			Assert.Equal(KeyCode.R, GameSettings.hotKeyBindings.Get(HotKeyCode.Back).Value.key);

			ChallengeRun.Click(options.keysReset);
			options.Answer(true);
			Assert.Equal(KeyCode.Escape, GameSettings.hotKeyBindings.Get(HotKeyCode.Back).Value.key);
			Assert.Equal("Esc", label.text);
		}

		[Fact]
		public void ThePickerKeepsTheKeyOnEscapeOrARefusedConflictAndSavesModifiers()
		{
			string data = GameRun.NewDataRoot();
			Game.Boot(data);
			GameRun.StepUntil(Game.AtMainMenu);
			OptionsScreen options = OptionsScreen.Open();
			StandIn.Step();
			Transform delete = options.HotKeyRow("Delete");
			Toggle picker = delete.Find("Picker").GetComponent<Toggle>();
			TextMeshProUGUI label = delete.Find("PickerLabel").GetComponent<TextMeshProUGUI>();

			ChallengeRun.Click(picker);
			StandIn.Step();
			Tap(KeyCode.Escape);
			ChallengeRun.Click(picker);
			StandIn.Step();
			Tap(KeyCode.C);
			options.Answer(false);
			Assert.Equal(KeyCode.Delete, GameSettings.hotKeyBindings.Get(HotKeyCode.Delete).Value.key);
			Assert.True(label.gameObject.activeSelf);

			ChallengeRun.Click(picker);
			StandIn.Step();
			StandIn.PressKey(KeyCode.LeftControl);
			Tap(KeyCode.K);
			StandIn.ReleaseKey(KeyCode.LeftControl);
			StandIn.Step();
			Assert.Equal("Ctrl+K", label.text);

			Game.Boot(data);
			HotKey restarted = new HotKeyBindings(GameSettings.defaultHotKeys).Get(HotKeyCode.Delete).Value;
			Assert.Equal(KeyCode.K, restarted.key);
			Assert.Equal(ModifierMask.Control, restarted.modifiers);
			Assert.Equal(KeyCode.Backspace, restarted.altKey);
		}

		[Fact]
		public void TheLoaderShowsAHintWithThePlayersKeys()
		{
			GameRun.BootToMainMenu();
			LoadingHintConfig config = Resources.Load<LoadingHintConfig>("Loading/LoadingHintConfig");
			HotKeyCode[] codes = config.LoadingHintData.SelectMany(h => h.DescriptionHotKeys).Distinct().ToArray();
			for (int i = 0; i < codes.Length; i++)
				GameSettings.hotKeyBindings.Get(codes[i]).Value = new HotKey(codes[i], KeyCode.F1 + i);

			SceneLoader.I.LoadMainMenu();
			LoadingHintUI hint = null;
			GameRun.StepUntil(() => (hint = UnityEngine.Object.FindObjectOfType<LoadingHintUI>()) != null && !string.IsNullOrEmpty(hint.GetComponentInChildren<TextMeshProUGUI>().text));

			string text = hint.GetComponentInChildren<TextMeshProUGUI>().text;
			LoadingHintData shown = config.LoadingHintData.Single(h => config.FormatHint(h, GameSettings.hotKeyBindings) == text);
			Assert.NotEmpty(shown.DescriptionHotKeys);
			Assert.All(shown.DescriptionHotKeys, (code) => Assert.Contains("F" + (Array.IndexOf(codes, code) + 1), text));
		}
	}
}
