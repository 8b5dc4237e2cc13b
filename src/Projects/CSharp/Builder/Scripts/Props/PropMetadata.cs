/*
 * Describes one placeable prop for the inventory: its prefab, a complexity score and several
 * flags. Most derived values read straight from the prefab, so only displayName tolerates a
 * missing prefab. GetFilter sorts the prop into resize categories for PropsDatabase.Filter, which
 * also compares complexity against its maxCost. MetadataValidate reports an empty id, name or
 * description.
 */
using UnityEngine;
using System.Linq;

namespace Lorbetor
{
    [CreateAssetMenu(menuName = "Lorbetor/Metadata/Prop Metadata", fileName = "PropMetadata")]
    public class PropMetadata : InventoryMetadata
    {
        [Header("Prop")]
        [SerializeField] private Prop m_Prefab;
        [SerializeField] private float m_Complexity;
        [SerializeField, HideInInspector] private bool m_IsCosmetic = false;
        [SerializeField] private bool m_IsPrimitive = false;
        [SerializeField, Tooltip("If true the prop cannot be sucked into the vacuum regardless of mass or volume thresholds")] private bool m_NotVacuumable = false;

        public override bool isCosmetic { get { return m_IsCosmetic; } }
        public bool isPrimitive { get { return m_IsPrimitive; } }
        public bool notVacuumable { get { return m_NotVacuumable; } }
        /// <summary>
        /// Reads m_Prefab without a null check, as do the prefab-based members below except
        /// displayName.
        /// </summary>
        public bool isResizable { get { return m_Prefab.resizer != null; } }

        public Prop prefab { get { return m_Prefab; } }
        public override InventoryID inventoryId { get { return InventoryID.Props; } }
        public PropType propType { get { return prefab.propType; } }

        public float complexity { get { return m_Complexity; } }

        public override string displayName
        {
            get { return m_Prefab == null ? "Unknown Prop" : m_Prefab.name; }
        }

        private void Awake()
        {
        }
        
        public string dimensions
        {
            get {
                // A resizable prop reports its size after placement and the axes it may resize on.
                if (prefab.resizer != null)
                {
                    return ResizeUI.GetSizeText(prefab.resizer.sizeAfterPlacement, prefab.resizer.resizeMask);
                }
                else
                {
                    Vector3 size = prefab.bounds.size;
                    // Each axis is reduced by 0.3 before rounding up, so sizes up to 0.3 past a
                    // whole unit round down. Example: size (2.2, 0.9, 4.0) gives 2, 1 and 4, which
                    // sort to 1, 2, 4 and are passed as (4, 2, 1), largest first.
                    int[] sorted = new int [] { Mathf.CeilToInt(size.x - 0.3f), Mathf.CeilToInt(size.y - 0.3f), Mathf.CeilToInt(size.z - 0.3f) }.OrderBy(a => a).ToArray();
                    return ResizeUI.GetSizeText(new Vector3Int(sorted[2], sorted[1], sorted[0]), AxisMask.XYZ);
                }
            }
        }

        public PropFilterFlags GetFilter()
        {
            PropFilterFlags flags = 0;
            // The two tests are exclusive, so a resizable prop gets exactly one resize flag.
            // Example: a mask covering only X and Y gives LimitedResize.
            if (isResizable && (prefab.resizer.resizeMask & AxisMask.XYZ) == AxisMask.XYZ){
                flags |= PropFilterFlags.ThreeAxisResize;
            }
            if (isResizable && (prefab.resizer.resizeMask & AxisMask.XYZ) != AxisMask.XYZ){
                flags |= PropFilterFlags.LimitedResize;
            }
            // A non-resizable prop falls back to Other, so the result is never 0.
            if (flags == 0)
            {
                flags |= PropFilterFlags.Other;
            }

            return flags;
        }

        public bool MetadataValidate()
        {
            bool isValid = true;

            // An empty id is an error, while an empty name or description only warns; any of the
            // three makes the result false.
            if (this.id == "")
            {
                Debug.LogError(string.Format("[PropMetaData] PropMetadata has an invalid ID"), this);
                isValid = false;
            }

            if (this.displayName == "")
            {
                Debug.LogWarning(string.Format("[PropMetaData] PropMetadata has no display name"), this);
                isValid = false;
            }

            if (this.description == "")
            {
                Debug.LogWarning(string.Format("[PropMetaData] PropMetadata has no description"), this);
                isValid = false;
            }

            return isValid;
        }
    }

}
