/*
 * Looks up a mass multiplier and a cost multiplier for each mass variant tag, from one Resources
 * asset loaded once. When the asset is missing or a tag has no entry, the multiplier is 1.
 */
using UnityEngine;

namespace Lorbetor {
    /// <summary>
    /// Mass and cost multipliers of each mass variant.
    /// The game's instance is the Resources asset "DefaultMassVariantConfig"; without it every multiplier is 1.
    /// </summary>
    [CreateAssetMenu(menuName = "Lorbetor/Mass Variant Config", fileName = "DefaultMassVariantConfig")]
    public class MassVariantConfig : ScriptableObject {
        /// <summary>
        /// Number of mass variant tags (Unspecified to Large).
        /// </summary>
        public const int NUM_MASS_TAGS = (int) MassVariantTag.Num;

        public const string ResourcePath = "DefaultMassVariantConfig";

        /// <summary>
        /// Indexed by the tag's integer value, so entry order must follow the enum: Unspecified,
        /// Small, Medium, Large.
        /// </summary>
        [SerializeField, Tooltip("Mass multiplier of each tag: Unspecified, Small, Medium, Large")]
        private float[] m_MassMultipliers = { 1, 1, 1, 1 };

        [SerializeField, Tooltip("Cost multiplier of each tag: Unspecified, Small, Medium, Large")]
        private float[] m_CostMultipliers = { 1, 1, 1, 1 };

        static private MassVariantConfig s_Default;
        /// <summary>
        /// Marks that the load was attempted, so a missing asset is looked up once only and not on
        /// every call.
        /// </summary>
        static private bool s_Loaded;

        /// <summary>
        /// The game's config, loaded on first use.
        /// </summary>
        static public MassVariantConfig Default {
            get {
                if (!s_Loaded) {
                    s_Loaded = true;
                    s_Default = Resources.Load<MassVariantConfig>(ResourcePath);
                }
                return s_Default;
            }
            // Setting a value, even null, marks it loaded; null then makes every multiplier 1 with
            // no reload.
            set {
                s_Default = value;
                s_Loaded = true;
            }
        }

        static public float GetMassMultiplier(MassVariantTag inTag) {
            MassVariantConfig config = Default;
            return config != null ? Lookup(config.m_MassMultipliers, inTag) : 1f;
        }

        static public float GetCostMultiplier(MassVariantTag inTag) {
            MassVariantConfig config = Default;
            return config != null ? Lookup(config.m_CostMultipliers, inTag) : 1f;
        }

        /// <summary>
        /// Medium (2) reads the third entry. Invalid (-1), or a tag past the end of a shorter
        /// table, gives 1.
        /// </summary>
        static private float Lookup(float[] inTable, MassVariantTag inTag) {
            int index = (int) inTag;
            if (inTable == null || index < 0 || index >= inTable.Length)
                return 1f;
            return inTable[index];
        }
    }
}
