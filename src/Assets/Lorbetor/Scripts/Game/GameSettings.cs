/*
 * Keeps the player's settings in PlayerPrefs. GameSettings lazily owns one GameSettingsProperties,
 * the default hot key database from Resources, and the player's bindings built on that database.
 * Each setting is registered with a key, a group, a default and a read and write pair, and a
 * change writes its key at once. Load reads every key back and then pushes the values into the
 * screen, quality, audio and localization systems. Reset restores groups to their defaults and
 * deletes their keys. LoadOnStart runs all of this before the first scene loads.
 */
using System;
using System.Collections.Generic;
using Beaudio;
using I2.Loc;
using UnityEngine;

namespace Lorbetor {
	/// <summary>
	/// The player's settings, kept in PlayerPrefs.
	/// </summary>
	static public class GameSettings {
		private const string DefaultHotKeysPath = "Settings/DefaultHotKeys";

		static private GameSettingsProperties s_Properties;
		static private HotKeysDatabase s_DefaultHotKeys;
		static private HotKeyBindings s_HotKeyBindings;

		/// <summary>
		/// If settings can be read and saved.
		/// </summary>
		static public bool available {
			// Always true, so callers can read and write settings without checking.
			get { return true; }
		}

		/// <summary>
		/// Every setting, loaded from PlayerPrefs on first use; each change is saved.
		/// </summary>
		static public GameSettingsProperties properties {
			get {
				// Built and loaded on demand if read before LoadOnStart has run.
				if (s_Properties == null) {
					s_Properties = new GameSettingsProperties();
					s_Properties.Load();
				}
				return s_Properties;
			}
		}

		/// <summary>
		/// The game's hot keys with their default keys.
		/// </summary>
		static public HotKeysDatabase defaultHotKeys {
			get {
				if (s_DefaultHotKeys == null) {
					s_DefaultHotKeys = Resources.Load<HotKeysDatabase>(DefaultHotKeysPath);
					// A missing asset is logged and replaced by an empty in-memory database. That
					// database stays cached, so later reads get a non-null database and log no
					// further error.
					if (s_DefaultHotKeys == null) {
						Debug.LogErrorFormat("[GameSettings] No hot keys database at Resources path '{0}'", DefaultHotKeysPath);
						s_DefaultHotKeys = ScriptableObject.CreateInstance<HotKeysDatabase>();
					}
				}
				return s_DefaultHotKeys;
			}
		}

		/// <summary>
		/// The keys the player has bound to the hot keys.
		/// </summary>
		static public HotKeyBindings hotKeyBindings {
			get {
				if (s_HotKeyBindings == null)
					s_HotKeyBindings = new HotKeyBindings(defaultHotKeys);
				return s_HotKeyBindings;
			}
		}

		/// <summary>
		/// Reads the saved settings when the game starts, so that they apply from its first scene (language, volume, video).
		/// </summary>
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
		static private void LoadOnStart() {
			// Clears the cached hot keys and replaces the properties, so nothing carries over from
			// an earlier play session when statics are kept. The hot keys rebuild on first use.
			s_DefaultHotKeys = null;
			s_HotKeyBindings = null;
			s_Properties = new GameSettingsProperties();
			s_Properties.Load();
		}

		#region Reset

		/// <summary>
		/// Resets every setting to its default.
		/// </summary>
		static public void ResetAll() {
			// Each setting deletes its own key first. DeleteAll then removes every PlayerPrefs key
			// of the game, not only the settings, and Save writes that to disk.
			properties.Reset(GameSettingsProperties.Group.All);
			hotKeyBindings.Reset();
			PlayerPrefs.DeleteAll();
			PlayerPrefs.Save();
		}

		/// <summary>
		/// Each group reset also saves. Debug settings have no reset method of their own and are
		/// reset only by ResetAll.
		/// </summary>
		static public void ResetAudio() {
			properties.Reset(GameSettingsProperties.Group.Audio);
		}

		static public void ResetGameplay() {
			properties.Reset(GameSettingsProperties.Group.Gameplay);
		}

		static public void ResetHUD() {
			properties.Reset(GameSettingsProperties.Group.HUD);
		}

		static public void ResetVideo() {
			properties.Reset(GameSettingsProperties.Group.Video);
		}

