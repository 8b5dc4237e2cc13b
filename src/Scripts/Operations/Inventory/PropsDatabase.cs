/*
 * Declares the props inventory database and its filter struct, which decides whether one prop's
 * metadata passes the current limit and resize category flags. Its explicit interface members
 * mirror PartsDatabase.Filter. The unfiltered state is zero limits and all flags, and SetToDefault
 * and IsDefault route to SetToAll and IsAll.
 */
using UnityEngine;

namespace Lorbetor {
    [CreateAssetMenu(menuName = "Lorbetor/Database/Props", fileName = "PropsDatabase")]
    public sealed class PropsDatabase : InventoryDatabase<PropMetadataNode, PropMetadata> {
        public override InventoryID inventoryId { get { return InventoryID.Props; } }

        public struct Filter : IInventoryFilter<PropFilterFlags, PropMetadata>
        {
            /// <summary>
            /// Compared against the prop's complexity rather than a cost; a value of zero or less
            /// means no limit.
            /// </summary>
            public float maxCost { readonly get; set; }
            public float maxMass { readonly get; set; }
            public PropFilterFlags flags;

            bool IInventoryFilter<PropFilterFlags, PropMetadata>.Filter(PropMetadata inMeta)
            {
                // The unfiltered state passes every prop without building its flags.
                if (maxCost <= 0 && maxMass <= 0 && flags == PropFilterFlags.All)
                {
                    return true;
                }

                // Example: with maxCost 5, a prop of complexity 7 is rejected before its flags are
                // checked.
                if (maxCost > 0 && inMeta.complexity > maxCost)
                {
                    return false;
                }

                // A prop passes on any shared flag. Non-resizable props carry only Other, so they
                // pass only when Other is selected.
                return (flags & inMeta.GetFilter()) != 0;
            }

            bool IInventoryFilter<PropFilterFlags, PropMetadata>.GetFlag(PropFilterFlags inFlag)
            {
                // True only if every bit of inFlag is set.
                return (flags & inFlag) == inFlag;
            }

            void IInventoryFilter<PropFilterFlags, PropMetadata>.SetFlag(PropFilterFlags inFlag, bool inOn)
            {
                if (inOn)
                {
                    flags |= inFlag;
                }
                else
                {
                    flags &= ~inFlag;
                }
            }

            void IInventoryFilter<PropFilterFlags, PropMetadata>.SetToAll()
            {
                this.maxCost = 0;
                this.maxMass = 0;
                flags = PropFilterFlags.All;
            }

            void IInventoryFilter<PropFilterFlags, PropMetadata>.SetToNone()
            {
                this.maxCost = 0;
                this.maxMass = 0;
                flags = 0;
            }

            void IInventoryFilter<PropFilterFlags, PropMetadata>.SetToDefault()
            {
                ((IInventoryFilter<PropFilterFlags, PropMetadata>) this).SetToAll();
            }

            bool IInventoryFilter<PropFilterFlags, PropMetadata>.IsDefault()
            {
                return ((IInventoryFilter<PropFilterFlags, PropMetadata>) this).IsAll();
            }

            bool IInventoryFilter<PropFilterFlags, PropMetadata>.IsAll()
            {
                return this.maxCost == 0 && this.maxMass == 0 && flags == PropFilterFlags.All;
            }

            bool IInventoryFilter<PropFilterFlags, PropMetadata>.IsNone()
            {
                return this.maxCost == 0 && this.maxMass == 0 && flags == 0;
            }
        }
    }
}
