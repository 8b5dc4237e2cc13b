/*
 * Holds the authored lookup tables that turn transmitter IDs, colors, categories and input codes
 * into display names, icons, presets and property metadata. Each metadata struct is one serialized
 * row. The TransmitterResources asset keeps arrays of these rows. Every lookup is a linear scan
 * that returns the first matching row, and falls back to a default struct or null when nothing
 * matches. Localized text is stored as LocalizedString and handed out as string through its
 * implicit conversion. Input-name lookups branch on category and platform: VR hand input and mouse
 * input are answered from the tables here, and all other input goes to the HotKeyManager
 * singleton.
 */
using System;
using System.Collections.Generic;
using BeauUtil;
using I2.Loc;
using UnityEngine;
using UnityEngine.Serialization;

namespace Lorbetor
{
    /// <summary>
    /// Metadata for a transmitter ID.
    /// </summary>
    [Serializable]
    public struct TransmitterMetadata
    {
        /// <summary>
        /// FormerlySerializedAs lets assets saved under the older lowercase field names still load
        /// into these renamed fields, so removing the attributes would silently blank existing
        /// data.
        /// </summary>
        [SerializeField, FormerlySerializedAs("id")] private TransmitterID m_Id;
        [SerializeField, FormerlySerializedAs("colorID")] private TransmitterColor m_ColorID;
        [SerializeField, FormerlySerializedAs("name")] private LocalizedString m_LocName;
        [SerializeField, FormerlySerializedAs("icon")] private Sprite m_Icon;
        [SerializeField, FormerlySerializedAs("preset")] private Materials.LorbetorMaterialPreset m_Preset;
        [SerializeField, FormerlySerializedAs("mainColor")] private Color m_MainColor;
        
        public TransmitterID id { get { return m_Id; } }
        public TransmitterColor colorID { get { return m_ColorID; } }
        /// <summary>
        /// Each read converts the stored LocalizedString to a string, so callers get text rather
        /// than the localization key object.
        /// </summary>
        public string name { get { return m_LocName; } }
        public Sprite icon { get { return m_Icon; } }
        public Materials.LorbetorMaterialPreset preset { get { return m_Preset; } }
        public Color mainColor { get { return m_MainColor; } }

        /// <summary>
        /// Builds a placeholder row for an ID. Only the ID and its derived color are filled; the
        /// name and icon are empty, the preset is null and the main color is black.
        /// </summary>
        public TransmitterMetadata(TransmitterID inID)
        {
            m_Id = inID;
            // The color is derived from the ID rather than passed in, so a row built here always
            // pairs the ID with the color TransmitterUtil assigns to it.
            m_ColorID = TransmitterUtil.GetColorForID(inID);
            m_LocName = default(LocalizedString);
            m_Icon = null;
            m_Preset = null;
            m_MainColor = Color.black;
        }
    }

    /// <summary>
    /// Metadata for a hand input type.
    /// </summary>
    [Serializable]
    public struct HandInputMetadata
    {
        [SerializeField, FormerlySerializedAs("inputCode")] private HandInputCode m_InputCode;
        [SerializeField, FormerlySerializedAs("actionName")] private LocalizedString m_LocActionName;
        [SerializeField, FormerlySerializedAs("VRButtonName")] private LocalizedString m_LocVRButtonName;

        public HandInputCode inputCode { get { return m_InputCode; } }
        public string actionName { get { return m_LocActionName; } }
        public string VRButtonName { get { return m_LocVRButtonName; } }

        /// <summary>
        /// Placeholder row with an input code and empty action and VR button names, which the name
        /// lookups treat as missing.
        /// </summary>
        public HandInputMetadata(HandInputCode inInputCode)
        {
            m_InputCode = inInputCode;
            m_LocActionName = default(LocalizedString);
            m_LocVRButtonName = default(LocalizedString);
        }
    }

    /// <summary>
    /// Metadata for a mouse input type.
    /// </summary>
    [Serializable]
    public struct MouseInputMetadata
    {
        [SerializeField, FormerlySerializedAs("inputCode")] private MouseInputCode m_InputCode;
        [SerializeField, FormerlySerializedAs("actionName")] private LocalizedString m_LocActionName;
        [SerializeField, FormerlySerializedAs("inputName")] private LocalizedString m_LocInputName;

