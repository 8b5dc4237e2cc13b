/*
 * Declares two read-only contracts: the identity, text, icon and cosmetic flag of an inventory
 * asset, and the rotation, scale and offset that pose its 3D icon.
 */
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// What inventory buttons and objectives know of an inventory asset.
    /// </summary>
    public interface IInventoryMetadata
    {
        string id { get; }
        /// <summary>
        /// InventoryMetadata returns HashOf(id) here.
        /// </summary>
        int hashId { get; }
        InventoryID inventoryId { get; }
        string displayName { get; }
        string description { get; }
        Sprite icon { get; }
        bool isCosmetic { get; }
    }

    /// <summary>
    /// How the 3D icon of an asset is posed.
    /// </summary>
    public interface IIconProperties
    {
        Vector3 iconRotation { get; }
        float iconScale { get; }
        Vector3 iconOffset { get; }
    }
}
