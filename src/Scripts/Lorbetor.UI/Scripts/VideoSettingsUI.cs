/*
 * Runs a video settings panel that links a set of dropdowns to the stored GameSettings properties.
 * Awake fills each dropdown once from the metadata option arrays and attaches its listener.
 * OnEnable then sets every dropdown silently from the current settings and subscribes to their
 * change events. A user pick writes a GameSettings property, and that property's callback maps the
 * value back to an option index with SetValueWithoutNotify, so the two directions do not feed each
 * other. Resolution picks apply at once and wait on a timed confirm panel. The antialiasing,
 * shadow and ambient occlusion indices are kept in step with a profile dropdown, whose index 0
 * stands for the custom combination.
 */
using System;
using BeauPools;
using BeauRoutine;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    public class VideoSettingsUI : MonoBehaviour
    {
        /// <summary>
        /// Cast to uint and passed to the confirm panel opened after a resolution pick, so it must
        /// not be negative.
        /// </summary>
        [SerializeField] private int m_AutoCancelResolutionTimeout = 30;

        /// <summary>
        /// Any resolution shorter than this is dropped from the list in every fullscreen mode.
        /// </summary>
        private const float k_MinSupportedHeight = 400.0f;

        [SerializeField] private LocalizedString m_ResolutionMessage = null;
        [SerializeField] private TMP_Dropdown m_ResolutionDropdown = null;
        [SerializeField] private TMP_Dropdown m_FullScreenModeDropdown = null;
        [SerializeField] private TMP_Dropdown m_VSyncDropdown = null;

        [SerializeField] private TMP_Dropdown m_ShadowsDropdown = null;
        [SerializeField] private TMP_Dropdown m_AmbientOcclusionDropdown = null;
        [SerializeField] private TMP_Dropdown m_AntialiasingDropdown = null;
        [SerializeField] private TMP_Dropdown m_ProfileDropdown = null;
        [SerializeField] private TMP_Dropdown m_FrameRateDropdown = null;

        [SerializeField] private Button m_ResetButton = null;
        [SerializeField] private TMP_Text m_ResetButtonText = null;

        [SerializeField] private VideoSettingsMetadata m_Metadata = null;

        [SerializeField] private LocalizedString m_ResetTitle = null;
        [SerializeField] private LocalizedString m_ResetMessage = null;

        /// <summary>
        /// Filtered resolution list whose indices match the resolution dropdown's options. When the
        /// current window size is not listed, it is replaced by a copy with that size prepended at
        /// index 0.
        /// </summary>
        private Resolution[] m_Resolutions = null;
        /// <summary>
        /// Indices restored when profile index 0 is picked. They are overwritten whenever the three
        /// quality dropdowns match no named profile.
        /// </summary>
        private VideoSettingsMetadata.ProfileOption m_CustomProfile = new VideoSettingsMetadata.ProfileOption();

        /// <summary>
        /// Runs once per component, so options are never added twice. These dropdown listeners stay
        /// attached across disable and enable, unlike the settings subscriptions.
        /// </summary>
        private void Awake()
        {
            InitResolutionDropdown();
            InitFullScreenModeDropdown();
            InitVSyncDropdown();
            InitAntialiasingDropdown();
            InitShadowDropdown();
            InitAmbientOcclusionDropdown();
            InitProfileDropdown();
            InitFrameRateDropdown();
        }

        private void OnEnable()
        {
            m_ResetButton.onClick.AddListener(OnResetClick);
            // The LocalizedString is converted to its translated text when assigned here.
            m_ResetButtonText.text = m_ResetTitle;

            var properties = GameSettings.properties;
            // Builds the list before subscribing, so the dropdown already shows the current size
            // when a change event arrives.
            RefreshResolutionDropdown();
            properties.resolution.OnValueChanged += OnResolutionChanged;

            // FindIndex gives -1 when the current mode has no matching option.
            m_FullScreenModeDropdown.SetValueWithoutNotify(Array.FindIndex(m_Metadata.fullScreenModeOptions,
                (o) => { return o.mode == Screen.fullScreenMode; }));
            properties.fullScreenMode.OnValueChanged += OnFullScreenModeChanged;

            m_AntialiasingDropdown.SetValueWithoutNotify(Array.FindIndex(m_Metadata.antialiasingOptions,
                (o) => { return o.samples == properties.antialiasing.Value; }));
            properties.antialiasing.OnValueChanged += OnAntiAliasingChanged;

            m_ShadowsDropdown.SetValueWithoutNotify(Array.FindIndex(m_Metadata.shadowOptions,
                (o) => { return o.quality == properties.shadowQuality.Value; }));
            properties.shadowQuality.OnValueChanged += OnShadowsChanged;

            m_AmbientOcclusionDropdown.SetValueWithoutNotify(Array.FindIndex(m_Metadata.ambientOcclusionOptions,
                (o) => { return o.quality == properties.ambientOcclusionQuality.Value; }));
            properties.ambientOcclusionQuality.OnValueChanged += OnAmbientOcclusionChanged;

            m_VSyncDropdown.SetValueWithoutNotify(Array.FindIndex(m_Metadata.vsyncOptions,
                (o) => { return o.count == properties.vSyncCount.Value; }));
            properties.vSyncCount.OnValueChanged += OnVSyncCountChanged;

            // Any vsync option past the first locks the frame rate dropdown, matching
            // OnVSyncDropdownChanged.
            m_FrameRateDropdown.interactable = m_VSyncDropdown.value > 0 ? false : true;
            m_FrameRateDropdown.SetValueWithoutNotify(GetFrameRateIndex(properties.frameRateTarget.Value));
            properties.frameRateTarget.OnValueChanged += OnFrameRateChanged;

            // Matches the restored quality indices to a named profile. With no match, the current
            // combination becomes the custom profile so that picking index 0 brings it back.
            if (SetProfile(m_AntialiasingDropdown.value, m_ShadowsDropdown.value, m_AmbientOcclusionDropdown.value) == 0)
            { 
                SetCustomProfile(m_AntialiasingDropdown.value, m_ShadowsDropdown.value,
                    m_AmbientOcclusionDropdown.value);
            }
        }

        /// <summary>
        /// The button listener and frame rate interactivity are reset unconditionally. Settings
        /// events are unsubscribed only while GameSettings.available is true.
        /// </summary>
        private void OnDisable()
        {
            m_ResetButton.onClick.RemoveListener(OnResetClick);
            m_FrameRateDropdown.interactable = true;

            if (GameSettings.available)
            {
                var properties = GameSettings.properties;
                properties.resolution.OnValueChanged -= OnResolutionChanged;
                properties.fullScreenMode.OnValueChanged -= OnFullScreenModeChanged;
                properties.vSyncCount.OnValueChanged -= OnVSyncCountChanged;
                properties.antialiasing.OnValueChanged -= OnAntiAliasingChanged;
                properties.shadowQuality.OnValueChanged -= OnShadowsChanged;
                properties.ambientOcclusionQuality.OnValueChanged -= OnAmbientOcclusionChanged;
                properties.frameRateTarget.OnValueChanged -= OnFrameRateChanged;
            }
        }

        /// <summary>
        /// A negative rate means the display's refresh rate. The loop takes the first option, in
        /// list order, whose rate is at least the input. For example, with options 0, 30, 60 and
        /// 120 and an input of 75, the loop stops at 120 and returns index 3. An input of 0 skips
        /// the loop and finds the option whose rate is exactly 0. An input above every option falls
        /// back to an exact match, or -1.
        /// </summary>
        private int GetFrameRateIndex(int inRate)
        {
            if (inRate < 0)
                inRate = Screen.currentResolution.refreshRate;

            for (int i = 0; i < m_Metadata.frameRateOptions.Length; i++)
            {
                if (inRate <= m_Metadata.frameRateOptions[i].rate && inRate != 0)
                {
                    inRate = m_Metadata.frameRateOptions[i].rate;
                    break;
                }
            }
            return Array.FindIndex(m_Metadata.frameRateOptions, (o) => { return o.rate == inRate; }); 
        }

        /// <summary>
        /// Index 0 of the profile options is the custom slot. A match at 0 and no match (-1) both
        /// select 0 and store the given indices as the custom profile. The returned index is what
        /// the profile dropdown now shows.
        /// </summary>
        private int SetProfile(int inAntiIndex, int inShadowIndex, int inAmbientIndex)
        {
            int option = Array.FindIndex(m_Metadata.profileOptions, (o) =>
            {
                return o.AmbientOcclusionOptionIndex == inAmbientIndex &&
                o.AntiAliasingOptionIndex == inAntiIndex &&
                o.ShadowsOptionIndex == inShadowIndex;
            });

            if (option <= 0)
            {
                SetCustomProfile(inAntiIndex, inShadowIndex, inAmbientIndex);
                option = 0;
            }

            m_ProfileDropdown.SetValueWithoutNotify(option);
            return option;
        }

        #region Init

        /// <summary>
        /// Only the listener is attached here. Options are rebuilt by RefreshResolutionDropdown on
        /// each enable and after resolution or mode changes.
        /// </summary>
        private void InitResolutionDropdown()
        {
            m_ResolutionDropdown.onValueChanged.AddListener(OnResolutionDropdownChanged);
        }

        private void InitProfileDropdown()
        {
            var profiles = m_Metadata.profileOptions;
            using (PooledList<TMP_Dropdown.OptionData> profileNames = PooledList<TMP_Dropdown.OptionData>.Create())
            {
                for (int i = 0; i < profiles.Length; ++i)
                {
                    profileNames.Add(new TMP_Dropdown.OptionData(profiles[i].name));
                }
                m_ProfileDropdown.AddOptions(profileNames);
            }

            m_ProfileDropdown.onValueChanged.AddListener(OnProfileDropdownChanged);

        }

        /// <summary>
        /// Assigning value rather than using SetValueWithoutNotify fires each quality dropdown's
        /// listener. That listener writes GameSettings, and the property callback then runs
        /// SetProfile again with the new indices. Index 0 applies the stored custom indices instead
        /// of the first option's own values.
        /// </summary>
        private void OnProfileDropdownChanged(int inIndex)
        {
            var option = m_Metadata.profileOptions[inIndex];
            if (inIndex <= 0)
            {
                m_AmbientOcclusionDropdown.value = m_CustomProfile.AmbientOcclusionOptionIndex;
                m_AntialiasingDropdown.value = m_CustomProfile.AntiAliasingOptionIndex;
                m_ShadowsDropdown.value = m_CustomProfile.ShadowsOptionIndex;
                return;
            }
            m_AmbientOcclusionDropdown.value = option.AmbientOcclusionOptionIndex;
            m_AntialiasingDropdown.value = option.AntiAliasingOptionIndex;
            m_ShadowsDropdown.value = option.ShadowsOptionIndex;

        }

        /// <summary>
        /// An option with rate 0 is labelled with its additional text alone. The option equal to
        /// the display's refresh rate also gets the recommended text, for example "60
        /// &lt;additional&gt; &lt;recommended&gt;" on a 60 Hz display.
        /// </summary>
        private void InitFrameRateDropdown()
        {
            var frame = m_Metadata.frameRateOptions;
            using (PooledList<TMP_Dropdown.OptionData> frameRates = PooledList<TMP_Dropdown.OptionData>.Create())
            {
                for (int i = 0; i < frame.Length; ++i)
                {
                    if (frame[i].rate == 0)
                    {
                        frameRates.Add(new TMP_Dropdown.OptionData(frame[i].additionalText));
                    } else if (frame[i].rate == Screen.currentResolution.refreshRate)
                    {
                        frameRates.Add(new TMP_Dropdown.OptionData(frame[i].rate.ToString() + " " + frame[i].additionalText + " " + m_Metadata.recommendedText));
                    } else
                    {
                        frameRates.Add(new TMP_Dropdown.OptionData(frame[i].rate.ToString() + " " + frame[i].additionalText));
                    }
                }
                m_FrameRateDropdown.AddOptions(frameRates);
            }

            m_FrameRateDropdown.onValueChanged.AddListener(OnFrameRateDropdownChanged);

        }

        /// <summary>
        /// Only records indices; nothing is applied to the dropdowns here.
        /// </summary>
        private void SetCustomProfile(int inAntiIndex, int inShadowIndex, int inAmbientIndex)
        {
            m_CustomProfile.AntiAliasingOptionIndex = inAntiIndex;
            m_CustomProfile.ShadowsOptionIndex = inShadowIndex;
            m_CustomProfile.AmbientOcclusionOptionIndex = inAmbientIndex;
        }

        /// <summary>
        /// Rebuilds the options from a freshly filtered list. FindResolutionIndex here reads the
        /// m_Resolutions just set by GetResolutions(true), and it also requires the current refresh
        /// rate to match.
        /// </summary>
        private void RefreshResolutionDropdown()
        {
            m_ResolutionDropdown.ClearOptions();
            Resolution[] resolutions = GetResolutions(true);
            int currentIndex = -1;

            using (PooledList<string> options = PooledList<string>.Create())
            {
                for (int i = 0; i < resolutions.Length; ++i)
                {
                    ref Resolution rez = ref resolutions[i];
                    options.Add(GetResolutionText(rez.width, rez.height, rez.refreshRate));
                }

                int currentWidth = Screen.width;
                int currentHeight = Screen.height;

                currentIndex = FindResolutionIndex(currentWidth, currentHeight);
                // The current window size is not in the list, so it is inserted as option 0. The
                // cached array gains the same entry at index 0, which keeps option indices and
                // array indices aligned. For example, a 1000x700 window on a 60 Hz display adds
                // "1000x700 (10:7) @ 60hz".
                if (currentIndex == -1)
                {
                    currentIndex = 0;
                    options.Insert(0, GetResolutionText(currentWidth, currentHeight, Screen.currentResolution.refreshRate));

                    Resolution currentRez = Screen.currentResolution;
                    currentRez.width = currentWidth;
                    currentRez.height = currentHeight;
                    m_Resolutions = new Resolution[resolutions.Length + 1];
                    m_Resolutions[0] = currentRez;
                    Array.Copy(resolutions, 0, m_Resolutions, 1, resolutions.Length);
                }

                m_ResolutionDropdown.AddOptions(options);
            }

            m_ResolutionDropdown.SetValueWithoutNotify(currentIndex);
        }

        /// <summary>
        /// Reduces the size by its GCD to get an aspect ratio. For example, 1920x1080 has a GCD of
        /// 120 and gives 16:9. A reduced width of 8 is doubled, so 1280x800 shows 16:10 instead of
        /// 8:5.
        /// </summary>
        private string GetResolutionText(int inWidth, int inHeight, int inRefreshRate)
        {
            uint gcd = GCD((uint) inWidth, (uint) inHeight);
            long aspectWidth = inWidth / (long) gcd;
            long aspectHeight = inHeight / (long) gcd;

            if (aspectWidth == 8)
            {
                aspectWidth *= 2;
                aspectHeight *= 2;
            }

            return string.Format("{0}x{1} ({2}:{3}) @ {4}hz", inWidth, inHeight, aspectWidth, aspectHeight, inRefreshRate);
        }

        private void InitFullScreenModeDropdown()
        {
            var opts = m_Metadata.fullScreenModeOptions;
            using (PooledList<TMP_Dropdown.OptionData> options = PooledList<TMP_Dropdown.OptionData>.Create())
            {
                for (int i = 0; i < opts.Length; ++i)
                {
                    options.Add(new TMP_Dropdown.OptionData(opts[i].name));
                }
                m_FullScreenModeDropdown.AddOptions(options);
            }
            m_FullScreenModeDropdown.onValueChanged.AddListener(OnFullScreenModeDropdownChanged);
        }

        private void InitVSyncDropdown()
        {
            var vsynco = m_Metadata.vsyncOptions;
            using (PooledList<TMP_Dropdown.OptionData> options = PooledList<TMP_Dropdown.OptionData>.Create())
            {
                for (int i = 0; i < vsynco.Length; ++i)
                {
                    options.Add(new TMP_Dropdown.OptionData(vsynco[i].name));
                }
                m_VSyncDropdown.AddOptions(options);
            }
            m_VSyncDropdown.onValueChanged.AddListener(OnVSyncDropdownChanged);
        }

        private void InitAntialiasingDropdown()
        {
            var anti = m_Metadata.antialiasingOptions;
            using (PooledList<TMP_Dropdown.OptionData> options = PooledList<TMP_Dropdown.OptionData>.Create())
            {
                for (int i = 0; i < anti.Length; ++i)
                {
                    options.Add(new TMP_Dropdown.OptionData(anti[i].name));
                }
                m_AntialiasingDropdown.AddOptions(options);
            }
            m_AntialiasingDropdown.onValueChanged.AddListener(OnAntialiasingDropdownChanged);
        }

        private void InitShadowDropdown()
        {
            var shadows = m_Metadata.shadowOptions;
            using (PooledList<TMP_Dropdown.OptionData> options = PooledList<TMP_Dropdown.OptionData>.Create())
            {
                for (int i = 0; i < shadows.Length; ++i)
                {
                    options.Add(new TMP_Dropdown.OptionData(shadows[i].name));
                }
                m_ShadowsDropdown.AddOptions(options);
            }
            m_ShadowsDropdown.onValueChanged.AddListener(OnShadowsDropdownChanged);
        }

        private void InitAmbientOcclusionDropdown()
        {
            var ao = m_Metadata.ambientOcclusionOptions;
            using (PooledList<TMP_Dropdown.OptionData> options = PooledList<TMP_Dropdown.OptionData>.Create())
            {
                for (int i = 0; i < ao.Length; ++i)
                {
                    options.Add(new TMP_Dropdown.OptionData(ao[i].name));
                }
                m_AmbientOcclusionDropdown.AddOptions(options);
            }
            m_AmbientOcclusionDropdown.onValueChanged.AddListener(OnAmbientOcclusionDropdownChanged);
        }

        #endregion // Init

        /// <summary>
        /// Recomputes only when asked or when nothing is cached. Otherwise it returns the cached
        /// array, including any entry prepended by RefreshResolutionDropdown.
        /// </summary>
        private Resolution[] GetResolutions(bool inRefresh = false)
        {
            if (inRefresh || m_Resolutions == null)
            {
                int width = Display.main.systemWidth;
                int height = Display.main.systemHeight;
                int currentRefresh = Screen.currentResolution.refreshRate;

                Resolution[] resolutions = Screen.resolutions;
                // True for every mode except exclusive fullscreen. Those modes are limited to the
                // system display size, keep one entry per size, and show the current refresh rate.
                // Exclusive fullscreen keeps every refresh rate the platform reports.
                bool fullscreen = Screen.fullScreenMode != FullScreenMode.ExclusiveFullScreen;
                using (PooledList<Resolution> resolutionsList = PooledList<Resolution>.Create(resolutions))
                {
                    // The loop walks backwards, so RemoveAt never shifts entries still to be
                    // visited. The duplicate check looks only at earlier entries, so the first
                    // occurrence of each size survives.
                    for (int i = resolutionsList.Count - 1; i >= 0; --i)
                    {
                        Resolution rez = resolutionsList[i];

                        // The 1.59 ratio keeps 16:10 (1.6) and wider. A size such as 1280x1024
                        // (1.25) is removed.
                        if (!fullscreen &&
                            (rez.height < k_MinSupportedHeight || ((float)rez.width / (float)rez.height) < 1.59f))
                        {
                            resolutionsList.RemoveAt(i);
                            continue;
                        }

                        if (fullscreen &&
                            (rez.height < k_MinSupportedHeight ||
                            rez.width > width ||
                            rez.height > height ||
                            resolutionsList.FindIndex(0, i, (r) => r.width == rez.width && r.height == rez.height) >= 0 ||
                            (((float)rez.width / (float)rez.height) < 1.59f)))
                        {
                            resolutionsList.RemoveAt(i);
                            continue;
                        }

                        if (fullscreen)
                        {
                            rez.refreshRate = currentRefresh;
                            resolutionsList[i] = rez;
                        }
                    }

                    // Orders entries by width descending, then height descending, then refresh
                    // rate ascending. For example, 1920x1080@60 sorts before 1920x1080@144, which
                    // sorts before 1600x900.
                    resolutionsList.Sort((a, b) =>
                    {
                        if (a.width == b.width && a.height == b.height)
                        {
                            return a.refreshRate.CompareTo(b.refreshRate);
                        }
                        else if (a.width == b.width)
                        {
                            return b.height.CompareTo(a.height);
                        }
                        else
                        {
                            return b.width.CompareTo(a.width);
                        }
                    });

                    m_Resolutions = resolutionsList.ToArray();
                }
            }

            return m_Resolutions;
        }

        /// <summary>
        /// Nothing happens if no confirm panel is current. On confirmation the frame rate dropdown
        /// is re-enabled before the video settings are reset.
        /// </summary>
        private void OnResetClick()
        {
            var panel = ConfirmPanelGetter.current;
            if (panel != null)
            {
                panel.Open((confirmed) =>
                {
                    if (confirmed)
                    {
                        m_FrameRateDropdown.interactable = true;
                        GameSettings.ResetVideo();
                    }
                }, m_ResetMessage, 0);
            }
        }

        /// <summary>
        /// The argument is ignored; the list is rebuilt from Screen. Both dropdowns stay locked
        /// until a 0.2-delay routine in RoutinePhase.Manual rebuilds the list.
        /// </summary>
        private void OnResolutionChanged(SerializedResolution inResolution)
        {
            m_ResolutionDropdown.interactable = false;
            m_FullScreenModeDropdown.interactable = false;
            Routine.StartDelay(() =>
            {
                RefreshResolutionDropdown();
                m_ResolutionDropdown.interactable = true;
                m_FullScreenModeDropdown.interactable = true;
            }, 0.2f).SetPhase(RoutinePhase.Manual);
        }

        /// <summary>
        /// Returns -1 when no entry has this size and the current refresh rate. Outside exclusive
        /// fullscreen every entry carries the current refresh rate, so only the size decides.
        /// </summary>
        private int FindResolutionIndex(int inWidth, int inHeight)
        {
            Resolution[] resolutions = GetResolutions();
            int refresh = Screen.currentResolution.refreshRate;
            return Array.FindIndex(resolutions, (r) => r.width == inWidth && r.height == inHeight && r.refreshRate == refresh);
        }

        /// <summary>
        /// The previous size and refresh rate are captured before the new resolution is applied, so
        /// a declined confirmation can restore them.
        /// </summary>
        private void OnResolutionDropdownChanged(int inIndex)
        {
            int lastWidth = Screen.width;
            int lastHeight = Screen.height;
            int lastRefresh = Screen.currentResolution.refreshRate;

            Resolution rez = GetResolutions()[inIndex];
            Screen.SetResolution(rez.width, rez.height, GameSettings.properties.fullScreenMode.Value, rez.refreshRate);

            ConfirmPanel panel = ConfirmPanelGetter.current;
            if (panel != null)
            {
                panel.Open((confirmed) =>
                {
                    if (confirmed)
                    {
                        // Stores the size Screen reports after the change, together with the
                        // current resolution's other fields, rather than the chosen list entry.
                        Resolution settingsRez = Screen.currentResolution;
                        settingsRez.width = Screen.width;
                        settingsRez.height = Screen.height;
                        GameSettings.properties.resolution.Value = settingsRez;
                    }
                    else
                    {
                        // Reselects the previous entry silently, so the dropdown listener does not
                        // fire again.
                        int index = FindResolutionIndex(lastWidth, lastHeight);
                        m_ResolutionDropdown.SetValueWithoutNotify(index);
                        Screen.SetResolution(lastWidth, lastHeight, GameSettings.properties.fullScreenMode.Value, lastRefresh);
                    }
                }, m_ResolutionMessage, (uint) m_AutoCancelResolutionTimeout);
            }
        }

        /// <summary>
        /// Uses the same locked, delayed rebuild as OnResolutionChanged. It also reselects the mode
        /// from Screen.fullScreenMode, because GetResolutions filters differently per mode.
        /// </summary>
        private void OnFullScreenModeChanged(FullScreenMode inMode)
        {
            m_ResolutionDropdown.interactable = false;
            m_FullScreenModeDropdown.interactable = false;

            Routine.StartDelay(() =>
            {
                int index = Array.FindIndex(m_Metadata.fullScreenModeOptions,
                    (o) => { return o.mode == Screen.fullScreenMode; });
                m_FullScreenModeDropdown.SetValueWithoutNotify(index);

                RefreshResolutionDropdown();
                m_ResolutionDropdown.interactable = true;
                m_FullScreenModeDropdown.interactable = true;
            }, 0.2f).SetPhase(RoutinePhase.Manual);
        }

        /// <summary>
        /// Only writes the setting. The dropdown is resynced later by OnFullScreenModeChanged.
        /// </summary>
        private void OnFullScreenModeDropdownChanged(int inIndex)
        {
            GameSettings.properties.fullScreenMode.Value = m_Metadata.fullScreenModeOptions[inIndex].mode;
        }

        private void OnVSyncCountChanged(int inCount)
        {
            int index = Array.FindIndex(m_Metadata.vsyncOptions, (o) => { return o.count == inCount; });
            m_VSyncDropdown.SetValueWithoutNotify(index);
        }

        /// <summary>
        /// Any vsync option past the first forces the frame rate target to the option matching the
        /// display's refresh rate and locks that dropdown. The first option unlocks it.
        /// </summary>
        private void OnVSyncDropdownChanged(int inIndex)
        {
            GameSettings.properties.vSyncCount.Value = m_Metadata.vsyncOptions[inIndex].count;
            if (inIndex > 0)
            {
                OnFrameRateDropdownChanged(GetFrameRateIndex(Screen.currentResolution.refreshRate));
                m_FrameRateDropdown.interactable = false;
            } else
            {
                m_FrameRateDropdown.interactable = true;
            }
        }

        /// <summary>
        /// Maps the stored rate through the same rounding as GetFrameRateIndex.
        /// </summary>
        private void OnFrameRateChanged(int inRate)
        {
            m_FrameRateDropdown.SetValueWithoutNotify(GetFrameRateIndex(inRate));
        }

        private void OnFrameRateDropdownChanged(int inIndex)
        {
            GameSettings.properties.frameRateTarget.Value = m_Metadata.frameRateOptions[inIndex].rate;
        }

        /// <summary>
        /// Resyncs the antialiasing dropdown from the stored sample count, then re-evaluates the
        /// profile against the other two dropdowns' current values.
        /// </summary>
        private void OnAntiAliasingChanged(int inSamples)
        {
            var settings = GameSettings.properties;
            int index = Array.FindIndex(m_Metadata.antialiasingOptions,
                    (m) => { return m.samples == inSamples; });
            m_AntialiasingDropdown.SetValueWithoutNotify(index);
            SetProfile(index, m_ShadowsDropdown.value, m_AmbientOcclusionDropdown.value);
        }

        /// <summary>
        /// Writes the sample count of the chosen option. The dropdown and profile are updated back
        /// through OnAntiAliasingChanged.
        /// </summary>
        private void OnAntialiasingDropdownChanged(int inIndex)
        {
            var samples = m_Metadata.antialiasingOptions[inIndex].samples;
            GameSettings.properties.antialiasing.Value = samples;
        }

        /// <summary>
        /// Same pattern as OnAntiAliasingChanged, for shadow quality.
        /// </summary>
        private void OnShadowsChanged(Quality inQuality)
        {
            var settings = GameSettings.properties;
            int index = Array.FindIndex(m_Metadata.shadowOptions,
                    (o) => { return o.quality == inQuality; });
            m_ShadowsDropdown.SetValueWithoutNotify(index);
            SetProfile(m_AntialiasingDropdown.value, index, m_AmbientOcclusionDropdown.value);
        }

        private void OnShadowsDropdownChanged(int inIndex)
        {
            var quality = m_Metadata.shadowOptions[inIndex].quality;
            GameSettings.properties.shadowQuality.Value = quality;
        }

        /// <summary>
        /// Same pattern as OnAntiAliasingChanged, for ambient occlusion quality.
        /// </summary>
        private void OnAmbientOcclusionChanged(Quality inQuality)
        {
            var settings = GameSettings.properties;
            int index = Array.FindIndex(m_Metadata.ambientOcclusionOptions,
                    (o) => { return o.quality == inQuality; });
            m_AmbientOcclusionDropdown.SetValueWithoutNotify(index);
            SetProfile(m_AntialiasingDropdown.value, m_ShadowsDropdown.value, index);
        }

        private void OnAmbientOcclusionDropdownChanged(int inIndex)
        {
            var quality = m_Metadata.ambientOcclusionOptions[inIndex].quality;
            GameSettings.properties.ambientOcclusionQuality.Value = quality;
        }

        /// <summary>
        /// Euclid's algorithm by repeated remainder. For 1920 and 1080 the pairs go 840/1080,
        /// 840/240, 120/240, 120/0, and the result is 120. If either input is 0, the other is
        /// returned.
        /// </summary>
        private static uint GCD(uint a, uint b)
        {
            while (a != 0 && b != 0)
            {
                if (a > b)
                    a %= b;
                else
                    b %= a;
            }

            if (a == 0)
                return b;
            else
                return a;
        }
    }
}