        public MouseInputCode inputCode { get { return m_InputCode; } }
        public string actionName { get { return m_LocActionName; } }
        public string inputName { get { return m_LocInputName; } }

        public MouseInputMetadata(MouseInputCode inInputCode)
        {
            m_InputCode = inInputCode;
            m_LocActionName = default(LocalizedString);
            m_LocInputName = default(LocalizedString);
        }
    }

    /// <summary>
    /// Metadata for a transmitter category.
    /// </summary>
    [Serializable]
    public struct TransmitterCategoryMetadata : IListItemStyle
    {
        [SerializeField] private TransmitterCategory m_Category;
        /// <summary>
        /// The desktop and VR input-code metadata are separate so GetInputCodePropertyMetadata and
        /// GetActionPropertiesMetadata can choose per platform; either may be null.
        /// </summary>
        [SerializeField] private InputCodePropertyMetadata m_DesktopInputCodeMetadata;
        [SerializeField] private InputCodePropertyMetadata m_VRInputCodeMetadata;
        [SerializeField] private LocalizedString m_LocName;
        [SerializeField] private Sprite m_Icon;
        /// <summary>
        /// Only rows with this flag set are reported by GetEnabledCategories.
        /// </summary>
        [SerializeField] private bool m_Enabled;

        public TransmitterCategory category { get { return m_Category; } }
        
        public InputCodePropertyMetadata desktopInputCodeMetadata { get { return m_DesktopInputCodeMetadata; } }
        public InputCodePropertyMetadata vrInputCodeMetadata { get { return m_VRInputCodeMetadata; } }

        public string name { get { return m_LocName; } }
        public Sprite icon { get { return m_Icon; } }

        public bool enabled { get { return m_Enabled; } }

        /// <summary>
        /// A category built here starts disabled and with no input-code metadata, so it is skipped
        /// by GetEnabledCategories until edited.
        /// </summary>
        public TransmitterCategoryMetadata(TransmitterCategory inCategory)
        {
            m_Category = inCategory;
            m_DesktopInputCodeMetadata = null;
            m_VRInputCodeMetadata = null;
            m_LocName = default(LocalizedString);
            m_Icon = null;
            m_Enabled = false;
        }
    }

    /// <summary>
    /// Library of transmitter ID metadata.
    /// </summary>
    [CreateAssetMenu(menuName = "Lorbetor/Metadata/Transmitter Resources", fileName = "TransmitterResources")]
    public class TransmitterResources : ScriptableObject
    {
        /// <summary>
        /// Searched in order by ID or by color; when two rows share a key, the earlier row wins.
        /// </summary>
        [SerializeField] private TransmitterMetadata[] m_TransmitterMetadata = null;
        [SerializeField, FormerlySerializedAs("m_TransmitterCategoryMetadata")]
        private TransmitterCategoryMetadata[] m_CategoryMetadata = null;
        [SerializeField, FormerlySerializedAs("m_TransmitterNameMetadata")] private StringPropertyMetadata m_NameMetadata = null;
        [SerializeField, FormerlySerializedAs("m_TransmitterActionNameMetadata")] private StringPropertyMetadata m_ActionNameMetadata = null;

        /// <summary>
        /// Default set of keys a desktop binding may use, listed row by row across the keyboard and
        /// then the navigation, arrow and keypad blocks; being serialized, the asset's saved list
        /// replaces this initializer.
        /// </summary>
        [SerializeField] private KeyCode[] m_AllowedKeyCodes = new KeyCode[]
        {
            KeyCode.BackQuote, KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4, KeyCode.Alpha5, KeyCode.Alpha6, KeyCode.Alpha7, KeyCode.Alpha8, KeyCode.Alpha9, KeyCode.Alpha0, KeyCode.Minus, KeyCode.Equals,
            KeyCode.Backspace, KeyCode.Tab, KeyCode.Q, KeyCode.W, KeyCode.E, KeyCode.R, KeyCode.T, KeyCode.Y, KeyCode.U, KeyCode.I, KeyCode.O, KeyCode.P, KeyCode.LeftBracket, KeyCode.RightBracket, KeyCode.Backslash,
            KeyCode.A, KeyCode.S, KeyCode.D, KeyCode.F, KeyCode.G, KeyCode.H, KeyCode.J, KeyCode.K, KeyCode.L, KeyCode.Semicolon, KeyCode.Quote, KeyCode.Return,
            KeyCode.Z, KeyCode.X, KeyCode.C, KeyCode.V, KeyCode.B, KeyCode.N, KeyCode.M, KeyCode.Comma, KeyCode.Period, KeyCode.Slash,
            KeyCode.Insert, KeyCode.Home, KeyCode.PageUp, KeyCode.Delete, KeyCode.End, KeyCode.PageDown,
            KeyCode.UpArrow, KeyCode.LeftArrow, KeyCode.DownArrow, KeyCode.RightArrow,
            KeyCode.KeypadDivide, KeyCode.KeypadMultiply, KeyCode.KeypadMinus, KeyCode.KeypadPlus, KeyCode.KeypadEnter, KeyCode.KeypadPeriod,
            KeyCode.Keypad0, KeyCode.Keypad1, KeyCode.Keypad2, KeyCode.Keypad3, KeyCode.Keypad4, KeyCode.Keypad5, KeyCode.Keypad6, KeyCode.Keypad7, KeyCode.Keypad8, KeyCode.Keypad9
        };

