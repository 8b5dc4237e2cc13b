/*
 * Declares the parts inventory database and its filter struct, which decides whether one part's
 * metadata passes the current cost limit, mass limit and category flags. The filter's interface
 * members are implemented explicitly, so callers reach them through IInventoryFilter. SetToAll,
 * IsAll and the default-state members all share one state: zero limits and all flags.
 */
using UnityEngine;

namespace Lorbetor
{
    [CreateAssetMenu(menuName = "Lorbetor/Database/Parts", fileName = "PartsDatabase")]
    public sealed class PartsDatabase : InventoryDatabase<PartMetadataNode, PartMetadata>
    {
        public override InventoryID inventoryId { get { return InventoryID.Parts; } }

        public struct Filter : IInventoryFilter<PartFilterFlags, PartMetadata>
        {
            /// <summary>
            /// A value of zero or less means no limit; SetToAll and SetToNone both reset it to
            /// zero.
            /// </summary>
            public float maxCost { readonly get; set; }
            public float maxMass { readonly get; set; }
            public PartFilterFlags flags;

            bool IInventoryFilter<PartFilterFlags, PartMetadata>.Filter(PartMetadata inMeta)
            {
                // Fast path: the unfiltered state passes every part without computing the part's
                // flags.
                if (maxCost <= 0 && maxMass <= 0 && flags == PartFilterFlags.All)
                {
                    return true;
                }

                // Example: with maxCost 10, a part whose cost after its mass-variant multiplier is
                // 12 is rejected.
                if (maxCost > 0 && inMeta.cost > maxCost) {
                    return false;
                }
                if (maxMass > 0 && inMeta.mass > maxMass) {
                    return false;
                }

                // A part passes if it carries any one of the selected flags. With flags at 0
                // nothing passes, even when no limits are set.
                return (flags & inMeta.GetFilter()) != 0;
            }

            bool IInventoryFilter<PartFilterFlags, PartMetadata>.GetFlag(PartFilterFlags inFlag)
            {
                // True only when every bit of inFlag is set, so a combined flag needs all of its
                // bits on.
                return (flags & inFlag) == inFlag;
            }

            void IInventoryFilter<PartFilterFlags, PartMetadata>.SetFlag(PartFilterFlags inFlag, bool inOn)
            {
                if (inOn) {
                    flags |= inFlag;
                } else {
                    flags &= ~inFlag;
                }
            }
            
            void IInventoryFilter<PartFilterFlags, PartMetadata>.SetToAll()
            {
                this.maxCost = 0;
                this.maxMass = 0;
                flags = PartFilterFlags.All;
            }

            void IInventoryFilter<PartFilterFlags, PartMetadata>.SetToNone()
            {
                this.maxCost = 0;
                this.maxMass = 0;
                flags = 0;
            }

            void IInventoryFilter<PartFilterFlags, PartMetadata>.SetToDefault()
            {
                ((IInventoryFilter<PartFilterFlags, PartMetadata>) this).SetToAll();
            }

            bool IInventoryFilter<PartFilterFlags, PartMetadata>.IsDefault()
            {
                return ((IInventoryFilter<PartFilterFlags, PartMetadata>) this).IsAll();
            }

            bool IInventoryFilter<PartFilterFlags, PartMetadata>.IsAll()
            {
                return this.maxCost == 0 && this.maxMass == 0 && flags == PartFilterFlags.All;
            }

            bool IInventoryFilter<PartFilterFlags, PartMetadata>.IsNone()
            {
                return this.maxCost == 0 && this.maxMass == 0 && flags == 0;
            }
        }
    }
}
