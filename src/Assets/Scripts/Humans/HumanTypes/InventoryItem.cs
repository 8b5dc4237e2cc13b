/*
 * Maps an inventory key to its holdable item and the hand it prefers; WhichHand names the two
 * hands.
 */
using UnityEngine;

namespace Lorbetor.Humans.HumanTypes {

    [System.Serializable]
    public struct InventoryItem {
        public InventoryKey key;
        public HumanHoldableItem item;
        public WhichHand preferedSide;
    }

    public enum WhichHand {
        Left,
        Right
    }
}