        [SerializeField] private HandInputMetadata[] m_HandInputMetadata = null;
        [SerializeField] private MouseInputMetadata[] m_MouseInputMetadata = null;

        /// <summary>
        /// Fallback name used by GetDefaultActionName when no hand or mouse row supplies a
        /// non-empty action name.
        /// </summary>
        [SerializeField] private LocalizedString m_LocDefaultActionName;
        [SerializeField] private LocalizedString m_AddTransmitterString;
        [SerializeField] private LocalizedString m_DeleteTransmitterString;
        [SerializeField] private LocalizedString m_LeftHandConstructTooltipTitle;
        [SerializeField] private LocalizedString m_LeftHandConstructTooltipDesc;
        [SerializeField] private LocalizedString m_RightHandConstructTooltipTitle;
        [SerializeField] private LocalizedString m_RightHandConstructTooltipDesc;
        [SerializeField] private LocalizedString m_AddActionString;
        [SerializeField] private LocalizedString m_DeleteActionString;
        [SerializeField] private LocalizedString m_ControlSignalString;
        [SerializeField] private LocalizedString m_RemapLeftHandInputString;
        [SerializeField] private LocalizedString m_RemapRightHandInputString;
        [SerializeField] private LocalizedString m_KeyInUseString;

        public StringPropertyMetadata nameMetadata { get { return m_NameMetadata;} }

        public HandInputMetadata[] handInputMetadata { get { return m_HandInputMetadata; } }
        public MouseInputMetadata[] mouseInputMetadata { get { return m_MouseInputMetadata; } }
        public string addTransmitterString { get { return m_AddTransmitterString; } }
        public LocalizedString deleteTransmitterString { get { return m_DeleteTransmitterString; } }
        public LocalizedString leftHandConstructTooltipTitle { get { return m_LeftHandConstructTooltipTitle; } }
        public LocalizedString leftHandConstructTooltipDesc { get { return m_LeftHandConstructTooltipDesc; } }
        public LocalizedString rightHandConstructTooltipTitle { get { return m_RightHandConstructTooltipTitle; } }
        public LocalizedString rightHandConstructTooltipDesc { get { return m_RightHandConstructTooltipDesc; } }
        /// <summary>
        /// The array is handed out typed as IReadOnlyCollection, so callers see only count and
        /// enumeration.
        /// </summary>
        public IReadOnlyCollection<KeyCode> allowedKeyCodes { get { return m_AllowedKeyCodes; } }
        public string addActionString { get { return m_AddActionString; } }
        public string deleteActionString { get { return m_DeleteActionString; } }
        public string controlSignalString { get { return m_ControlSignalString; } }
        public string remapLeftHandInputString { get { return m_RemapLeftHandInputString; } }
        public string remapRightHandInputString { get { return m_RemapRightHandInputString; } }
        public string keyInUseString { get { return m_KeyInUseString; } }

        /// <summary>
        /// Returns all metadata for the given ID.
        /// </summary>
        public TransmitterMetadata GetTransmitterMetadata(TransmitterID inID)
        {
            // Linear scan; `ref` reads the row in place instead of copying the struct before the
            // comparison.
            for (int i = 0; i < m_TransmitterMetadata.Length; i++)
            {
                ref TransmitterMetadata metadata = ref m_TransmitterMetadata[i];
                if (metadata.id == inID)
                    return metadata;
            }

            // No match returns an all-default struct, so callers cannot tell a missing ID from a
            // row holding default values except by checking its fields.
            return default(TransmitterMetadata);
        }