		static public void ResetVRCameraStep() {
			properties.Reset(GameSettingsProperties.Group.VRCameraStep);
		}

		static public void ResetVRCameraSmooth() {
			properties.Reset(GameSettingsProperties.Group.VRCameraSmooth);
		}

		/// <summary>
		/// Hot keys are outside the property groups, so only this method and ResetAll reset them.
		/// </summary>
		static public void ResetHotKeys() {
			hotKeyBindings.Reset();
		}

		#endregion // Reset
	}

	/// <summary>
	/// Every setting the game reads, with its default. Each one is saved to PlayerPrefs when it changes.
	/// </summary>
	public class GameSettingsProperties {
		/// <summary>
		/// Settings reset together.
		/// </summary>
		[Flags]
		public enum Group {
			/// <summary>
			/// Each group is a single bit, so groups combine with | and Reset tests them with
			/// &amp;; All is 0x7F.
			/// </summary>
			Audio = 0x01,
			Gameplay = 0x02,
			HUD = 0x04,
			Video = 0x08,
			VRCameraStep = 0x10,
			VRCameraSmooth = 0x20,
			Debug = 0x40,

			All = Audio | Gameplay | HUD | Video | VRCameraStep | VRCameraSmooth | Debug
		}

		[Serializable]
		public class VRTargetModeProperty : Property<VRTargetMode> {
			public VRTargetModeProperty() { }
			public VRTargetModeProperty(VRTargetMode inValue) : base(inValue) { }
		}

		/// <summary>
		/// Every stored key gets this prefix, so soundVolume is saved as "settings.soundVolume".
		/// </summary>
		private const string PrefsPrefix = "settings.";

		/// <summary>
		/// A non-generic base, so settings of every value type can share one list and be loaded and
		/// reset in one loop.
		/// </summary>
		private abstract class Setting {
			public string key;
			public Group group;

			public abstract void Load();
			public abstract void Reset();
		}

		private sealed class Setting<T> : Setting {
			public Property<T> property;
			public T defaultValue;
			public Func<string, T, T> read;
			public Action<string, T> write;
			public bool resetting;

			public override void Load() {
				string prefsKey = PrefsPrefix + key;
				// Raised while the stored value is assigned, so OnChanged does not write it back
				// and save once per setting. Other handlers on the property still run. The finally
				// clears the flag even if a read or a handler throws.
				resetting = true;
				try {
					// The read function runs only when the key exists. Its default argument covers
					// a stored value it cannot use.
					property.Value = PlayerPrefs.HasKey(prefsKey) ? read(prefsKey, defaultValue) : defaultValue;
				} finally {
					resetting = false;
				}
			}

			public override void Reset() {
				resetting = true;
				try {
					property.Value = defaultValue;
				} finally {
					resetting = false;
				}
				// Deleting the key, instead of storing the default, lets a later Load pick up
				// whatever default the code has then.
				PlayerPrefs.DeleteKey(PrefsPrefix + key);
			}

			public void OnChanged(T inValue) {
				if (resetting)
					return;
				// Every change saves immediately, so a value changed many times in a row is saved
				// that many times.
				write(PrefsPrefix + key, inValue);
				PlayerPrefs.Save();
			}
		}

		/// <summary>
		/// Settings are kept in registration order, which is also the order they are loaded and
		/// reset in.
		/// </summary>
		private readonly List<Setting> m_Settings = new List<Setting>();

		#region Audio

		public FloatProperty soundVolume { get; } = new FloatProperty();
		public FloatProperty musicVolume { get; } = new FloatProperty();

		#endregion // Audio

		#region Gameplay

		/// <summary>
		/// Language code chosen by the player; empty to follow the device's language. Takes effect on the next start.
		/// </summary>
		public StringProperty languageCode { get; } = new StringProperty(string.Empty);
		public BoolProperty saveOnContinue { get; } = new BoolProperty();
		public BoolProperty skipLevelIntros { get; } = new BoolProperty();
		public Property<int> undoLimit { get; } = new Property<int>();

		#endregion // Gameplay

		#region HUD

