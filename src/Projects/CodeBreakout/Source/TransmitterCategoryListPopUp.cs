/*
 * Fills a pop-up list once at Start with the categories the resources report as enabled, styling
 * each entry with that category's metadata.
 */
using BeauPools;
using UnityEngine;

namespace Lorbetor
{
    public class TransmitterCategoryItem : ListItem<TransmitterCategory>
    {
    }

    public class TransmitterCategoryListPopUp : PopUpListUI<TransmitterCategoryItem, TransmitterCategory>
    {
        [SerializeField] private TransmitterResources m_Resources = null;

        private void Start()
        {
            // Populate runs inside the using block, while the pooled list is still held.
            using(var list = PooledList<TransmitterCategory>.Create())
            {
                m_Resources.GetEnabledCategories(list);
                Populate(list);
            }
        }

        protected override IListItemStyle GetItemStyle(TransmitterCategory inData)
        {
            return m_Resources.GetCategoryMetadata(inData);
        }
    }
}
