/*
 * Value key pairing an inventory with a hash id, so equal hash ids from different inventories stay
 * distinct in dictionaries and sets.
 */
using System;

namespace Lorbetor
{
    /// <summary>
    /// An asset, by its inventory and its hash id: a key across inventories.
    /// </summary>
    public struct InventoryItemHashID : IEquatable<InventoryItemHashID>
    {
        public readonly InventoryID inventoryId;
        public readonly int hashId;

        public InventoryItemHashID(InventoryID inInventoryId, int inHashId)
        {
            inventoryId = inInventoryId;
            hashId = inHashId;
        }

        public bool Equals(InventoryItemHashID other)
        {
            return inventoryId == other.inventoryId && hashId == other.hashId;
        }

        public override bool Equals(object obj)
        {
            // Any other type, or null, is unequal.
            return obj is InventoryItemHashID && Equals((InventoryItemHashID) obj);
        }

        public override int GetHashCode()
        {
            // Mixes the inventory into the top byte: Constructs (1) with hash id 5 gives 5 ^
            // 16777216 = 16777221.
            return hashId ^ ((int) inventoryId << 24);
        }

        static public bool operator ==(InventoryItemHashID a, InventoryItemHashID b) { return a.Equals(b); }
        static public bool operator !=(InventoryItemHashID a, InventoryItemHashID b) { return !a.Equals(b); }
    }
}
