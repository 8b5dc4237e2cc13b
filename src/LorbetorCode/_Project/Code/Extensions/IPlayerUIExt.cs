/*
 * Returns the parts or constructs inventory UI for an inventory id, or null for any other id.
 */
using UnityEngine;

namespace Lorbetor
{
    static public class IPlayerUIExt
    {
        static public IInventoryUI GetInventoryUI(this IPlayerUI inUI, InventoryID inId)
        {
            switch (inId) {
                case InventoryID.Part: return inUI.partsUI;
                case InventoryID.Construct: return inUI.constructsUI;
                default: return null;
            }
        }
    }
}