        /// <summary>
        /// Returns all metadata for the given color.
        /// </summary>
        public TransmitterMetadata GetTransmitterMetadata(TransmitterColor inID)
        {
            // Same scan keyed on color. If several rows share a color, the first one in the array
            // is returned.
            for (int i = 0; i < m_TransmitterMetadata.Length; i++)
            {
                ref TransmitterMetadata metadata = ref m_TransmitterMetadata[i];
                if (metadata.colorID == inID)
                    return metadata;
            }

            return default(TransmitterMetadata);
        }

        /// <summary>
        /// Returns the name for the given category.
        /// </summary>
        public string GetCategoryName(TransmitterCategory inCategory)
        {
            for (int i = 0; i < m_CategoryMetadata.Length; i++)
            {
                ref TransmitterCategoryMetadata metadata = ref m_CategoryMetadata[i];
                if (metadata.category == inCategory)
                    return metadata.name;
            }

            // A missing category yields null, not an empty string.
            return null;
        }

        /// <summary>
        /// Returns the default name for a transmitter action.
        /// </summary>
        public string GetDefaultActionName(TransmitterID inID, int inInputCode)
        {
            // Hand transmitters first try the hand table. A missing row or an empty localized name
            // falls through to the later checks.
            if (TransmitterUtil.IsHandID(inID))
            {
                // The raw int is reinterpreted as the enum for the table lookup; an out-of-range
                // value simply matches no row.
                string name = GetHandInputActionName((HandInputCode) inInputCode);
                if (!string.IsNullOrEmpty(name))
                    return name;
            }

            // Only the mouse-signal ID uses the mouse table. For example, mouse code 1 with no row
            // in m_MouseInputMetadata returns null here, so the default name below is used.
            if (inID == TransmitterID.MouseSignal)
            {
                string name = GetMouseInputActionName((MouseInputCode) inInputCode);
                if (!string.IsNullOrEmpty(name))
                    return name;
            }

            // Reached for every other ID, and for hand or mouse codes whose name is missing or
            // empty.
            return m_LocDefaultActionName;
        }
        
        #region Inputs

        /// <summary>
        /// Returns the localized action name of the first row with this code, or null when no row
        /// matches.
        /// </summary>
        private string GetHandInputActionName(HandInputCode inCode)
        {
            for (int i = 0; i < m_HandInputMetadata.Length; i++)
            {
                ref HandInputMetadata metadata = ref m_HandInputMetadata[i];
                if (metadata.inputCode == inCode)
                    return metadata.actionName;
            }
            return null;
        }
        
        /// <summary>
        /// Like the action-name lookup, but returns the label of the VR controller button for the
        /// code.
        /// </summary>
        private string GetVRHandInputName(HandInputCode inCode)
        {
            for (int i = 0; i < m_HandInputMetadata.Length; i++)
            {
                ref HandInputMetadata metadata = ref m_HandInputMetadata[i];
                if (metadata.inputCode == inCode)
                    return metadata.VRButtonName;
            }
            return null;
        }

        /// <summary>
        /// Mouse counterpart of the hand action-name lookup; null when the code has no row.
        /// </summary>
        private string GetMouseInputActionName(MouseInputCode inCode)
        {
            for (int i = 0; i < m_MouseInputMetadata.Length; i++)
            {
                ref MouseInputMetadata metadata = ref m_MouseInputMetadata[i];
                if (metadata.inputCode == inCode)
                    return metadata.actionName;
            }
            return null;
        }

        /// <summary>
        /// Returns the display name of the mouse input itself, not the action bound to it.
        /// </summary>
        private string GetMouseInputName(MouseInputCode inCode)
        {
            for (int i = 0; i < m_MouseInputMetadata.Length; i++)
            {
                ref MouseInputMetadata metadata = ref m_MouseInputMetadata[i];
                if (metadata.inputCode == inCode)
                    return metadata.inputName;
            }
            return null;
        }

