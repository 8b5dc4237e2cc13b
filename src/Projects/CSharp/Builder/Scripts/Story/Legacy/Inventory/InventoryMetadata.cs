/*
 * Base asset for inventory items: a ScriptableObject that gives the item's id, localized name and
 * description, icon, guide and 3D icon pose to the inventory interfaces, and lets a tree node read
 * and replace its name term through ITreeNodeData. The id falls back to the asset name, and hashId
 * caches the FNV-1a hash of whichever id is current, recomputing only when that id changes.
 * Subclasses supply the inventory id and may override the cosmetic flag and the text.
 */
using I2.Loc;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// An asset offered in an inventory: its id, name, description, icon and how its 3D icon is posed.
    /// </summary>
    public abstract class InventoryMetadata : ScriptableObject, IInventoryMetadata, IIconProperties, ITreeNodeData
    {
        [Header("Inventory")]
        [SerializeField] private string m_Id = null;
        [SerializeField] private LocalizedString m_DisplayName;
        [SerializeField] private LocalizedString m_Description;
        [SerializeField] private Sprite m_Icon = null;
        [SerializeField, Tooltip("Shown with the tooltip when guides are on")] private GameObject m_Guide = null;

        [Header("Icon")]
        [SerializeField] private Vector3 m_IconRotation = Vector3.zero;
        [SerializeField] private float m_IconScale = 1;
        [SerializeField] private Vector3 m_IconOffset = Vector3.zero;

        /// <summary>
        /// The cached hash and the id it was computed from; not serialized, so the hash is rebuilt
        /// on the first read after load.
        /// </summary>
        [System.NonSerialized] private int m_HashId;
        [System.NonSerialized] private string m_HashedId;

        /// <summary>
        /// Unique id of the asset; its name when none is set.
        /// </summary>
        public string id
        {
            get { return string.IsNullOrEmpty(m_Id) ? name : m_Id; }
        }

        /// <summary>
        /// Hash of the id: the asset's key in robot files and lock state tables.
        /// </summary>
        public int hashId
        {
            get
            {
                string currentId = id;
                // Compares against the current id rather than a flag, so renaming the asset or
                // setting m_Id re-hashes on the next read.
                if (m_HashedId != currentId)
                {
                    m_HashedId = currentId;
                    m_HashId = HashOf(currentId);
                }
                return m_HashId;
            }
        }

        public abstract InventoryID inventoryId { get; }

        public virtual bool isCosmetic { get { return false; } }

        /// <summary>
        /// Returns the LocalizedString through its implicit conversion to string.
        /// </summary>
        public virtual string displayName { get { return m_DisplayName; } }

        public virtual string description { get { return m_Description; } }

        public Sprite icon { get { return m_Icon; } }

        /// <summary>
        /// Guide shown with the asset's tooltip.
        /// </summary>
        public GameObject guide { get { return m_Guide; } }

        #region IIconProperties

        public Vector3 iconRotation { get { return m_IconRotation; } }
        public float iconScale { get { return m_IconScale; } }
        public Vector3 iconOffset { get { return m_IconOffset; } }

        #endregion // IIconProperties

        #region ITreeNodeData

        /// <summary>
        /// Inventory assets are always leaves of the tree, never categories.
        /// </summary>
        bool ITreeNodeData.isLeafData { get { return true; } }

        void ITreeNodeData.SetDisplayNameKey(string inNameKey)
        {
            // Points the display name at a new localization term.
            m_DisplayName = new LocalizedString(inNameKey);
        }

        string ITreeNodeData.GetDisplayNameKey()
        {
            // mTerm is the term key, not the translated text.
            return m_DisplayName.mTerm;
        }

        #endregion // ITreeNodeData

        /// <summary>
        /// The hash of an id (FNV-1a): the same on every run and machine.
        /// </summary>
        static public int HashOf(string inId)
        {
            // Null and empty ids both map to 0.
            if (string.IsNullOrEmpty(inId))
                return 0;

            // unchecked lets the multiply wrap modulo 2^32 instead of throwing when overflow
            // checking is on.
            unchecked
            {
                // The FNV-1a 32-bit offset basis; the multiplier below is its prime.
                uint hash = 2166136261;
                for (int i = 0; i < inId.Length; ++i)
                {
                    // Each UTF-16 char is mixed in whole, not byte by byte: for "a" the hash is
                    // the basis XOR 97, then times the prime.
                    hash ^= inId[i];
                    hash *= 16777619;
                }
                // The cast keeps the bits, so about half of all ids get negative keys.
                return (int) hash;
            }
        }
    }
}
