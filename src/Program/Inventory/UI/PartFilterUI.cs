/*
 * Part filter panel whose options come from the part entries in the inventory filter config.
 */
using System.Collections.Generic;
using System.Linq;

namespace Lorbetor
{
    public class PartFilterUI : InventoryFilterUI<PartsDatabase.Filter, PartFilterFlags, PartMetadata, PartFilterItem>
    {
        // Gets the list of filter data
        protected override IEnumerable<IFilterData<PartFilterFlags>> GetFilterData()
        {
            // Only entries marked ShowAsTag become options, and each one is cast to the
            // filter-data interface.
            return m_InventoryFilterConfig.partFilterData
                .Where(a => a.ShowAsTag)
                .Select((datum) => { return datum as IFilterData<PartFilterFlags>; });
        }
    }
}