		public BoolProperty showTooltipGuides { get; } = new BoolProperty();
		public BoolProperty showCommandTips { get; } = new BoolProperty();
		public BoolProperty showGuideLines { get; } = new BoolProperty();
		public BoolProperty showJointsGuide { get; } = new BoolProperty();
		public BoolProperty showAdvancedProperties { get; } = new BoolProperty();
		public BoolProperty showBuildZoneBounds { get; } = new BoolProperty();
		public BoolProperty showRodXRays { get; } = new BoolProperty();
		public Property<JointMask> jointMask { get; } = new Property<JointMask>();
		public Property<DesktopCameraMode> desktopCameraMode { get; } = new Property<DesktopCameraMode>();
		public Property<Space> desktopGizmoToolSpace { get; } = new Property<Space>();
		public Property<Space> vrGizmoToolSpace { get; } = new Property<Space>();

		#endregion // HUD

		#region Video

		public Property<SerializedResolution> resolution { get; } = new Property<SerializedResolution>();
		public Property<FullScreenMode> fullScreenMode { get; } = new Property<FullScreenMode>();
		public Property<int> vSyncCount { get; } = new Property<int>();
		public Property<int> frameRateTarget { get; } = new Property<int>();
		public Property<int> antialiasing { get; } = new Property<int>();
		public Property<Quality> shadowQuality { get; } = new Property<Quality>();
		public Property<Quality> ambientOcclusionQuality { get; } = new Property<Quality>();

		#endregion // Video

		#region VR camera

		public VRTargetModeProperty vrTargetMode { get; } = new VRTargetModeProperty();
		public FloatProperty vrTargetRadius { get; } = new FloatProperty();
		public FloatProperty vrTargetHeight { get; } = new FloatProperty();
		public BoolProperty vrAutoStepTargetRotation { get; } = new BoolProperty();
		public FloatProperty vrTargetAngle { get; } = new FloatProperty();
		public BoolProperty vrStepPivotTarget { get; } = new BoolProperty();
		public BoolProperty vrTargetUI { get; } = new BoolProperty();
		public BoolProperty vrSmoothTargetRotation { get; } = new BoolProperty();
		public BoolProperty vrSmoothPivotTarget { get; } = new BoolProperty();

		#endregion // VR camera

		#region Debug

		public BoolProperty skipRobotValidation { get; } = new BoolProperty();
		public BoolProperty requireMicrocontrollers { get; } = new BoolProperty();
		public BoolProperty requireBatteries { get; } = new BoolProperty();
		public BoolProperty enforceBuildZoneBounds { get; } = new BoolProperty();
		public BoolProperty showExportButtons { get; } = new BoolProperty();
		public BoolProperty greenScreen { get; } = new BoolProperty();

		#endregion // Debug

