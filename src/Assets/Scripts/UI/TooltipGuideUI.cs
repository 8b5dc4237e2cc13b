/*
 * Shows the guide prefab for an inventory item inside the tooltip, and hides itself when the item
 * has no guide or guides are turned off in settings. Each guide is instantiated under m_Mount the
 * first time it is needed and cached by inventory and hash id. From then on, switching items only
 * toggles which cached instance is active.
 */
using System.Collections.Generic;
using Lorbetor.Settings;
using UnityEngine;
using UnityEngine.Serialization;

namespace Lorbetor
{
    public class TooltipGuideUI : MonoBehaviour
    {
        [SerializeField]
        private Transform m_Mount;

        private Dictionary<InventoryItemHashID, GameObject> m_Guides = new Dictionary<InventoryItemHashID, GameObject>();

        private GameObject m_CurrentGuide;

        public void SetGuide(InventoryMetadata inMetadata)
        {
            if (!GameSettings.properties.showTooltipGuides.Value || inMetadata?.guide == null)
            {
                gameObject.SetActive(false);
                return;
            }
            gameObject.SetActive(true);
            InventoryItemHashID indexKey = new InventoryItemHashID(inMetadata.inventoryId, inMetadata.hashId);
            GameObject guide;
            // A cached guide is reused, so each item's guide is created only once for this
            // component.
            if (!m_Guides.TryGetValue(indexKey, out guide))
            {
                guide = GameObject.Instantiate(inMetadata.guide, m_Mount, false);
                m_Guides.Add(indexKey, guide);
            }
            // Hides the previously shown guide so that at most one guide is active at a time.
            if (m_CurrentGuide != guide)
            {
                if (m_CurrentGuide != null)
                {
                    m_CurrentGuide.SetActive(false);
                }
                m_CurrentGuide = guide;
                guide.gameObject.SetActive(true);
            }
        }
    }
}
