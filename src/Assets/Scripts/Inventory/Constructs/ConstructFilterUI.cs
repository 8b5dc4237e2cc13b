/*
 * Filter bar for the construct inventory. Its tags come from the configured construct filter data,
 * keeping only entries marked to show as a tag.
 */
using System.Collections.Generic;
using System.Linq;

namespace Lorbetor
{
    public class ConstructFilterUI : InventoryFilterUI<ConstructsDatabase.Filter, ConstructFilterFlags, ConstructMetadata, ConstructFilterItem>
    {
        protected override IEnumerable<IFilterData<ConstructFilterFlags>> GetFilterData()
        {
            return m_InventoryFilterConfig.constructFilterData.Where((a) => a.ShowAsTag).Select(datum => (IFilterData<ConstructFilterFlags>) datum);
        }
    }
}
