/*
 * Designer-made asset that bundles inventory assets with a title and icon; all are set in the
 * inspector and read through getters.
 */
using I2.Loc;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// Inventory assets unlocked or featured together, with the icon and title shown for them.
    /// </summary>
    [CreateAssetMenu(menuName = "Lorbetor/Inventory/Inventory Group", fileName = "InventoryGroup")]
    public class InventoryGroup : ScriptableObject
    {
        [SerializeField] private LocalizedString m_Title;
        [SerializeField] private Sprite m_Icon = null;
        [SerializeField] private InventoryMetadata[] m_Items = new InventoryMetadata[0];

        /// <summary>
        /// The localized title is converted to a string each time it is read.
        /// </summary>
        public string title { get { return m_Title; } }

        public Sprite icon { get { return m_Icon; } }

        public InventoryMetadata[] items { get { return m_Items; } }
    }
}
