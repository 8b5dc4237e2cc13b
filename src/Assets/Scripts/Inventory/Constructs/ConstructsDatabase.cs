/*
 * Provides the inventory database asset for constructs and its filter, which the asset menu can
 * create. The filter tests each ConstructMetadata against an optional cost cap, an optional mass
 * cap and a flag mask. A cap of zero or less means no cap. The interface methods toggle flags and
 * reset the filter to the pass-all or reject-all state.
 */
using UnityEngine;

namespace Lorbetor
{
    [CreateAssetMenu(menuName = "Lorbetor/Database/Constructs", fileName = "ConstructsDatabase")]
    public sealed class ConstructsDatabase : InventoryDatabase<ConstructMetadataNode, ConstructMetadata>
    {
        public override InventoryID inventoryId { get { return InventoryID.Constructs; } }

        public struct Filter : IInventoryFilter<ConstructFilterFlags, ConstructMetadata>
        {
            public float maxCost { readonly get; set; }
            public float maxMass { readonly get; set; }
            public ConstructFilterFlags flags;

            bool IInventoryFilter<ConstructFilterFlags, ConstructMetadata>.Filter(ConstructMetadata inMeta)
            {
                // Fast path: with no caps and every flag set, every item passes, even one whose
                // GetFilter shares no bit with All.
                if (maxCost <= 0 && maxMass <= 0 && flags == ConstructFilterFlags.All)
                {
                    return true;
                }

                // Example: maxCost 100 rejects an item costing 150, and maxCost 0 skips this test.
                if (maxCost > 0 && inMeta.cost > maxCost) {
                    return false;
                }
                if (maxMass > 0 && inMeta.mass > maxMass) {
                    return false;
                }

                // An item passes if it shares at least one flag with the mask. An empty mask
                // rejects every item that gets this far, which is how SetToNone hides everything.
                return (flags & inMeta.GetFilter()) != 0;
            }

            bool IInventoryFilter<ConstructFilterFlags, ConstructMetadata>.GetFlag(ConstructFilterFlags inFlag)
            {
                // True only when every bit of inFlag is set, so a combined flag needs all of its
                // parts.
                return (flags & inFlag) == inFlag;
            }

            void IInventoryFilter<ConstructFilterFlags, ConstructMetadata>.SetFlag(ConstructFilterFlags inFlag, bool inOn)
            {
                if (inOn) {
                    flags |= inFlag;
                } else {
                    flags &= ~inFlag;
                }
            }

            void IInventoryFilter<ConstructFilterFlags, ConstructMetadata>.SetToAll()
            {
                this.maxCost = 0;
                this.maxMass = 0;
                flags = ConstructFilterFlags.All;
            }

            void IInventoryFilter<ConstructFilterFlags, ConstructMetadata>.SetToNone()
            {
                this.maxCost = 0;
                this.maxMass = 0;
                flags = 0;
            }

            /// <summary>
            /// The default is the pass-all state, so IsDefault and IsAll always agree.
            /// </summary>
            void IInventoryFilter<ConstructFilterFlags, ConstructMetadata>.SetToDefault()
            {
                ((IInventoryFilter<ConstructFilterFlags, ConstructMetadata>) this).SetToAll();
            }

            bool IInventoryFilter<ConstructFilterFlags, ConstructMetadata>.IsDefault()
            {
                return ((IInventoryFilter<ConstructFilterFlags, ConstructMetadata>) this).IsAll();
            }

            bool IInventoryFilter<ConstructFilterFlags, ConstructMetadata>.IsAll()
            {
                return this.maxCost == 0 && this.maxMass == 0 && flags == ConstructFilterFlags.All;
            }

            bool IInventoryFilter<ConstructFilterFlags, ConstructMetadata>.IsNone()
            {
                return this.maxCost == 0 && this.maxMass == 0 && flags == 0;
            }
        }
    }
}