        /// <summary>
        /// Chooses the name source from the platform and category. None of the branches substitutes
        /// a fallback, so a missing table row yields null.
        /// </summary>
        public string GetInputCodeName(int inCode, TransmitterCategory inCategory, PlatformMode inPlatformMode)
        {
            // Hand categories use the VR button names only in VR; on desktop they drop through to
            // the hotkey names at the end.
            if (inPlatformMode == PlatformMode.VR && TransmitterUtil.IsHandCategory(inCategory))
            {
                return GetVRHandInputName((HandInputCode) inCode);
            }

            // Mouse inputs are always named from the mouse table, on either platform.
            if (inCategory == TransmitterCategory.Mouse)
            {
                return GetMouseInputName((MouseInputCode) inCode);
            }

            // All remaining category and code pairs are named by the HotKeyManager singleton,
            // which must exist when this is called.
            return Singleton<HotKeyManager>.I.GetTransmitterKeyName(inCategory, inCode);
        }

        #endregion // Inputs

        #region Properties

        /// <summary>
        /// Returns all metadata for the given category.
        /// </summary>
        public TransmitterCategoryMetadata GetCategoryMetadata(TransmitterCategory inCategory)
        {
            // Returns the first row for the category, or a default struct whose input-code
            // metadata are both null.
            for (int i = 0; i < m_CategoryMetadata.Length; i++)
            {
                ref TransmitterCategoryMetadata metadata = ref m_CategoryMetadata[i];
                if (metadata.category == inCategory)
                    return metadata;
            }

            return default(TransmitterCategoryMetadata);
        }

        /// <summary>
        /// Fills a caller-owned list, so callers can reuse one list across calls without allocating
        /// a new one.
        /// </summary>
        public void GetEnabledCategories(List<TransmitterCategory> outList)
        {
            // Cleared first, so the list holds only this call's result and earlier contents never
            // mix in.
            outList.Clear();
            
            for (int i = 0; i < m_CategoryMetadata.Length; i++)
            {
                ref TransmitterCategoryMetadata metadata = ref m_CategoryMetadata[i];
                // Categories are appended in array order; a category listed twice and enabled both
                // times appears twice.
                if (metadata.enabled)
                    outList.Add(metadata.category);
            }
        }

        /// <summary>
        /// Picks the VR metadata in VR when it exists and otherwise falls back to the desktop
        /// metadata. An unknown category gets a default row, so the result is null.
        /// </summary>
        public InputCodePropertyMetadata GetInputCodePropertyMetadata(TransmitterCategory inCategory, PlatformMode inPlatform)
        {
            TransmitterCategoryMetadata metadata = GetCategoryMetadata(inCategory);
            // The null check is what provides the fallback: a VR session on a category with no VR
            // metadata still gets the desktop one.
            if (inPlatform == PlatformMode.VR && metadata.vrInputCodeMetadata != null)
                return metadata.vrInputCodeMetadata;

            return metadata.desktopInputCodeMetadata;
        }

        /// <summary>
        /// Rebuilds outMetadata as the ordered list of editable properties for an action: always
        /// the action name first, then the input-code fields.
        /// </summary>
        public void GetActionPropertiesMetadata(TransmitterCategory inCategory, PlatformMode inPlatform, List<PropertyMetadata> outMetadata)
        {
            outMetadata.Clear();
            // The action-name property is always first, ahead of any input-code field.
            outMetadata.Add(m_ActionNameMetadata);

            var catMeta = GetCategoryMetadata(inCategory);
            // Hand categories can show both platforms' bindings, and the current platform's
            // binding comes first.
            if (TransmitterUtil.IsHandCategory(inCategory))
            {
                if (inPlatform == PlatformMode.Desktop)
                {
                    outMetadata.Add(catMeta.desktopInputCodeMetadata);
                    // On desktop the VR binding is added only when VR is available, so a
                    // desktop-only run shows one input field.
                    if (Platform.vrAvailable)
                        outMetadata.Add(catMeta.vrInputCodeMetadata);
                }
                else
                {
                    // In VR both bindings are always listed, VR first and then desktop.
                    outMetadata.Add(catMeta.vrInputCodeMetadata);
                    outMetadata.Add(catMeta.desktopInputCodeMetadata);
                }
            }
            else
            {
                // Other categories show only the current platform's binding. In VR this can add a
                // null entry when the category has no VR metadata.
                outMetadata.Add(inPlatform == PlatformMode.Desktop ? catMeta.desktopInputCodeMetadata : catMeta.vrInputCodeMetadata);
            }
        }
        #endregion // Properties
    }
}
