/*
 * Gives static access to the game's material database asset, loaded from Resources on first use.
 * The database provides the default preset and looks up pattern materials by id. Callers get a
 * preset even without the asset, and get a pattern whenever the database has at least one.
 */
using System;
using UnityEngine;

namespace Lorbetor.Materials
{
    /// <summary>
    /// The game's Lorbetor materials: the default preset and the patterns, by id.
    /// The game's instance is the Resources asset "MaterialDatabase".
    /// </summary>
    [CreateAssetMenu(menuName = "Lorbetor Materials/Material Database", fileName = "MaterialDatabase", order = 0)]
    public class MaterialDatabase : ScriptableObject
    {
        /// <summary>
        /// Guid of the player's default paint theme.
        /// </summary>
        public const string DefaultPaintThemeGUID = "00000000-0000-0000-0000-000000000001";

        public const string ResourcePath = "MaterialDatabase";

        /// <summary>
        /// One entry of the pattern list; GetPattern compares ids by ordinal string equality.
        /// </summary>
        [Serializable]
        public struct Pattern
        {
            [PatternId] public string id;
            public Material material;
        }

        [SerializeField] private LorbetorMaterialPreset m_DefaultPreset = null;
        [SerializeField] private Pattern[] m_Patterns = new Pattern[0];

        static private MaterialDatabase s_Instance;
        static private LorbetorMaterialPreset s_FallbackPreset;

        /// <summary>
        /// The game's database, loaded on first use.
        /// </summary>
        static public MaterialDatabase instance
        {
            get
            {
                // Unity's null test is used, so while the asset is missing every access tries
                // Resources.Load again.
                if (s_Instance == null)
                    s_Instance = Resources.Load<MaterialDatabase>(ResourcePath);
                return s_Instance;
            }
            // Assigning replaces the loaded database; assigning null makes the next read load from
            // Resources again.
            set { s_Instance = value; }
        }

        /// <summary>
        /// The preset of parts that have no other.
        /// </summary>
        static public LorbetorMaterialPreset defaultPreset
        {
            get
            {
                MaterialDatabase db = instance;
                // The fallback is used both when the asset is missing and when it has no default
                // preset.
                if (db != null && db.m_DefaultPreset != null)
                    return db.m_DefaultPreset;
                // The fallback is created once and kept. Its definition is a new default
                // LorbetorMaterialDefinition made by the preset's getter.
                if (s_FallbackPreset == null)
                {
                    s_FallbackPreset = CreateInstance<LorbetorMaterialPreset>();
                    s_FallbackPreset.name = "DefaultPreset";
                }
                return s_FallbackPreset;
            }
        }

        /// <summary>
        /// The pattern with the given id, or the first pattern if there is none with it.
        /// </summary>
        static public Material GetPattern(string inId)
        {
            MaterialDatabase db = instance;
            // Null is returned only when there is no database or it has no patterns.
            if (db == null || db.m_Patterns == null || db.m_Patterns.Length == 0)
                return null;

            for (int i = 0; i < db.m_Patterns.Length; ++i)
            {
                if (db.m_Patterns[i].id == inId)
                    return db.m_Patterns[i].material;
            }
            // An unknown id falls back to the first entry. For example, with patterns "a" and "b",
            // asking for "c" or null returns the material of "a".
            return db.m_Patterns[0].material;
        }
    }
}
