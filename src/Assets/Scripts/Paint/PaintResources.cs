/*
 * Holds the paint tool's fixed data as one Unity asset: lists of built-in paint themes, library
 * themes, weight materials and theme textures, the single light, medium and heavy weight
 * materials, cursor textures for each paint tool, and localized undo labels and default theme
 * name. All values are assigned in the Inspector and exposed through read-only properties, so
 * callers cannot swap a field, though the lists they receive can still be edited.
 * PaintTheme.CreateNewDefaultTheme reads DefaultNameLoc from this asset.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Lorbetor
{
    /// <summary>
    /// The attribute adds an entry under the Lorbetor metadata group of the Unity Editor's asset
    /// creation menu, with PaintResources as the default file name; fields are then filled in the
    /// Inspector and saved with the asset.
    /// </summary>
    [CreateAssetMenu(menuName = "Lorbetor/Metadata/Paint Resources", fileName = "PaintResources")]
    public class PaintResources : ScriptableObject
    {
        /// <summary>
        /// Built in paint theme data
        /// </summary>
        [SerializeField, Header("Theme Library")]
        private List<BuiltInPaintThemeData>         m_PaintThemesBuiltIn = new List<BuiltInPaintThemeData>();

        /// <summary>
        /// Localized default name for new themes; PaintTheme.CreateNewDefaultTheme passes it where
        /// a string name is expected, relying on its conversion to string.
        /// </summary>
        [SerializeField]
        private I2.Loc.LocalizedString              m_DefaultNameLoc;

        /// <summary>
        /// Localized labels for the rename, add, delete, modify and reset undo entries; they are
        /// only stored here and handed out through the read-only properties below.
        /// </summary>
        [SerializeField]
        private I2.Loc.LocalizedString              m_RenamePaintThemeUndoString;

        [SerializeField]
        private I2.Loc.LocalizedString              m_AddPaintThemeUndoString;

        [SerializeField]
        private I2.Loc.LocalizedString              m_DeletePaintThemeUndoString;

        [SerializeField]
        private I2.Loc.LocalizedString              m_ModifyPaintThemeUndoString;

        [SerializeField]
        private I2.Loc.LocalizedString              m_ResetPaintThemeUndoString;

        public I2.Loc.LocalizedString RenamePaintThemeUndoString
        {
            get
            {
                return m_RenamePaintThemeUndoString;
            }
        }

        public I2.Loc.LocalizedString AddPaintThemeUndoString
        {
            get
            {
                return m_AddPaintThemeUndoString;
            }
        }

        public I2.Loc.LocalizedString DeletePaintThemeUndoString
        {
            get
            {
                return m_DeletePaintThemeUndoString;
            }
        }

        public I2.Loc.LocalizedString ModifyPaintThemeUndoString
        {
            get
            {
                return m_ModifyPaintThemeUndoString;
            }
        }

        public I2.Loc.LocalizedString ResetPaintThemeUndoString
        {
            get
            {
                return m_ResetPaintThemeUndoString;
            }
        }

        /// <summary>
        /// Built in library themes
        /// </summary>
        [SerializeField]
        private List<BuiltInPaintThemeData>         m_LibraryThemesBuiltIn = new List<BuiltInPaintThemeData>();

        /// <summary>
        /// Returns the serialized list itself rather than a copy, so anything added or removed
        /// through it changes the asset's list for every other reader.
        /// </summary>
        public List<BuiltInPaintThemeData> PaintThemesBuiltIn
        {
            get
            {
                return m_PaintThemesBuiltIn;
            }
        }

        public List<BuiltInPaintThemeData> LibraryThemesBuiltIn
        {
            get
            {
                return m_LibraryThemesBuiltIn;
            }
        }

        /// <summary>
        /// Built in weight materials to load
        /// </summary>
        [SerializeField]
        private List<BuiltInWeightMaterialData>     m_WeightMaterialsBuiltIn = new List<BuiltInWeightMaterialData>();

        public List<BuiltInWeightMaterialData> WeightMaterialsBuiltIn
        {
            get
            {
                return m_WeightMaterialsBuiltIn;
            }
        }

        /// <summary>
        /// Cursors
        /// </summary>
        [SerializeField, Header("Paint Tool")]
        private Texture2D                           m_VertexBrushCursor;

        /// <summary>
        /// Each cursor texture is a plain reference assigned in the Inspector; a slot left empty
        /// yields null from its property.
        /// </summary>
        [SerializeField]
        private Texture2D                           m_VertexFillCursor;

        [SerializeField]
        private Texture2D                           m_ThemeRollerCursor;

        [SerializeField]
        private Texture2D                           m_TextureBrushCursor;

        [SerializeField]
        private Texture2D                           m_InvalidTextureBrushCursor;

        public Texture2D VertexBrushCursor
        {
            get
            {
                return m_VertexBrushCursor;
            }
        }

        public Texture2D VertexFillCursor
        {
            get
            {
                return m_VertexFillCursor;
            }
        }

        public Texture2D ThemeRollerCursor
        {
            get
            {
                return m_ThemeRollerCursor;
            }
        }

        public Texture2D TextureBrushCursor
        {
            get
            {
                return m_TextureBrushCursor;
            }
        }

        public Texture2D InvalidTextureBrushCursor
        {
            get
            {
                return m_InvalidTextureBrushCursor;
            }
        }

        /// <summary>
        /// Built in lights, mediums, heavies
        /// </summary>
        [SerializeField, Header("Weight Material Library")]
        private BuiltInWeightMaterialData           m_LightMaterialData;

        /// <summary>
        /// The light, medium and heavy entries are single fields separate from the
        /// WeightMaterialsBuiltIn list and are read through their own properties without a search
        /// of that list.
        /// </summary>
        [SerializeField]
        private BuiltInWeightMaterialData           m_MediumMaterialData;

        [SerializeField]
        private BuiltInWeightMaterialData           m_HeavyMaterialData;

        public BuiltInWeightMaterialData LightMaterialData
        {
            get
            {
                return m_LightMaterialData;
            }
        }

        public BuiltInWeightMaterialData MediumMaterialData
        {
            get
            {
                return m_MediumMaterialData;
            }
        }

        public BuiltInWeightMaterialData HeavyMaterialData
        {
            get
            {
                return m_HeavyMaterialData;
            }
        }

        public I2.Loc.LocalizedString DefaultNameLoc
        {
            get
            {
                return m_DefaultNameLoc;
            }
        }

        /// <summary>
        /// Theme texture list, serialized like the others and, like them, handed out by reference
        /// through ThemeTextures.
        /// </summary>
        [SerializeField]
        private List<ThemeTextureData> m_ThemeTextures = new List<ThemeTextureData>();

        public List<ThemeTextureData> ThemeTextures {
            get { return m_ThemeTextures; }
        }
    }
}