		public GameSettingsProperties() {
			// Each key is the name the value is stored under. Renaming a key drops the player's
			// saved value for that setting, which then reads back as its default.
			Add(soundVolume, "soundVolume", Group.Audio, 1f);
			Add(musicVolume, "musicVolume", Group.Audio, 1f);

			Add(languageCode, "languageCode", Group.Gameplay, string.Empty);
			Add(saveOnContinue, "saveOnContinue", Group.Gameplay, true);
			Add(skipLevelIntros, "skipLevelIntros", Group.Gameplay, false);
			Add(undoLimit, "undoLimit", Group.Gameplay, 50);

			Add(showTooltipGuides, "showTooltipGuides", Group.HUD, true);
			Add(showCommandTips, "showCommandTips", Group.HUD, true);
			Add(showGuideLines, "showGuideLines", Group.HUD, true);
			Add(showJointsGuide, "showJointsGuide", Group.HUD, true);
			Add(showAdvancedProperties, "showAdvancedProperties", Group.HUD, false);
			Add(showBuildZoneBounds, "showBuildZoneBounds", Group.HUD, true);
			Add(showRodXRays, "showRodXRays", Group.HUD, true);
			Add(jointMask, "jointMask", Group.HUD, JointMask.All);
			Add(desktopCameraMode, "desktopCameraMode", Group.HUD, DesktopCameraMode.Standard);
			Add(desktopGizmoToolSpace, "desktopGizmoToolSpace", Group.HUD, Space.World);
			Add(vrGizmoToolSpace, "vrGizmoToolSpace", Group.HUD, Space.World);

			// Defaults to the display's current mode at the time this object is built, not a fixed
			// size.
			Add(resolution, "resolution", Group.Video, (SerializedResolution) Screen.currentResolution);
			Add(fullScreenMode, "fullScreenMode", Group.Video, FullScreenMode.FullScreenWindow);
			// vSyncCount 1 waits for one vertical blank per frame, a frame rate target of -1 lets
			// the platform choose, and antialiasing 2 takes two samples per pixel.
			Add(vSyncCount, "vSyncCount", Group.Video, 1);
			Add(frameRateTarget, "frameRateTarget", Group.Video, -1);
			Add(antialiasing, "antialiasing", Group.Video, 2);
			Add(shadowQuality, "shadowQuality", Group.Video, Quality.High);
			Add(ambientOcclusionQuality, "ambientOcclusionQuality", Group.Video, Quality.High);

			// VRCameraStep holds seven settings and VRCameraSmooth two, so resetting both groups
			// restores nine.
			Add(vrTargetMode, "vrTargetMode", Group.VRCameraStep, VRTargetMode.Step);
			Add(vrTargetRadius, "vrTargetRadius", Group.VRCameraStep, 2f);
			Add(vrTargetHeight, "vrTargetHeight", Group.VRCameraStep, 2f);
			Add(vrAutoStepTargetRotation, "vrAutoStepTargetRotation", Group.VRCameraStep, true);
			Add(vrTargetAngle, "vrTargetAngle", Group.VRCameraStep, 45f);
			Add(vrStepPivotTarget, "vrStepPivotTarget", Group.VRCameraStep, false);
			Add(vrTargetUI, "vrTargetUI", Group.VRCameraStep, true);
			Add(vrSmoothTargetRotation, "vrSmoothTargetRotation", Group.VRCameraSmooth, true);
			Add(vrSmoothPivotTarget, "vrSmoothPivotTarget", Group.VRCameraSmooth, false);

			Add(skipRobotValidation, "skipRobotValidation", Group.Debug, false);
			Add(requireMicrocontrollers, "requireMicrocontrollers", Group.Debug, false);
			Add(requireBatteries, "requireBatteries", Group.Debug, false);
			Add(enforceBuildZoneBounds, "enforceBuildZoneBounds", Group.Debug, true);
			Add(showExportButtons, "showExportButtons", Group.Debug, false);
			Add(greenScreen, "greenScreen", Group.Debug, false);

			// The engine handlers are subscribed after every Add, so assigning the defaults above
			// changes nothing on screen. The resolution handler uses the full-screen mode that is
			// current when it runs.
			resolution.OnValueChanged += (r) => Screen.SetResolution(r.width, r.height, fullScreenMode.Value, r.refreshRate);
			fullScreenMode.OnValueChanged += (m) => Screen.fullScreenMode = m;
			vSyncCount.OnValueChanged += (c) => QualitySettings.vSyncCount = c;
			frameRateTarget.OnValueChanged += (r) => Application.targetFrameRate = r;
			antialiasing.OnValueChanged += (s) => QualitySettings.antiAliasing = s;
			shadowQuality.OnValueChanged += (q) => QualitySettings.shadows = ToShadowQuality(q);
			soundVolume.OnValueChanged += (v) => AudioListener.volume = v;
			musicVolume.OnValueChanged += (v) => AudioEngine.Settings.musicVolume = v;
		}

		/// <summary>
		/// Reads the saved settings, applies the video settings, the sound and music volumes and the language.
		/// </summary>
		public void Load() {
			// Loads every stored value before applying any, so the resolution below is applied
			// with the loaded full-screen mode.
			for (int i = 0; i < m_Settings.Count; ++i)
				m_Settings[i].Load();

			// Applied directly, not through the change handlers, so the engine also matches
			// settings left at their defaults.
			SerializedResolution rez = resolution.Value;
			Screen.SetResolution(rez.width, rez.height, fullScreenMode.Value, rez.refreshRate);
			QualitySettings.vSyncCount = vSyncCount.Value;
			Application.targetFrameRate = frameRateTarget.Value;
			QualitySettings.antiAliasing = antialiasing.Value;
			QualitySettings.shadows = ToShadowQuality(shadowQuality.Value);
			AudioListener.volume = soundVolume.Value;
			AudioEngine.Settings.musicVolume = musicVolume.Value;

			if (!string.IsNullOrEmpty(languageCode.Value))
				LocalizationManager.CurrentLanguageCode = languageCode.Value;
		}

