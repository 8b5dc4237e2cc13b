/*
 * Describes one buildable part for the inventory: its prefab, base cost, mass variant, paint
 * options, list display, and property and signal metadata. Cost and mass are worked out from the
 * initial mass variant each time they are read. GetFilter turns prefab features into the flags
 * PartsDatabase.Filter tests. In play mode, Awake indexes the property metadata by key into
 * propertyTable and checks each entry against the prefab's property data. ReferenceCloneFrom
 * copies another asset's settings into this one.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace Lorbetor
{
    [CreateAssetMenu(menuName = "Lorbetor/Metadata/Part Metadata", fileName = "PartMetadata")]
    public class PartMetadata : InventoryMetadata
    {
        #region Inspector

        [Header("Part")]
        [SerializeField] private Part m_Prefab = null;

        [SerializeField, Header("See Cost Tooltip for Tuning Info"), Tooltip("This cost field is the relative cost to a structural block costing $1, and may be later multiplied. Each massVariant (including Unspecified) has a cost multiplier, which can be tuned in the DefaultMassVariantConfig scriptable object. The below cost field should be a whole number. Also note the below cost field must be the same across all initialMassVariants of this part prefab to allow consistent runtime mass costs.")]private float m_Cost;
        [SerializeField] private bool m_IsSingleton = false;
        [SerializeField] private bool m_IsExperimental = false;
        [SerializeField] private bool m_IsCosmetic = false;
        [SerializeField] private bool m_IsDangerous = false;
        /// <summary>
        /// Chooses both the cost multiplier and the prefab variant mass used by cost and mass.
        /// </summary>
        [SerializeField] private MassVariantTag m_InitialMassVariant = MassVariantTag.Unspecified;

        [Header("Paint")]
        [SerializeField] private bool m_IsPaintable = true;
        [SerializeField] private bool m_InheritsPlayerDefaultTheme = false;
        [FormerlySerializedAs("m_IsWeightMaterialValid")] [SerializeField] private bool m_IsCosmeticTextureValid = false; // Whether this part's original material provides adequate material-based weight readability

        [Header("Properties")]
        [SerializeField] private Sprite m_ListIcon = null;
        [SerializeField] private int m_ListOrder = 0;
        [SerializeField, HideInInspector] private PropertyMetadata[] m_BasicPropertiesMetadata = null;
        [SerializeField, HideInInspector] private PropertyMetadata[] m_AdvancedPropertiesMetadata = null;
        [FormerlySerializedAs("m_ActuatorSignalMetadata"), SerializeField, HideInInspector] private SignalMetadata[] m_SignalMetadata = null;

        #endregion // Inspector

        #region Properties

        public override bool isCosmetic { get { return m_IsCosmetic; } }
        public bool isPaintable { get { return m_IsPaintable; } }
        public bool inheritsPlayerDefaultTheme { get { return m_InheritsPlayerDefaultTheme; } }
        public bool isCosmeticTextureValid { get { return m_IsCosmeticTextureValid; } }

        public float baseCost { get { return m_Cost; } }
        /// <summary>
        /// Example: m_Cost 3 with a multiplier of 1.5 for the initial variant gives 4.5, while
        /// baseCost stays 3.
        /// </summary>
        public float cost { get { return m_Cost * MassVariantConfig.GetCostMultiplier(m_InitialMassVariant); } }
        public bool isSingleton { get { return m_IsSingleton; } }
        public bool isExperimental { get { return m_IsExperimental; } }
        public bool isResizable { get { return prefab.resizer != null; } }
        public bool isDangerous { get { return m_IsDangerous; } }

        public Part prefab { get { return m_Prefab; } }
        public override InventoryID inventoryId { get { return InventoryID.Parts; } }
        public PartType partType { get { return prefab.partType; } }
        /// <summary>
        /// Mass comes from the prefab for the initial variant, not from a field on this asset.
        /// </summary>
        public float mass { get { return prefab.GetVariantMass(m_InitialMassVariant); } }

        public string dimensions
        {
            get {
                if (prefab.resizer != null)
                {
                    return ResizeUI.GetSizeText(prefab.resizer.sizeAfterPlacement, prefab.resizer.resizeMask);
                }
                else
                {
                    Vector3 size = prefab.bounds.size;
                    // Same rounding as prop dimensions: each axis minus 0.3, rounded up, sorted
                    // and passed largest first, so (2.2, 0.9, 4.0) becomes (4, 2, 1).
                    int[] sorted = new int [] { Mathf.CeilToInt(size.x - 0.3f), Mathf.CeilToInt(size.y - 0.3f), Mathf.CeilToInt(size.z - 0.3f) }.OrderBy(a => a).ToArray();
                    return ResizeUI.GetSizeText(new Vector3Int(sorted[2], sorted[1], sorted[0]), AxisMask.XYZ);
                }
            }
        }

        public Sprite listIcon { get { return m_ListIcon; } }
        public int listOrder { get { return m_ListOrder; } }
        public virtual PropertyMetadata[] basicPropertiesMetadata { get { return m_BasicPropertiesMetadata; } }
        public virtual PropertyMetadata[] advancedPropertiesMetadata { get { return m_AdvancedPropertiesMetadata; } }
        public SignalMetadata[] signalMetadata { get { return m_SignalMetadata; } }
        public MassVariantTag InitialMassVariant { get { return m_InitialMassVariant; } }

        #endregion // Properties

        /// <summary>
        /// Filled only by Awake in play mode; outside play mode it stays empty.
        /// </summary>
        private Dictionary<string, IPropertyMetadata> m_PropertyTable = new Dictionary<string, IPropertyMetadata>();
        
        public IReadOnlyDictionary<string, IPropertyMetadata> propertyTable { get { return m_PropertyTable; } }

        private void Awake()
        {
            // Runs only when the prefab has a properties component and the game is playing. In
            // that case m_Prefab and both metadata arrays must be non-null.
            if (m_Prefab.properties && Application.isPlaying)
            {
                // Cleared first so keys from an earlier run do not linger.
                m_PropertyTable.Clear();
                
                for(int i = 0; i < m_BasicPropertiesMetadata.Length; i++)
                {
                    m_PropertyTable[m_BasicPropertiesMetadata[i].key] = m_BasicPropertiesMetadata[i];
                }
                
                // Advanced entries are written after basic ones, so an advanced entry wins when
                // both use the same key.
                for(int i = 0; i < m_AdvancedPropertiesMetadata.Length; i++)
                {
                    m_PropertyTable[m_AdvancedPropertiesMetadata[i].key] = m_AdvancedPropertiesMetadata[i];
                }
                
                // Indexing and checking are separate passes, so the table is complete before any
                // Validate call runs.
                for(int i = 0; i < m_BasicPropertiesMetadata.Length; i++)
                {
                    var meta = m_BasicPropertiesMetadata[i];
                    // An entry whose key is absent from the prefab's property data is only logged,
                    // not validated; it still stays in propertyTable from the first pass.
                    if (m_Prefab.properties.data.GetProperty(meta?.key) is IProperty prop)
                    {
                        meta.Validate(prop);
                    }
                    else
                    {
                        Debug.LogError($"[{this.GetType()}] Key, {meta?.key}, on property metadata, {meta?.name}, of part, {name}, is null or missing", this);
                    }
                }
                for(int i = 0; i < m_AdvancedPropertiesMetadata.Length; i++)
                {
                    var meta = m_AdvancedPropertiesMetadata[i];
                    if (m_Prefab.properties.data.GetProperty(meta?.key) is IProperty prop)
                    {
                        meta.Validate(prop);
                    }
                    else
                    {
                        Debug.LogError($"[{this.GetType()}] Key, {meta?.key}, on property metadata, {meta?.name}, of part, {name}, is null or missing", this);
                    }
                }
            }
        }

        public PartFilterFlags GetFilter()
        {
            // Flags accumulate, so one part can match several filter categories. Example: an
            // experimental part with properties and full XYZ resizing gets ThreeAxisResize,
            // Experimental and Configurable.
            PartFilterFlags flags = 0;
            if (isResizable && (prefab.resizer.resizeMask & AxisMask.XYZ) == AxisMask.XYZ){
                flags |= PartFilterFlags.ThreeAxisResize;
            }
            if (isResizable && (prefab.resizer.resizeMask & AxisMask.XYZ) != AxisMask.XYZ){
                flags |= PartFilterFlags.LimitedResize;
            }
            if (prefab.onlySnapsToRod){
                flags |= PartFilterFlags.RodsOnly;
            }
            if (isExperimental){
                flags |= PartFilterFlags.Experimental;
            }
            if (prefab.controllable != null){
                flags |= PartFilterFlags.Controllable;
            }
            if (prefab.properties != null){
                flags |= PartFilterFlags.Configurable;
            }
            // Only a part with none of the features above is tagged Other. This keeps the result
            // nonzero, so a flag test can still match the part.
            if (flags == 0)
            {
                flags |= PartFilterFlags.Other;
            }

            return flags;
        }

        /// <summary>
        /// Overwrites the listed fields with other's values. The property and signal arrays are
        /// shared by reference, not duplicated. Fields not assigned here, such as
        /// m_InitialMassVariant and m_IsCosmeticTextureValid, keep this asset's values, and
        /// m_PropertyTable is left as it was.
        /// </summary>
        public void ReferenceCloneFrom(PartMetadata other)
        {
            m_Prefab = other.m_Prefab;
            m_Cost = other.m_Cost;
            m_IsSingleton = other.m_IsSingleton;
            m_IsExperimental = other.m_IsExperimental;
            m_IsCosmetic = other.m_IsCosmetic;
            m_IsDangerous = other.m_IsDangerous;
            m_IsPaintable = other.m_IsPaintable;
            m_InheritsPlayerDefaultTheme = other.m_InheritsPlayerDefaultTheme;
            m_ListIcon = other.m_ListIcon;
            m_ListOrder = other.m_ListOrder;
            m_BasicPropertiesMetadata = other.m_BasicPropertiesMetadata;
            m_AdvancedPropertiesMetadata = other.m_AdvancedPropertiesMetadata;
            m_SignalMetadata = other.m_SignalMetadata;
        }
    }
}
