/*
 * Picker for transmitter IDs. Each item colors its background with its ID's main color when it
 * wakes. Choosing an item moves the indicator onto it, shows the ID's icon and switches the left
 * and right hand toggles to match the ID's category.
 */
using BeauPools;
using BeauUtil;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    public class TransmitterIDItem : ValueItem<TransmitterID>
    {
        [SerializeField] private Image m_Background = null;

        /// <summary>
        /// The value is read once here, so an item's color reflects the value it holds at Awake.
        /// </summary>
        private void Awake()
        {
            var metadata = Singleton<RobotManager>.I.transmitterManager.resources.GetTransmitterMetadata(value);
            m_Background.color = metadata.mainColor;
        }
    }

    public class TransmitterIDPicker : ValuePicker<TransmitterIDItem, TransmitterID>
    {
        [SerializeField] private RectTransform m_Indicator = null;
        [SerializeField] private Image m_IndicatorIcon = null;
        [SerializeField] private Image m_TabIcon = null;
        [SerializeField] private BadgedToggleItem m_LeftHandToggle = null;
        [SerializeField] private GameObject m_LeftHandNodeChild = null;
        [SerializeField] private BadgedToggleItem m_RightHandToggle = null;
        [SerializeField] private GameObject m_RightHandNodeChild = null;

        protected override void OnItemChanged(TransmitterIDItem inItem)
        {
            m_Indicator.localPosition = inItem.transform.localPosition;
            var metadata = Singleton<RobotManager>.I.transmitterManager.resources.GetTransmitterMetadata(inItem.value);
            m_IndicatorIcon.sprite = metadata.icon;

            if (m_TabIcon != null)
            {
                m_TabIcon.sprite = metadata.icon;
            }

            TransmitterCategory category = TransmitterUtil.GetCategoryForID(inItem.value);
            // Only one hand side can be on, and a category other than Left or Right turns both
            // off. Assigning isOn fires the toggles' change events whenever the value actually
            // changes.
            bool toggle = category == TransmitterCategory.Left;
            m_LeftHandNodeChild.SetActive(toggle);
            m_LeftHandToggle.selectable.isOn = toggle;
            toggle = category == TransmitterCategory.Right;
            m_RightHandNodeChild.SetActive(toggle);
            m_RightHandToggle.selectable.isOn = toggle;
        }
    }
}
