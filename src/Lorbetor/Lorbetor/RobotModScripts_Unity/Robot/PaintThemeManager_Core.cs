/*
 * Manages paint themes, weight materials and the active paint-tool state for robot parts. It
 * builds the built-in themes lazily from the serialized resources, keeps the player's custom theme
 * list, and applies themes, per-slot color overrides and pattern overrides to a part or to every
 * part in its group. Active tool values live in fields whose setters broadcast only when the value
 * changes, through the messenger obtained in Init, so Init must run before any setter or
 * broadcasting method is used. Theme edits change the shared user list, broadcast a message, then
 * record an undo closure on the robot manager; the closure calls the inverse operation and
 * broadcasts an undo message naming the UI index to select. Robot data is copied out of this
 * manager and merged back into it, so custom themes travel with saved robots.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using BeauCast;
using BeauData;
using BeauPools;
using BeauRoutine;
using BeauUtil;
using Lorbetor.Materials;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// MonoBehaviour that holds the theme state. The static helpers below reach the live instance
    /// through the RobotManager singleton and work without it when none exists.
    /// </summary>
    public class PaintThemeManager : MonoBehaviour
    {
        /// <summary>
        /// Serialized source for built-in themes, weight materials, theme textures, cursors, undo
        /// labels and the localized default name; most methods dereference it without a null check.
        /// </summary>
        [SerializeField] private PaintResources m_Resources;

        private List<PaintTheme> m_AllBuiltInThemes;    // one instance of each: each variant of each built in theme
        /// <summary>
        /// Null until BuiltInWeightMaterials is first read, which fills it once.
        /// </summary>
        private List<WeightMaterial> m_BuiltInWeightMaterials;

        /// <summary>
        /// Created in Init and possibly replaced as a whole by MergeAssociatedData.
        /// RobotPaintThemes always lists it first, which is why undo messages add 1 to user-list
        /// indices.
        /// </summary>
        private PaintTheme m_DefaultPaintTheme;
        private Guid m_DefaultWeightMaterialId;
        private PaintTheme m_ActiveSpawnPartTheme;
        private PaintTheme m_ActivePaintToolRollerTheme;
        /// <summary>
        /// Init and every reset set this to the first ThemeTextures entry.
        /// </summary>
        private string m_ActiveTextureBrushPatternId;
        /// <summary>
        /// Starts white, but Init replaces it with the default theme's slot 1 color.
        /// </summary>
        private Color m_ActiveVertexColor = Color.white;
        private Messenger m_Messenger;
        private RobotManager m_RobotMgr;

        /// <summary>
        /// Bounds of the custom slot range passed to OverrideAllColors for a vertex fill; the low
        /// slot is also the one IsPartPaintable and Init read.
        /// </summary>
        public const int LOW_CUSTOM_COLORSLOT_IDX = 1;
        public const int HIGH_CUSTOM_COLORSLOT_IDX = 5;

        /// <summary>
        /// Reused scratch object that snapshots a part's override data before it is refreshed, so
        /// each assignment can detect a real change without allocating; because it is one shared
        /// field, assignments must not overlap.
        /// </summary>
        private LorbetorMaterialOverrideData m_TempMatOvrData = new LorbetorMaterialOverrideData();
        private LorbetorMaterialDefinition m_TempLorbetorMatDef = new LorbetorMaterialDefinition();

        /// <summary>
        /// Message types broadcast by the manager, all declared with the same Immediate().Force()
        /// options.
        /// </summary>
        public static class Message
        {
            public static readonly MsgType<UndoArgs> OnUndo = MsgType.Declare<UndoArgs>("PaintThemeManager.Undo").Immediate().Force();
            public static readonly MsgType OnRobotReset = MsgType.Declare("PaintThemeManager.RobotReset").Immediate().Force();
            public static readonly MsgType<PaintTheme> OnActivePaintRollerThemeChanged =
                MsgType.Declare<PaintTheme>("PaintThemeManager.ActivePaintRollerThemeChanged").Immediate().Force();
            public static readonly MsgType<PaintTheme> OnActiveSpawnPartThemeChanged =
                MsgType.Declare<PaintTheme>("PaintThemeManager.ActiveSpawnPartThemeChanged").Immediate().Force();
            public static readonly MsgType<string> OnActiveTextureBrushPatternIdChanged =
                MsgType.Declare<string>("PaintThemeManager.ActiveTextureBrushPatternIdChanged ").Immediate().Force();
            public static readonly MsgType<Color> OnActiveVertexColorChanged =
                MsgType.Declare<Color>("PaintThemeManager.OnActiveVertexColorChanged").Immediate().Force();
            public static readonly MsgType<PaintTheme> OnPaintThemePreview =
                MsgType.Declare<PaintTheme>("PaintThemeManager.PaintThemePreview").Immediate().Force();
            public static readonly MsgType<PaintTheme> OnPaintThemeModified =
                MsgType.Declare<PaintTheme>("PaintThemeManager.PaintThemeModified").Immediate().Force();
            public static readonly MsgType<PaintTheme> OnThemeInsert =
                MsgType.Declare<PaintTheme>("PaintThemeManager.ThemeInsert").Immediate().Force();
            public static readonly MsgType<PaintTheme> OnThemeRename =
                MsgType.Declare<PaintTheme>("PaintThemeManager.ThemeRename").Immediate().Force();
            public static readonly MsgType<PaintTool.PaintMode> OnPaintModeChange =
                MsgType.Declare<PaintTool.PaintMode>("PaintThemeManager.PaintModeChange").Immediate().Force();
            public static readonly MsgType OnResetThemesToDefault =
                MsgType.Declare("PaintThemeManager.ResetThemesToDefault").Immediate().Force();
            public static readonly MsgType<Part> OnRodPainted =
                MsgType.Declare<Part>("PaintThemeManager.OnRodPainted").Immediate().Force();

            /// <summary>
            /// Payload of OnUndo: the theme the undo touched, the index to select in the UI
            /// (user-list index plus one, because the default theme sits at index 0 of
            /// RobotPaintThemes), the operation the undo performed, and whether the UI must open.
            /// </summary>
            public struct UndoArgs
            {
                public string themeGuid;
                public int uiThemeToSelectIdx;
                public UndoOperation undoOperation;
                public bool forceUIOpen;
            }

            /// <summary>
            /// Names the operation the undo itself performed, which is the inverse of the recorded
            /// action: undoing an insert reports Delete, and undoing a delete reports Add.
            /// </summary>
            public enum UndoOperation
            {
                Add,
                Delete,
                Rename,
                Modify,
                ResetAll
            }
        }

        // can't default compare robomatdef, so use sorted set (and custom compare)
        private SortedSet<PaintTheme> m_cachedPaintThemes = new SortedSet<PaintTheme>(new PaintThemeNameComparer());
        /// <summary>
        /// Themes loaded for UI browsing. SortedSet uses the PaintThemeNameComparer for ordering,
        /// Contains and Add, so duplicates are judged by that comparer rather than by reference.
        /// </summary>
        public SortedSet<PaintTheme> CachedPaintThemes => m_cachedPaintThemes;

        /// <summary>
        /// Starts the load as a routine and returns at once; the callbacks run later, when the
        /// routine finishes.
        /// </summary>
        public void LoadThemeOneTime(string inFile, Action<PaintTheme> OnLoad, Action OnFail = null)
        {
            Routine.Start(LoadThemeOneTimeRoutine(inFile, OnLoad, OnFail));
        }

        /// <summary>
        /// Fails early when the file is absent, otherwise waits on a binary deserialization future.
        /// OnLoad receives the future converted to its PaintTheme, and this path never adds the
        /// theme to any list or cache.
        /// </summary>
        private IEnumerator LoadThemeOneTimeRoutine(string inFile, Action<PaintTheme> OnLoad, Action OnFail = null)
        {
            if (!File.Exists(inFile))
            {
                OnFail?.Invoke();
                yield break;
            }

            Future<PaintTheme> dataFuture = IOUtil.LoadDataFuture<PaintTheme>(this, inFile, format: Serializer.Format.Binary);
            yield return dataFuture.Wait();

            if (dataFuture.IsFailed())
            {
                UnityEngine.Debug.Log("Paint Theme future load failed: " + inFile);
                OnFail?.Invoke();
                yield break;
            }
            OnLoad?.Invoke(dataFuture);
        }

        // try and load the paint theme, if it doesn't already exist in the manager's dictionary
        public IEnumerator LoadPaintThemeForUI(string inFile, Action OnComplete = null)
        {
            // This method is itself the coroutine and the caller must run it. It has no
            // file-existence check, so a missing file goes through the future's failure path.
            Future<PaintTheme> dataFuture = IOUtil.LoadDataFuture<PaintTheme>(this, inFile, format: Serializer.Format.Binary);
            yield return dataFuture.Wait();

            if (dataFuture.IsFailed())
            {
                Debug.Log("Paint Theme future load failed: " + inFile);
                // OnComplete also fires on failure, so a caller cannot tell success from failure
                // through it.
                OnComplete?.Invoke();
                yield break;
            }
            PaintTheme paintThemeToValidate = dataFuture;

            // Only themes that pass IsSerializationValid and are not already in the set by the
            // comparer get cached; with a duplicate, the earlier instance stays.
            if (paintThemeToValidate.IsSerializationValid() && !m_cachedPaintThemes.Contains(paintThemeToValidate))
            {
                m_cachedPaintThemes.Add(paintThemeToValidate);
            }
            OnComplete?.Invoke();
        }

        /* 
         * 
         * GENERAL ROBOT THEMING API
         * 
         */

        // valid themes that the player can select for robot parts
        // includes Default, custom themes, and only valid built-ins if they don't match a non-default custom one
        private List<PaintTheme> m_UserPaintThemes = new List<PaintTheme>();
        /// <summary>
        /// Returns the live list, so callers that change it skip the undo records and messages that
        /// InsertTheme and DeleteTheme produce.
        /// </summary>
        public List<PaintTheme> userPaintThemes => m_UserPaintThemes;
        private List<WeightMaterial> m_UserWeightMaterials = new List<WeightMaterial>();
        public List<WeightMaterial> UserWeightMaterials => m_UserWeightMaterials;

        /// <summary>
        /// Built on first read and never rebuilt, so later changes to the resource theme lists are
        /// not reflected.
        /// </summary>
        public List<PaintTheme> AllBuiltInThemes
        {
            get
            {
                if (m_AllBuiltInThemes == null) { GenerateBuiltInThemes(); }
                return m_AllBuiltInThemes;
            }
        }
        /// <summary>
        /// Both filters are evaluated again on each enumeration of the lazily built list.
        /// </summary>
        public IEnumerable<PaintTheme> BuiltInLibraryPresetThemes => AllBuiltInThemes.Where(x => x.IsBuiltInLibraryPreset);
        public IEnumerable<PaintTheme> BuiltInSolidColorThemes => AllBuiltInThemes.Where(x => x.IsBuiltIn && !x.IsBuiltInLibraryPreset);

        /// <summary>
        /// Player-selectable list with the default theme prepended: index 0 is the default, and
        /// user theme i appears at i + 1.
        /// </summary>
        public IEnumerable<PaintTheme> RobotPaintThemes => m_UserPaintThemes.Prepend(m_DefaultPaintTheme);
        /// <summary>
        /// Same as RobotPaintThemes but drops user themes that value-equal any built-in theme; the
        /// nested Count scan costs users times built-ins comparisons on each enumeration.
        /// </summary>
        public IEnumerable<PaintTheme> RobotPaintThemesIgnoreBuiltIn => m_UserPaintThemes.Where(pt => AllBuiltInThemes.Count(builtIn => builtIn.IsValueEquals(pt)) == 0).Prepend(m_DefaultPaintTheme);

        public List<WeightMaterial> BuiltInWeightMaterials
        {
            get
            {
                if (m_BuiltInWeightMaterials == null) { GenerateBuiltInWeightMaterials(); }
                return m_BuiltInWeightMaterials;
            }
        }

        public List<ThemeTextureData> ThemeTextureDataList => m_Resources.ThemeTextures;
        /// <summary>
        /// Finds the texture data by pattern id and falls back to the first entry for an unknown or
        /// null id; this fallback needs ThemeTextures to hold at least one entry.
        /// </summary>
        public ThemeTextureData GetThemeTextureData(string inPatternId)
        {
            ThemeTextureData defaultData = ThemeTextureDataList.Where(x => x.PatternID == inPatternId).FirstOrDefault();
            if (defaultData == null) { defaultData = ThemeTextureDataList[0]; }
            return defaultData;
        }

        public PaintTheme defaultPaintTheme => m_DefaultPaintTheme;
        public Guid defaultWeightMaterialId => m_DefaultWeightMaterialId;

        /// <summary>
        /// Assigning the current value does nothing. A new value is stored before the broadcast, so
        /// listeners that read the property get the new theme.
        /// </summary>
        public PaintTheme ActiveSpawnPartTheme
        {
            get => m_ActiveSpawnPartTheme;
            set
            {
                if (value != m_ActiveSpawnPartTheme)
                {
                    m_ActiveSpawnPartTheme = value;
                    m_Messenger.Broadcast(Message.OnActiveSpawnPartThemeChanged, value);
                }
            }
        }
        /// <summary>
        /// Same store-then-broadcast rule as the spawn theme; FixActiveThemeTools and the resets
        /// assign through this setter, so they also notify listeners.
        /// </summary>
        public PaintTheme ActivePaintToolRollerTheme
        {
            get => m_ActivePaintToolRollerTheme;
            set
            {
                if (value != m_ActivePaintToolRollerTheme)
                {
                    m_ActivePaintToolRollerTheme = value;
                    m_Messenger.Broadcast(Message.OnActivePaintRollerThemeChanged, value);
                }
            }
        }

        /// <summary>
        /// Compared as strings by value, so assigning an equal id does not broadcast again.
        /// </summary>
        public string ActiveTextureBrushPatternId
        {
            get => m_ActiveTextureBrushPatternId;
            set
            {
                if (value != m_ActiveTextureBrushPatternId)
                {
                    m_ActiveTextureBrushPatternId = value;
                    m_Messenger.Broadcast(Message.OnActiveTextureBrushPatternIdChanged, value);
                }
            }
        }

        #region Paint Tool

        private PaintTool.PaintMode m_ActivePaintToolMode;

        [HideInInspector]
        public PaintTool.PaintMode activePaintToolMode
        {
            get
            {
                return m_ActivePaintToolMode;
            }

            set
            {
                // Broadcasts OnPaintModeChange only on an actual mode change;
                // GetActiveCursorTexture reads this mode to pick a cursor.
                if (m_ActivePaintToolMode != value)
                {
                    m_ActivePaintToolMode = value;
                    m_Messenger.Broadcast(Message.OnPaintModeChange, value);
                }
            }
        }

        [HideInInspector]
        public Color activeVertexColor
        {
            get
            {
                return m_ActiveVertexColor;
            }

            set
            {
                // Setting Color.clear makes the fill and slot assignments below clear overrides
                // instead of painting.
                if (m_ActiveVertexColor != value)
                {
                    m_ActiveVertexColor = value;
                    m_Messenger.Broadcast(Message.OnActiveVertexColorChanged, value);
                }
            }
        }

        #endregion

        #region Weight Material

        /// <summary>
        /// Reaches the manager through the RobotManager singleton and returns Guid.Empty when none
        /// exists; Init uses the medium guid as the default weight material.
        /// </summary>
        public static Guid lightMaterialGuid => BeauUtil.Singleton<RobotManager>.Exists ? BeauUtil.Singleton<RobotManager>.I.paintThemeManager.m_Resources.LightMaterialData.Guid : Guid.Empty;
        public static Guid mediumMaterialGuid => BeauUtil.Singleton<RobotManager>.Exists ? BeauUtil.Singleton<RobotManager>.I.paintThemeManager.m_Resources.MediumMaterialData.Guid : Guid.Empty;
        public static Guid heavyMaterialGuid => BeauUtil.Singleton<RobotManager>.Exists ? BeauUtil.Singleton<RobotManager>.I.paintThemeManager.m_Resources.HeavyMaterialData.Guid : Guid.Empty;

        #endregion

        #region Initialize

        /// <summary>
        /// Adds the PaintThemesBuiltIn entries first and the LibraryThemesBuiltIn entries second,
        /// so the combined order comes from the resource asset; the two loops pass different flags
        /// to CreateNewBuiltInTheme.
        /// </summary>
        private void GenerateBuiltInThemes()
        {
            m_AllBuiltInThemes = new List<PaintTheme>();
            foreach (BuiltInPaintThemeData themeData in m_Resources.PaintThemesBuiltIn)
            {
                m_AllBuiltInThemes.Add(PaintTheme.CreateNewBuiltInTheme(themeData, false));
            }
            foreach (BuiltInPaintThemeData themeData in m_Resources.LibraryThemesBuiltIn)
            {
                m_AllBuiltInThemes.Add(PaintTheme.CreateNewBuiltInTheme(themeData, true));
            }
        }

        /// <summary>
        /// One WeightMaterial is created per resource entry, in resource order.
        /// </summary>
        private void GenerateBuiltInWeightMaterials()
        {
            m_BuiltInWeightMaterials = new List<WeightMaterial>();
            foreach (BuiltInWeightMaterialData weightMaterialData in m_Resources.WeightMaterialsBuiltIn)
            {
                m_BuiltInWeightMaterials.Add(WeightMaterial.CreateNewBuiltInMaterial(weightMaterialData));
            }
        }

        #endregion

        #region Part Theme Operations

        // can a preset be assigned as a theme to this part?
        public static bool IsPartPatternValid(Part inPart)
        {
            // Needs material, metadata and the cosmetic-texture flag; unlike IsPartPaintable, it
            // never looks at the color slots.
            return inPart.material != null && inPart.metadata != null && inPart.metadata.isCosmeticTextureValid;
        }

        // will a vertex color get assigned to this part?
        public static bool IsPartPaintable(Part part)
        {
            // Slot 1, the first custom slot, must be enabled in the current definition; this
            // assumes a set material has metadata and a definition with at least two slots.
            return part.material != null && part.material.currentDefinition.colorSlots[1].Enabled && part.metadata.isPaintable;
        }

        // can a pre-made color set (theme preset) be applied to this part?
        public static bool IsPartPaintInherit(Part part)
        {
            // AssignTheme and ClearThemeToPrefab branch on this: inheriting parts get the default
            // theme back, while the others revert to their prefab look.
            return part.material != null && part.metadata.inheritsPlayerDefaultTheme;
        }

        // if we should assign a theme to this part upon placement, don't use the default if leg or certain other types, we want default mediums
        public bool ShouldPartInheritSpawnTheme(PartMetadata inMeta)
        {
            // With the default theme active, a part whose metadata does not inherit gets false and
            // keeps its own look. With any other theme active, every part gets true. A null active
            // theme always gives false.
            return ActiveSpawnPartTheme != null && (ActiveSpawnPartTheme != defaultPaintTheme || inMeta.inheritsPlayerDefaultTheme);
        }

        // checks slot count and direct indices into material definition for non-null colors, returns whether any custom colors exist
        public static bool IsPartCustomSixColored(Part part)
        {
            // Parts without a renderer, or still on the shared default preset, never count,
            // whatever their slots hold.
            if (part.lorbetorMaterialRenderer == null) { return false; }
            if (part.lorbetorMaterialRenderer.Preset == MaterialDatabase.defaultPreset) { return false; }

            var materialDef = part.lorbetorMaterialRenderer.Preset.definition;
            // Only slot 0 and slots from index 6 up count, and the custom range 1 to 5 is skipped.
            // Example: with 8 slots where only slot 7 is enabled the result is true; with only
            // slots 1 to 5 enabled it is false.
            if (materialDef.colorSlots.Length != 0 && materialDef.colorSlots[0].Enabled) { return true; }
            for (int i = 6; i < materialDef.colorSlots.Length; i++)
            {
                if (materialDef.colorSlots[i].Enabled) { return true; }
            }
            return false;
        }

        /*
        * Assigments
        */

        // clears will also clear all overrides. usefull for applying themes to all other parts
        // togroup will try and apply a theme to all other parts in the same group
        public static bool AssignTheme(Part inPart, PaintTheme inTheme, bool clearOverrides = false, bool tryApplyToGroup = false)
        {
            // The result is true when any part's theme id changed or, with clearOverrides, when
            // any override was cleared.
            bool result = false;

            PaintTheme assignedTheme = inTheme;

            // if builtin theme, replace. if custom: only check once
            if (BeauUtil.Singleton<RobotManager>.Exists)
            {
                PaintThemeManager paintMgr = BeauUtil.Singleton<RobotManager>.I.paintThemeManager;
                // Built-in themes and themes flagged for the on-robot check are swapped for a
                // user-list theme with equal values, inserting a copy if none exists, so parts
                // take a user theme's guid. Without a RobotManager the given theme is used as is.
                if (inTheme.IsBuiltIn || inTheme.RequiresOnRobotCheck)
                {
                    assignedTheme = InsertThemeIfNotExist(inTheme, paintMgr);
                }
            }

            // The group path assigns to every part in the group, inPart included, and reports true
            // if any part changed; a part without a group takes the single-part path.
            if (tryApplyToGroup && inPart.group != null)
            {
                ReadOnlyCollection<Part> parts = inPart.group.parts;
                for (int i = 0; i < parts.Count; i++)
                {
                    if (AssignTheme_Internal(parts[i], assignedTheme)) { result = true; }
                }
            }
            else
            {
                result = AssignTheme_Internal(inPart, assignedTheme);
            }

            // ClearAllPartOverrides is evaluated before !result, so overrides get cleared even
            // when the assignment already changed something.
            if (clearOverrides && ClearAllPartOverrides(inPart, tryApplyToGroup) && !result)
            {
                result = true;
            }

            return result;
        }

        // returns the newly inserted theme, or the the same theme if it already existed
        private static PaintTheme InsertThemeIfNotExist(PaintTheme inTheme, PaintThemeManager paintMgr)
        {
            // Matches by IsValueEquals, not by guid, so a built-in with the same values as an
            // existing user theme reuses that user theme instead of adding another.
            var matchingThemes = paintMgr.userPaintThemes.Where(x => x.IsValueEquals(inTheme));
            PaintTheme match = matchingThemes.FirstOrDefault();
            if (match == null)
            {
                // The new customizable theme keeps the source's name and copies its color values
                // from the source definition.
                PaintTheme createdPresetTheme = PaintTheme.CreateCustomizableTheme(inTheme.themeName);
                createdPresetTheme.definition.SetColorValuesFrom(inTheme.definition, true, 0, 9);

                // -1 appends the copy, and false keeps the UI closed when this insert is later
                // undone.
                paintMgr.InsertTheme(createdPresetTheme, -1, inForceUIOpenOnUndo: false);
                match = createdPresetTheme;
            }

            // Runs on both the found and the inserted path, so tool selections that still hold the
            // replaced theme move to the user-list theme.
            FixActiveThemeTools(inTheme, match, paintMgr);
            return match;
        }

        // assigned tool themes when loaded on-robot from an external source need to be corrected
        private static void FixActiveThemeTools(PaintTheme checkTheme, PaintTheme toTheme, PaintThemeManager paintMgr)
        {
            // Only flagged themes are redirected, and they are matched by guid, so a deserialized
            // copy with the same guid also matches. The roller is checked first and the spawn
            // theme only when the roller did not match. Clearing the flag means a later assignment
            // of a non-built-in theme skips the user-list lookup.
            if (checkTheme.RequiresOnRobotCheck)
            {
                if (paintMgr.ActivePaintToolRollerTheme.themeGuid == checkTheme.themeGuid)
                {
                    paintMgr.ActivePaintToolRollerTheme = toTheme;
                }
                else if (paintMgr.ActiveSpawnPartTheme.themeGuid == checkTheme.themeGuid)
                {
                    paintMgr.ActiveSpawnPartTheme = toTheme;
                }
                checkTheme.RequiresOnRobotCheck = false;
            }
        }

        // assign theme identical to another shared theme, eg. default or named presets
        private static bool AssignTheme_Internal(Part inPart, PaintTheme inTheme)
        {
            // Unpaintable parts are left untouched and report no change.
            if (!IsPartPaintable(inPart)) { return false; }

            // Change is judged only by theme id, read before the id is overwritten. The variant
            // definition is applied either way, so reapplying the same theme refreshes the
            // material but returns false.
            bool hasChanged = inPart.paintThemeId != inTheme.themeGuid;

            inTheme.AssignVariantDefinition(inPart);

            inPart.paintThemeId = inTheme.themeGuid;
            // Because this method is static it broadcasts through Messenger.Root, and only when
            // the id changed on a rod.
            if (hasChanged && inPart.partType == PartType.Rod && Messenger.Root != null)
            {
                Messenger.Root.Broadcast(Message.OnRodPainted, inPart);
            }

            return hasChanged;
        }

        // vertex color assignment
        // assigns overrides to the base lorbetor material, within the material's shared render material block
        // applying instances of paint themes will reset vertex color values, as is intended
        public bool AssignOverrideFillColor(Part inPart, bool tryApplyToGroup = false)
        {
            // Color.clear works as an eraser: the fill then removes all overrides instead of
            // painting.
            if (activeVertexColor == Color.clear)
            {
                return ClearAllPartOverrides(inPart, tryApplyToGroup);
            }

            bool result = false;

            if (tryApplyToGroup && inPart.group != null)
            {
                ReadOnlyCollection<Part> parts = inPart.group.parts;
                for (int i = 0; i < parts.Count; i++)
                {
                    if (AssignOverrideFillColor_Internal(parts[i])) { result = true; }
                }
            }
            else
            {
                result = AssignOverrideFillColor_Internal(inPart);
            }

            return result;
        }

        private bool AssignOverrideFillColor_Internal(Part inPart)
        {
            bool isDirty = false;
            if (IsPartPaintable(inPart))
            {
                // Overrides the custom slot range with the active color; SyncChanges then pushes
                // the overrides into the material before they are copied out.
                inPart.material.OverrideAllColors(activeVertexColor, LOW_CUSTOM_COLORSLOT_IDX, HIGH_CUSTOM_COLORSLOT_IDX);
                inPart.material.SyncChanges();

                // force a sync of clean material or the equality after assignment will never be true
                m_TempMatOvrData.CopyValuesFrom(inPart.materialOverrideData);
                inPart.materialOverrideData.CopyValuesFrom(inPart.material);
                // Dirty only when the refreshed data differs from the snapshot taken just before,
                // so painting a part with the color it already has returns false and sends no rod
                // message.
                isDirty = !m_TempMatOvrData.DataEquals(inPart.materialOverrideData);
            }

            if (isDirty && inPart.partType == PartType.Rod)
            {
                // Instance methods broadcast through the manager's own messenger, while the static
                // ones use Messenger.Root.
                m_Messenger.Broadcast(PaintThemeManager.Message.OnRodPainted, inPart);
            }

            return isDirty;
        }


        public bool AssignOverrideColorBySlot(Part inPart, string inColorSlotName, bool tryApplyToGroup = false)
        {
            // Clear works as an eraser here too, but only for the named slot.
            if (activeVertexColor == Color.clear)
            {
                return ClearPartOverrideBySlot(inPart, inColorSlotName, tryApplyToGroup);
            }

            bool result = false;

            if (tryApplyToGroup && inPart.group != null)
            {
                ReadOnlyCollection<Part> parts = inPart.group.parts;
                for (int i = 0; i < parts.Count; i++)
                {
                    if (AssignOverrideFillColorByIdx_Internal(parts[i], inColorSlotName)) { result = true; }
                }
            }
            else
            {
                result = AssignOverrideFillColorByIdx_Internal(inPart, inColorSlotName);
            }

            return result;
        }

        /// <summary>
        /// Same snapshot-and-compare as the fill, limited to the one named slot.
        /// </summary>
        private bool AssignOverrideFillColorByIdx_Internal(Part inPart, string inColorSlotName)
        {
            bool isDirty = false;
            if (IsPartPaintable(inPart))
            {
                inPart.material.OverrideColor(inColorSlotName, activeVertexColor);
                inPart.material.SyncChanges();

                // force a sync of clean material or the equality after assignment will never be true
                m_TempMatOvrData.CopyValuesFrom(inPart.materialOverrideData);
                inPart.materialOverrideData.CopyValuesFrom(inPart.material);
                isDirty = !m_TempMatOvrData.DataEquals(inPart.materialOverrideData);
            }

            if (isDirty && inPart.partType == PartType.Rod)
            {
                m_Messenger.Broadcast(PaintThemeManager.Message.OnRodPainted, inPart);
            }

            return isDirty;
        }

        /*
         * Clearing methods 
         */

        #region Clear

        public bool ClearPartOverrideBySlot(Part inPart, string inColorSlotName, bool tryApplyToGroup = false)
        {
            bool result = false;

            if (tryApplyToGroup && inPart.group != null)
            {
                ReadOnlyCollection<Part> parts = inPart.group.parts;
                for (int i = 0; i < parts.Count; i++)
                {
                    if (ClearPartOverrideBySlot_Internal(parts[i], inColorSlotName)) { result = true; }
                }
            }
            else
            {
                result = ClearPartOverrideBySlot_Internal(inPart, inColorSlotName);
            }

            return result;
        }

        public bool ClearPartOverrideBySlot_Internal(Part inPart, string inColorSlotName)
        {
            bool isDirty = false;
            if (IsPartPaintable(inPart))
            {
                // Dirty comes from ClearColorOverride's own return value rather than a snapshot
                // comparison; the override data is refreshed either way.
                isDirty = inPart.material.ClearColorOverride(inColorSlotName);
                inPart.material.SyncChanges();
                inPart.materialOverrideData.CopyValuesFrom(inPart.material);
            }

            if (isDirty && inPart.partType == PartType.Rod)
            {
                m_Messenger.Broadcast(PaintThemeManager.Message.OnRodPainted, inPart);
            }

            return isDirty;
        }

        // returns whether any clearing happened
        public static bool ClearAllPartOverrides(Part inPart, bool tryApplyToGroup = false)
        {
            bool result = false;

            if (tryApplyToGroup && inPart.group != null)
            {
                ReadOnlyCollection<Part> parts = inPart.group.parts;
                for (int i = 0; i < parts.Count; i++)
                {
                    if (ClearAllPartOverrides_Internal(parts[i])) { result = true; }
                }
            }
            else
            {
                result = ClearAllPartOverrides_Internal(inPart);
            }

            return result;
        }

        private static bool ClearAllPartOverrides_Internal(Part inPart)
        {
            bool hadOverrides = false; // check if any props were non-standard (aka must be non-default and therefore dirty)
            if (IsPartPaintable(inPart))
            {
                // Any non-empty override array counts as having had overrides. The pattern
                // override is also reset to empty, but that does not affect the result.
                hadOverrides = inPart.material.ColorOverrides.Length != 0;
                inPart.material.ClearAllColorOverrides();
                inPart.material.patternOverrideId = String.Empty;
                inPart.material.SyncChanges();
                inPart.materialOverrideData.CopyValuesFrom(inPart.material);
            }
            // Static path, so the rod notice goes through Messenger.Root and only when that
            // messenger exists.
            if (hadOverrides && inPart.partType == PartType.Rod && Messenger.Root != null)
            {
                Messenger.Root.Broadcast(PaintThemeManager.Message.OnRodPainted, inPart);
            }

            return hadOverrides;
        }

        public static void ClearThemeToPrefab(Part part)
        {
            // Inheriting parts are left alone. The rest reset their renderer to its preset, drop
            // their theme id to an empty string, and lose all overrides.
            if (!IsPartPaintInherit(part) && part.lorbetorMaterialRenderer != null)
            {
                part.lorbetorMaterialRenderer.ResetToPreset();
                part.paintThemeId = String.Empty;
                ClearAllPartOverrides(part);
            }
        }
        #endregion 

        /*
          * Material Override: assigns an individual part to use a material with a different pattern
        */
        #region Material Fx
        public bool AssignMaterialOverride(Part inPart, string inPatternId, bool tryApplyToGroup)
        {
            bool result = false;

            if (tryApplyToGroup && inPart.group != null)
            {
                ReadOnlyCollection<Part> parts = inPart.group.parts;
                for (int i = 0; i < parts.Count; i++)
                {
                    if (AssignMaterialOverride_Internal(parts[i], inPatternId)) { result = true; }
                }
            }
            else
            {
                result = AssignMaterialOverride_Internal(inPart, inPatternId);
            }

            return result;
        }

        public bool AssignMaterialOverride_Internal(Part inPart, string inPatternId)
        {
            bool isDirty = false;
            // Gated by IsPartPatternValid rather than IsPartPaintable, and unlike the color paths
            // it sends no rod message.
            if (IsPartPatternValid(inPart))
            {
                inPart.material.patternOverrideId = inPatternId;
                inPart.material.SyncChanges();

                // force a sync of clean material or the equality after assignment will never be true
                m_TempMatOvrData.CopyValuesFrom(inPart.materialOverrideData);
                inPart.materialOverrideData.CopyValuesFrom(inPart.material);
                // The same snapshot comparison as the color paths: setting the pattern a part
                // already uses returns false.
                isDirty = !m_TempMatOvrData.DataEquals(inPart.materialOverrideData);
            }

            return isDirty;
        }
        #endregion
        #endregion

        #region Init/Manage Themes

        /// <summary>
        /// Must run before anything that broadcasts, because m_Messenger is null until here. The
        /// active themes are assigned through their setters, so the first change messages fire
        /// during Init.
        /// </summary>
        internal void Init(RobotManager inRobotMgr)
        {
            m_RobotMgr = inRobotMgr;
            m_Messenger = Messenger.Require(this);

            m_DefaultPaintTheme = PaintTheme.CreateNewDefaultTheme(m_Resources);
            // Gives Guid.Empty if the RobotManager singleton does not exist yet at this point.
            m_DefaultWeightMaterialId = mediumMaterialGuid;

            ActiveSpawnPartTheme = m_DefaultPaintTheme;
            ActivePaintToolRollerTheme = m_DefaultPaintTheme;
            // The vertex brush starts with the default theme's first custom slot color.
            activeVertexColor = m_DefaultPaintTheme.definition.colorSlots[LOW_CUSTOM_COLORSLOT_IDX].Color;
            // Assumes ThemeTextures has at least one entry.
            ActiveTextureBrushPatternId = ThemeTextureDataList[0].PatternID;
        }

        // PAINT DATA STAYS SAME IN BUILDER AND LOCAL ROBOT EDITOR, BUT RESETS FOR OTHER ROBOTS
        // DATA IS ALSO GLOBAL TO THE GAME AND SAVED AS APPDATA
        // FOR NOW, THIS IS SHARED ACROSS ALL CHARACTERS ON A USER'S MACHINE
        // DATA SAVED WITH COSMETIC ROBOT DATA AS WELL FOR LOADING ON MULTIPLAYER
        public void GetAssociatedData(RobotData inRobotData)
        {
            Debug.Log("[PaintThemeManager] GetAssociatedData");
            // Replaces the robot data's list with the current user themes. AddRange copies
            // references, so the theme objects and the default theme are shared with the robot
            // data, not duplicated.
            inRobotData.userPaintThemes.Clear();
            inRobotData.userPaintThemes.AddRange(m_UserPaintThemes);
            inRobotData.defaultPaintTheme = m_DefaultPaintTheme;
        }

        // DATA IS GLOBAL BETWEEN CHARS, BUT ONLY IS ALTERED WHEN THE BUILD ROBOT'S DATA IS MERGED ON TOP
        // THIS MEANS ANY EXTERNAL C/M ROBOT LOAD WIL UPDATE LOCAL THUS OVERWRITING IT FOR EXPORT
        public void MergeAssociatedData(RobotData inRobotData)
        {
            Debug.Log("[PaintThemeManager] MergeAssociatedData");

            // Applied only when no build robot exists; otherwise the incoming data is ignored and
            // nothing is broadcast. The incoming default theme object is adopted and renamed to
            // the localized default name.
            if (m_RobotMgr.buildRobot == null && inRobotData.defaultPaintTheme != null)
            {
                m_DefaultPaintTheme = inRobotData.defaultPaintTheme;
                m_DefaultPaintTheme.themeName = m_Resources.DefaultNameLoc;
                ActiveSpawnPartTheme = m_DefaultPaintTheme;
                ActivePaintToolRollerTheme = m_DefaultPaintTheme;
                ActiveTextureBrushPatternId = ThemeTextureDataList[0].PatternID;
                m_UserPaintThemes.Clear();
                m_UserPaintThemes.AddRange(inRobotData.userPaintThemes);
                // Sent after all state is replaced, so listeners rebuild from the new lists.
                m_Messenger.Broadcast(Message.OnRobotReset);
            }
        }

        public void OnRobotTrashedByDelete(Robot inRobot, Robot.TrashMethod inMethod)
        {
            // Resets only when something differs from stock: any user theme, or a default whose
            // colors differ from the default preset. Otherwise nothing is sent.
            if (m_UserPaintThemes.Count > 0 || !m_DefaultPaintTheme.IsColorEquals(MaterialDatabase.defaultPreset.definition))
            {
                // The default theme object is overwritten in place rather than replaced, so
                // references held elsewhere stay valid.
                PaintThemeManagerReset(MaterialDatabase.defaultPreset.definition, new List<PaintTheme>(), MaterialDatabase.defaultPreset.definition.patternID);
                m_Messenger.Broadcast(Message.OnRobotReset);
            }
        }

        private void PaintThemeManagerReset(LorbetorMaterialDefinition inDefaultDefinition, List<PaintTheme> inUserPaintThemes, string inDefaultPatternId)
        {
            // Both active themes are pointed at the default afterwards through their setters,
            // which broadcast their own change messages.
            m_DefaultPaintTheme.SetColorValuesFrom(inDefaultDefinition);
            m_DefaultPaintTheme.themePatternId = inDefaultPatternId;
            m_UserPaintThemes.Clear();
            m_UserPaintThemes.AddRange(inUserPaintThemes);

            ActiveSpawnPartTheme = m_DefaultPaintTheme;
            ActivePaintToolRollerTheme = m_DefaultPaintTheme;
            ActiveTextureBrushPatternId = ThemeTextureDataList[0].PatternID;
            // do not fire off messages, expecting callee to handle
        }

        public PaintTheme GetPaintThemeOrDefaultTheme(string inId)
        {
            // test for custom first
            PaintTheme customTheme = m_UserPaintThemes.Where(pt => pt.themeGuid == inId).FirstOrDefault();
            // Lookup order is user themes, then built-ins, then the default, so an unknown, empty
            // or null id gives the default theme, never null. A user theme wins over a built-in
            // with the same guid.
            if (customTheme != null)
            {
                return customTheme;
            }

            // test for built-in
            PaintTheme builtInTheme = AllBuiltInThemes.Where(pt => pt.themeGuid == inId).FirstOrDefault();
            if (builtInTheme != null)
            {
                return builtInTheme;
            }

            // fallback is default
            return m_DefaultPaintTheme;
        }

        public WeightMaterial GetWeightMaterialOrDefaultMaterial(Guid inWMId)
        {
            // Same order as the theme lookup: user materials first, then built-ins.
            WeightMaterial customWm = m_UserWeightMaterials.Where(wm => wm.weightMaterialGuid == inWMId).FirstOrDefault();
            if (customWm != null)
            {
                return customWm;
            }

            // test for built-in
            WeightMaterial builtInWm = BuiltInWeightMaterials.Where(wm => wm.weightMaterialGuid == inWMId).FirstOrDefault();
            if (builtInWm != null)
            {
                return builtInWm;
            }

            // The final fallback returns the built-in whose guid equals the default id, or null
            // when none matches.
            return BuiltInWeightMaterials.Where(wm => wm.weightMaterialGuid == m_DefaultWeightMaterialId).FirstOrDefault();
        }

        #endregion

        #region Preview

        /// <summary>
        /// Changes the theme slot and broadcasts a preview without recording an undo, so the change
        /// stays on the theme unless the caller later commits or restores it.
        /// </summary>
        public void PreviewThemeChange(PaintTheme inTheme, Color inColor, int inColorSlotIdx)
        {
            inTheme.SetColorSlotToThemeOverrideColor(inColorSlotIdx, inColor);
            m_Messenger.Broadcast(PaintThemeManager.Message.OnPaintThemePreview, inTheme);
        }
        #endregion

        #region Save/Undo

        private List<PaintTheme> m_UndoUserThemes = new List<PaintTheme>();

        /// <summary>
        /// The undo closure captures the previous name and calls RenameTheme again, which
        /// broadcasts and records another undo entry of its own. The UI index adds 1 to the list
        /// position for the default theme.
        /// </summary>
        public void RenameTheme(PaintTheme inRenameTheme, string inName)
        {
            string oldName = inRenameTheme.themeName;
            inRenameTheme.themeName = inName;
            m_Messenger.Broadcast(PaintThemeManager.Message.OnThemeRename, inRenameTheme);

            m_RobotMgr.RecordUndo(m_Resources.RenamePaintThemeUndoString, () => {
                RenameTheme(inRenameTheme, oldName);
                this.m_Messenger.Broadcast(PaintThemeManager.Message.OnUndo, new PaintThemeManager.Message.UndoArgs()
                {
                    themeGuid = inRenameTheme.themeGuid,
                    uiThemeToSelectIdx = m_UserPaintThemes.IndexOf(inRenameTheme) + 1, // account for default
                    undoOperation = PaintThemeManager.Message.UndoOperation.Rename,
                    forceUIOpen = true
                });
            });
        }

        public void InsertTheme(PaintTheme inInsertTheme, int inIndex = -1, bool inForceUIOpenOnUndo = true)
        { 
            // -1 appends. Any other index goes to List.Insert, which throws if it exceeds Count.
            int insertIndex = inIndex == -1 ? m_UserPaintThemes.Count : inIndex;
            m_UserPaintThemes.Insert(insertIndex, inInsertTheme);

            m_Messenger.Broadcast(PaintThemeManager.Message.OnThemeInsert, inInsertTheme);
            // The undo removes the theme without resetting parts and selects the slot it occupied,
            // or the previous one if it was last. Example: after appending to 2 themes,
            // insertIndex is 2; after removal Count is 2, so the UI index is (2 - 1) + 1 = 2.
            m_RobotMgr.RecordUndo(m_Resources.AddPaintThemeUndoString, () => 
            {
                DeleteTheme(inInsertTheme, false, inForceUIOpenOnUndo);
                this.m_Messenger.Broadcast(PaintThemeManager.Message.OnUndo, new PaintThemeManager.Message.UndoArgs() 
                {
                    themeGuid = inInsertTheme.themeGuid,
                    uiThemeToSelectIdx = ((insertIndex == m_UserPaintThemes.Count ? insertIndex - 1 : insertIndex) + 1), // account for default
                    undoOperation = PaintThemeManager.Message.UndoOperation.Delete,
                    forceUIOpen = inForceUIOpenOnUndo
                });
            });
        }

        public void DeleteTheme(PaintTheme inDeleteTheme, bool doResetPartsWithTheme, bool inForceUIOpenOnUndo = true)
        {
            // Parts still using the theme are reset inside a build edit while the theme is still
            // in the list.
            if (doResetPartsWithTheme)
            {
                m_RobotMgr.TryPrepareBuildEdit();

                ResetPartsWithThemeToDefault(inDeleteTheme.themeGuid);
                m_RobotMgr.TryCommitBuildEdit();
            }

            // The index is captured before removal so undo can put the theme back in the same
            // place; a theme not in the list gives -1, which InsertTheme treats as an append.
            int oldIndex = m_UserPaintThemes.IndexOf(inDeleteTheme);
            m_UserPaintThemes.Remove(inDeleteTheme);
            inDeleteTheme.RequiresOnRobotCheck = true; // this is in case this theme is loaded on robot as default paintTheme

            // The undo reinserts only the theme; this closure does not restore parts reset by
            // doResetPartsWithTheme.
            m_RobotMgr.RecordUndo(m_Resources.DeletePaintThemeUndoString, () => 
            {
                InsertTheme(inDeleteTheme, oldIndex, true);
                this.m_Messenger.Broadcast(PaintThemeManager.Message.OnUndo, new PaintThemeManager.Message.UndoArgs()
                {
                    themeGuid = inDeleteTheme.themeGuid,
                    uiThemeToSelectIdx = oldIndex + 1,
                    undoOperation = PaintThemeManager.Message.UndoOperation.Add,
                    forceUIOpen = inForceUIOpenOnUndo
                });
            });
        }

        public void SetThemeDefinition(PaintTheme inResetTheme, LorbetorMaterialDefinition inDefinition, string inPatternId)
        {
            // The old definition is cloned before it is overwritten, so the undo restores a
            // snapshot rather than the changed object.
            LorbetorMaterialDefinition oldDefinition = inResetTheme.definition.CloneAsOverride();
            string oldPatternId = inResetTheme.themePatternId;
            inResetTheme.SetColorValuesFrom(inDefinition);
            inResetTheme.themePatternId = inPatternId;
            m_Messenger.Broadcast(PaintThemeManager.Message.OnPaintThemeModified, inResetTheme);

            m_RobotMgr.RecordUndo(m_Resources.ModifyPaintThemeUndoString, () => 
            {
                // Restoring goes through SetThemeDefinition, which broadcasts OnPaintThemeModified
                // and records the reverse undo.
                SetThemeDefinition(inResetTheme, oldDefinition, oldPatternId);

                // automatically select that to change back paint theme back on UI
                this.m_Messenger.Broadcast(PaintThemeManager.Message.OnUndo, new PaintThemeManager.Message.UndoArgs()
                {
                    themeGuid = inResetTheme.themeGuid,
                    uiThemeToSelectIdx = m_UserPaintThemes.IndexOf(inResetTheme) + 1, // account for default
                    undoOperation = PaintThemeManager.Message.UndoOperation.Modify,
                    forceUIOpen = true
                });
            });
        }

        /// <summary>
        /// The caller supplies the old color because the slot already holds the new one when this
        /// is called, for example after previews.
        /// </summary>
        public void ModifyThemeColorSlot(PaintTheme inModifyTheme, Color inColor, int inColorSlotIdx, Color inOldColor)
        {
            inModifyTheme.SetColorSlotToThemeOverrideColor(inColorSlotIdx, inColor);
            m_Messenger.Broadcast(PaintThemeManager.Message.OnPaintThemeModified, inModifyTheme);

            m_RobotMgr.RecordUndo(m_Resources.ModifyPaintThemeUndoString, () => 
            {
                // The slot's color at undo time becomes the next old color, so each undo records a
                // step back to the value it just undid.
                ModifyThemeColorSlot(inModifyTheme, inOldColor, inColorSlotIdx, inModifyTheme.definition.colorSlots[inColorSlotIdx].Color);

                // automatically select that to change back paint theme back on UI
                this.m_Messenger.Broadcast(PaintThemeManager.Message.OnUndo, new PaintThemeManager.Message.UndoArgs()
                {
                    themeGuid = inModifyTheme.themeGuid,
                    uiThemeToSelectIdx = m_UserPaintThemes.IndexOf(inModifyTheme) + 1, // account for default
                    undoOperation = PaintThemeManager.Message.UndoOperation.Modify,
                    forceUIOpen = true
                });
            });
        }

        /// <summary>
        /// The undo passes the two ids in swapped order, so each undo records the reverse change.
        /// </summary>
        public void ModifyThemeTextureId(PaintTheme inModifyTheme, string inPatternId, string inOldPatternId)
        {
            inModifyTheme.themePatternId = inPatternId;
            m_Messenger.Broadcast(PaintThemeManager.Message.OnPaintThemeModified, inModifyTheme);

            m_RobotMgr.RecordUndo(m_Resources.ModifyPaintThemeUndoString, () => 
            {
                ModifyThemeTextureId(inModifyTheme, inOldPatternId, inPatternId);

                // automatically select that to change back paint theme back on UI
                this.m_Messenger.Broadcast(PaintThemeManager.Message.OnUndo, new PaintThemeManager.Message.UndoArgs()
                {
                    themeGuid = inModifyTheme.themeGuid,
                    uiThemeToSelectIdx = m_UserPaintThemes.IndexOf(inModifyTheme) + 1, // account for default
                    undoOperation = PaintThemeManager.Message.UndoOperation.Modify,
                    forceUIOpen = true
                });
            });
        }

        /// <summary>
        /// Reads the old color itself and sends no OnPaintThemeModified while applying; only its
        /// undo broadcasts, and that broadcast is OnUndo.
        /// </summary>
        public void ModifyThemeColorSlotInstant(PaintTheme inModifyTheme, Color inColor, int inColorSlotIdx)
        {
            Color oldColor = inModifyTheme.definition.colorSlots[inColorSlotIdx].Color;
            inModifyTheme.SetColorSlotToThemeOverrideColor(inColorSlotIdx, inColor);

            m_RobotMgr.RecordUndo(m_Resources.ModifyPaintThemeUndoString, () => 
            {
                ModifyThemeColorSlotInstant(inModifyTheme, oldColor, inColorSlotIdx);

                // automatically select that to change back paint theme back on UI
                this.m_Messenger.Broadcast(PaintThemeManager.Message.OnUndo, new PaintThemeManager.Message.UndoArgs()
                {
                    themeGuid = inModifyTheme.themeGuid,
                    uiThemeToSelectIdx = m_UserPaintThemes.IndexOf(inModifyTheme) + 1, // account for default
                    undoOperation = PaintThemeManager.Message.UndoOperation.Modify,
                    forceUIOpen = true
                });
            });
        }

        private void ResetPartsWithThemeToDefault(string inThemeGuid)
        {
            string currentGuid = inThemeGuid;
            // The pooled list goes back to its pool when the using block ends.
            using (PooledList<Part> partList = PooledList<Part>.Create())
            {
                m_RobotMgr.FindParts((p) => p.paintThemeId == currentGuid, partList, true);
                foreach (var part in partList)
                {
                    // Inheriting parts get the default theme, and the rest revert to their prefab
                    // look with the theme id cleared.
                    if (IsPartPaintInherit(part))
                    {
                        AssignTheme(part, m_DefaultPaintTheme);
                    }
                    else
                    {
                        ClearThemeToPrefab(part);
                    }
                }
            }

            // Sent once after all matching parts are processed, even when none matched.
            this.m_Messenger.Broadcast(PaintThemeManager.Message.OnResetThemesToDefault);
        }

        #endregion

        #region UI

        public Texture2D GetActiveCursorTexture(bool isValid = true)
        {
            // Unknown modes fall back to the roller cursor, and isValid only affects the texture
            // brush.
            switch (this.activePaintToolMode)
            {
                case PaintTool.PaintMode.VertexBrush: return m_Resources.VertexBrushCursor;
                case PaintTool.PaintMode.VertexFill: return m_Resources.VertexFillCursor;
                case PaintTool.PaintMode.ThemeRoller: return m_Resources.ThemeRollerCursor;
                case PaintTool.PaintMode.TextureBrush: return isValid ? m_Resources.TextureBrushCursor : m_Resources.InvalidTextureBrushCursor;
                default: return m_Resources.ThemeRollerCursor;
            }
        }

        #endregion
    }
}