		/// <summary>
		/// Sets the settings of the given groups back to their defaults.
		/// </summary>
		public void Reset(Group inGroups) {
			for (int i = 0; i < m_Settings.Count; ++i) {
				// A setting resets if its group's bit is in inGroups. For example,
				// Reset(Group.Audio | Group.Video) restores both volumes and the seven video
				// settings.
				if ((m_Settings[i].group & inGroups) != 0)
					m_Settings[i].Reset();
			}
			// One save covers all the deleted keys.
			PlayerPrefs.Save();
		}

		#region Registration

		private void Add(Property<bool> inProperty, string inKey, Group inGroup, bool inDefault) {
			// Booleans are stored as int 1 or 0, and any non-zero int reads back as true.
			Add(inProperty, inKey, inGroup, inDefault, (k, d) => PlayerPrefs.GetInt(k, d ? 1 : 0) != 0, (k, v) => PlayerPrefs.SetInt(k, v ? 1 : 0));
		}

		private void Add(Property<int> inProperty, string inKey, Group inGroup, int inDefault) {
			Add(inProperty, inKey, inGroup, inDefault, (k, d) => PlayerPrefs.GetInt(k, d), (k, v) => PlayerPrefs.SetInt(k, v));
		}

		private void Add(Property<float> inProperty, string inKey, Group inGroup, float inDefault) {
			Add(inProperty, inKey, inGroup, inDefault, (k, d) => PlayerPrefs.GetFloat(k, d), (k, v) => PlayerPrefs.SetFloat(k, v));
		}

		private void Add(Property<string> inProperty, string inKey, Group inGroup, string inDefault) {
			// A null string is stored as empty.
			Add(inProperty, inKey, inGroup, inDefault, (k, d) => PlayerPrefs.GetString(k, d), (k, v) => PlayerPrefs.SetString(k, v ?? string.Empty));
		}

		/// <summary>
		/// Enums are stored by member name, so a renumbered member still loads, but a renamed or
		/// removed one falls back to the default. Flag combinations are written in the form
		/// ToString gives, which TryParse reads back.
		/// </summary>
		private void Add<T>(Property<T> inProperty, string inKey, Group inGroup, T inDefault) where T : struct, Enum {
			Add(inProperty, inKey, inGroup, inDefault,
				(k, d) => { T value; return Enum.TryParse(PlayerPrefs.GetString(k), out value) ? value : d; },
				(k, v) => PlayerPrefs.SetString(k, v.ToString()));
		}

		private void Add(Property<SerializedResolution> inProperty, string inKey, Group inGroup, SerializedResolution inDefault) {
			Add(inProperty, inKey, inGroup, inDefault,
				(k, d) => { SerializedResolution value; return SerializedResolution.TryParse(PlayerPrefs.GetString(k), out value) ? value : d; },
				(k, v) => PlayerPrefs.SetString(k, v.ToString()));
		}

		private void Add<T>(Property<T> inProperty, string inKey, Group inGroup, T inDefault, Func<string, T, T> inRead, Action<string, T> inWrite) {
			Setting<T> setting = new Setting<T>() {
				key = inKey,
				group = inGroup,
				property = inProperty,
				defaultValue = inDefault,
				read = inRead,
				write = inWrite
			};
			// The default is assigned before the writer subscribes, so registering stores nothing.
			// Subscribing first would write every default to PlayerPrefs.
			inProperty.Value = inDefault;
			inProperty.OnValueChanged += setting.OnChanged;
			m_Settings.Add(setting);
		}

		#endregion // Registration

		static private ShadowQuality ToShadowQuality(Quality inQuality) {
			// Off disables shadows, Low allows hard shadows only, and every other quality allows
			// soft shadows as well.
			switch (inQuality) {
				case Quality.Off: return ShadowQuality.Disable;
				case Quality.Low: return ShadowQuality.HardOnly;
				default: return ShadowQuality.All;
			}
		}
	}
}

namespace Lorbetor.Settings { }
