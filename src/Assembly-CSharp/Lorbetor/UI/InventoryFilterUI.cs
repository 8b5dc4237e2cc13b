/*
 * Runs a filter popup for an inventory list, with one toggle per filter flag, max cost and mass
 * fields, a search field, a clear button and an indicator. Preload builds the toggles from
 * GetFilterData and then SyncUI copies the filter state into every control. After that, each edit
 * changes the shared m_Filter, refreshes the clear button and indicator, and raises
 * onFilterChanged with the filter and the search text. SyncUI and the handlers write to controls
 * with the WithoutNotify setters, so those writes don't start the handlers again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BeauRoutine;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Lorbetor {
    public abstract class InventoryFilterUI<FilterT, FilterFlagT, AssetT, FilterItemT> : ListUI<FilterItemT, IFilterData<FilterFlagT>>, IPreloader
        where FilterT : IInventoryFilter<FilterFlagT, AssetT>
        where FilterFlagT : Enum
        where AssetT : IInventoryMetadata
        where FilterItemT : FilterItem<FilterFlagT> {

        [SerializeField] protected KeyboardField m_SearchField = null;

        [SerializeField] public Button m_ClearButton = null;

        [SerializeField] public GameObject m_FilterIndicator = null;

        [SerializeField] protected KeyboardField m_CostField = null;
        [SerializeField] protected KeyboardField m_MassField = null;

        [SerializeField] protected Transform m_PopupObject = null;

        [SerializeField] protected InventoryFilterConfig m_InventoryFilterConfig = null;

        /// <summary>
        /// The one filter state that every handler changes and every onFilterChanged listener
        /// receives. SyncUI is the only method that writes all of it back to the controls.
        /// </summary>
        protected FilterT m_Filter;

        // Event called when the filter changes.
        public event Action < FilterT, string > onFilterChanged;

        protected abstract IEnumerable < IFilterData < FilterFlagT >> GetFilterData();

        protected List < FilterItemT > m_FilterItems {
            get { return m_ActiveItems; }
        }

        // Accessor for the current filter.
        public FilterT filter {
            get { return m_Filter; }
        }

        public string search {
            get { return m_SearchField.text; }
        }

        private void Awake() {
            m_Filter.SetToAll();
            SyncUI();

            m_CostField.onEdited.AddListener(OnCostChanged);
            m_MassField.onEdited.AddListener(OnMassChanged);
            m_SearchField.onTextChanged.AddListener(OnSearchChange);

            m_ClearButton.onClick.AddListener(() => Clear(true));
        }

        /// <summary>
        /// Shows the current filter: a toggle per flag (all off when the filter lets everything through),
        /// the max cost and mass fields (empty when unset), the clear button and the filter indicator.
        /// </summary>
        protected void SyncUI() {
            bool isAll = m_Filter.IsAll();
            foreach (var item in m_ActiveItems) {
                // The pass-everything state is shown as every toggle off, even though GetFlag may
                // be true for each flag. When isAll is true, every toggle is set off.
                item.toggle.SetIsOnWithoutNotify(!isAll && m_Filter.GetFlag(item.value));
            }

            m_CostField.SetTextWithoutNotify(m_Filter.maxCost > 0 ? m_Filter.maxCost.ToString() : string.Empty);
            m_MassField.SetTextWithoutNotify(m_Filter.maxMass > 0 ? m_Filter.maxMass.ToString() : string.Empty);

            UpdateClearButtonAndIndicator();
        }

        private void UpdateClearButtonAndIndicator() {
            bool isDefault = m_Filter.IsDefault();
            bool wasActive = m_ClearButton.gameObject.activeSelf;

            // The clear button stays visible while there is search text, even if the filter is
            // default. The indicator below reflects only the filter.
            m_ClearButton.gameObject.SetActive(!isDefault || !string.IsNullOrEmpty(m_SearchField.text));
            // The text is repositioned only when the button's visibility actually flips.
            if (wasActive != m_ClearButton.gameObject.activeSelf) {
                m_SearchField.ResetTMPComponentLocalPosition();
            }
            m_FilterIndicator.SetActive(!isDefault);
        }

        protected void NotifyChange() {
            if (onFilterChanged != null) {
                onFilterChanged(m_Filter, m_SearchField.text);
            }
        }

        public bool IsFilterDefault() {
            return m_Filter.IsDefault();
        }

        /// <summary>
        /// Only the silent branch refreshes the clear button here; the notifying branch just
        /// assigns the text.
        /// </summary>
        public void ClearSearch(bool inNotify)
        {
            if (inNotify)
            {
                m_SearchField.text = string.Empty;
            }
            else
            {
                m_SearchField.SetTextWithoutNotify(string.Empty);
                UpdateClearButtonAndIndicator();
            }
        }

        public void Clear(bool inNotify) {
            // The search text is assigned through the normal setter even when inNotify is false.
            // The filter is then reset to all and the controls are resynced.
            m_SearchField.text = string.Empty;
            m_Filter.SetToAll();
            SyncUI();

            if (inNotify) {
                NotifyChange();
            }
        }

        private void OnCostChanged(KeyboardField inField) {
            float val;
            // If the text does not parse, the previous maxCost is kept. A negative value is made
            // positive, so "-5" becomes 5, and a cost of 0 is shown as an empty field.
            if (float.TryParse(inField.text, out val)) {
                m_Filter.maxCost = Mathf.Abs(val);
            }

            inField.SetTextWithoutNotify(m_Filter.maxCost > 0 ? m_Filter.maxCost.ToString() : string.Empty);

            UpdateClearButtonAndIndicator();
            NotifyChange();
        }

        private void OnMassChanged(KeyboardField inField)
        {
            float val;
            // This uses the same rules as the cost field: unparseable text keeps the old maxMass,
            // the sign is dropped, and 0 is shown as empty.
            if (float.TryParse(inField.text, out val)) {
                m_Filter.maxMass = Mathf.Abs(val);
            }

            inField.SetTextWithoutNotify(m_Filter.maxMass > 0 ? m_Filter.maxMass.ToString() : string.Empty);

            UpdateClearButtonAndIndicator();
            NotifyChange();
        }

        private void OnFlagChanged(FilterItemT inItem) {
            // if this toggle is the only one turned on, start from no flags
            if (m_ActiveItems.Count((a) => {return a.toggle.isOn;}) == 1 && inItem.toggle.isOn) {
                m_Filter.SetToNone();
            }

            m_Filter.SetFlag(inItem.value, inItem.toggle.isOn); // add or remove the flag based on the toggle

            // Turning off the last toggle returns to pass-everything rather than leaving an empty
            // filter.
            if (AllButtonsAreOff()) {
                m_Filter.SetToAll();
            }

            UpdateClearButtonAndIndicator();
            NotifyChange();
        }

        private void OnSearchChange(KeyboardField inField) {
            UpdateClearButtonAndIndicator();
            NotifyChange();
        }

        public bool AllButtonsAreOff() {
            return m_ActiveItems.TrueForAll((a) => !a.toggle.isOn);
        }

        // IPreloader Code
        public int preloadPriority => 0;

        public Future < bool > Preload(MonoBehaviour inHost) {
            // PopulateItems runs as a coroutine on inHost, and the future completes with true only
            // after it finishes.
            return Future.CreateLinked<bool>(PopulateItems, inHost);
        }

        public IEnumerator PopulateItems(Future < bool > inFuture) {
            IEnumerable < IFilterData < FilterFlagT >> filterData = GetFilterData();
            Populate(filterData);

            // SyncUI and completion wait one frame after Populate.
            yield return null;

            SyncUI();
            inFuture.Complete(true);
        }

        // ListUI pass-throughs
        protected override Transform GetItemParentAt(int a) {
            // Every item is parented to the popup, whatever its index.
            return m_PopupObject;
        }

        protected override void InitItem(FilterItemT inItem) {
            inItem.transform.SetParent(m_PopupObject);
        }

        protected override void UpdateItem(FilterItemT inItem, IFilterData < FilterFlagT > inData)
        {
            inItem.value = inData.Filter;
            inItem.toggle.SetIsOnWithoutNotify(false);
            // ClearItem removes this listener. Without that, a reused item would call
            // OnFlagChanged once for every time it had been updated.
            inItem.toggle.onValueChanged.AddListener((value) => OnFlagChanged(inItem));
            inItem.toggle.targetGraphic.color = inData.PrimaryColor;   // colored border
            inItem.toggle.graphic.color = inData.PrimaryColor;         // colored center
            inItem.text.text = (string)inData.Description;
        }

        protected override void ClearItem(FilterItemT inItem) {
            inItem.toggle.onValueChanged.RemoveAllListeners();
        }
    }
}
