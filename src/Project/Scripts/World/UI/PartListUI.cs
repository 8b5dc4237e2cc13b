/*
 * Shows the robot's parts that pass Predicate as a sorted, paged list of toggles. It keeps three
 * things in step: the toggle group's selected indexes, each part's isEditing flag and
 * RobotManager's shared partSelection. Toggle changes flow out through OnToggleSelectionChanged,
 * while selection and robot-edit messages flow back in through UpdateSelectedParts and
 * UpdateAllParts. Guard flags and a counter stop each direction from echoing the other. Enable
 * must run before the list reacts to messages, and Disable clears the editing state and
 * unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BeauCast;
using BeauPools;
using BeauUtil;
using UnityEngine;
using UnityEngine.Events;

namespace Lorbetor
{
    public abstract class
        PartListUI<ItemT> : PagedListUI<ItemT, Part>
        where ItemT : PartItem
    {
        /// <summary>
        /// Sorted parts that pass Predicate; an index into this list is used both as the toggle
        /// index and as the index into items.
        /// </summary>
        [NonSerialized] private List<Part> m_AllParts = new List<Part>();
        [NonSerialized] private List<Part> m_SelectedParts = new List<Part>();
        [SerializeField] private SelectionToggleGroup m_ToggleGroup;

        private ReadOnlyCollection<Part> m_AllPartsRO;
        private ReadOnlyCollection<Part> m_SelectedPartsRO;

        private Messenger m_Messenger;
        /// <summary>
        /// Set while this list writes to partSelection, so any SelectionChanged delivered during
        /// that write is ignored.
        /// </summary>
        private bool m_IgnoreSelectionEvents;
        /// <summary>
        /// Set while Populate rebuilds the items, so toggle events raised during the rebuild are
        /// ignored.
        /// </summary>
        private bool m_IgnoreToggleGroupEvents;
        private bool m_Enabled;
        
        /// <summary>
        /// Toggle changes reach partSelection only while this is above zero. DisablePartSelection
        /// and UnDisablePartSelection lower and raise it, so calls must balance: starting at 1, two
        /// disables need two re-enables.
        /// </summary>
        private int m_UpdateSelectionOnToggleEvents = 1;

        public ReadOnlyCollection<Part> allParts
        {
            // Built once around the live list, so later changes show through without copying.
            get { return m_AllPartsRO ?? (m_AllPartsRO = new ReadOnlyCollection<Part>(m_AllParts)); }
        }

        public ReadOnlyCollection<Part> selectedParts
        {
            get { return m_SelectedPartsRO ?? (m_SelectedPartsRO = new ReadOnlyCollection<Part>(m_SelectedParts)); }
        }

        public void Enable()
        {
            if (!m_Enabled)
            {
                m_Enabled = true;
                
                // The messenger and the toggle listener are set up only on the first Enable; later
                // Enables reuse them.
                if (m_Messenger == false) {
                    m_Messenger = Messenger.Require(this);
                    m_ToggleGroup.onSelectionChanged.AddListener(OnToggleSelectionChanged);
                }

                m_Messenger.Register<SelectionBase<Part>>(SelectionBase<Part>.Message.SelectionChanged,
                                                         OnPartSelectionChanged)
                          .Register<RobotManager.Message.EditArgs>(RobotManager.Message.RobotEdited, OnRobotEdited);

                // The order matters. Parts are loaded first so that selected parts can be matched
                // to indexes, and the final call pushes the toggle state into isEditing and
                // partSelection.
                UpdateAllParts();
                UpdateSelectedParts();
                OnToggleSelectionChanged(m_ToggleGroup.selectedIndexes);
            }
        }

        public void Disable()
        {
            if (m_Enabled)
            {
                m_Enabled = false;

                // Parts stop editing when the list is disabled; the toggle listener stays
                // attached.
                for (int i = 0; i < m_SelectedParts.Count; ++i)
                {
                    m_SelectedParts[i].isEditing = false;
                }
                m_SelectedParts.Clear();

                if (Messenger.Root)
                {
                    m_Messenger.Deregister<SelectionBase<Part>>(SelectionBase<Part>.Message.SelectionChanged,
                                                      OnPartSelectionChanged)
                               .Deregister<RobotManager.Message.EditArgs>(RobotManager.Message.RobotEdited,
                                                                          OnRobotEdited);
                }
            }
        }

        protected abstract Boolean Predicate(Part inPart);

        public abstract Boolean CanMultiEditSelection();

        public event Action onSelectionChanged;
        public event Action<Part> onMouseEnter;
        public event Action<Part> onMouseExit;

        private void OnToggleSelectionChanged(IReadOnlyList<Int32> inSelectedIndexes)
        {
            if (m_IgnoreToggleGroupEvents)
            {
                return;
            }

            using(PooledList<Part> newSelection = PooledList<Part>.Create())
            {
                Boolean hasChanges = false;

                m_SelectedParts.Clear();
                for (Int32 i = 0; i < m_AllParts.Count; ++i)
                {
                    Part part = m_AllParts[i];
                    Boolean selected = inSelectedIndexes.Contains(i);
                    if (selected)
                    {
                        newSelection.Add(part);
                        m_SelectedParts.Add(part);
                    }
                    
                    // Only parts whose flag actually flips count as a change; if none flip,
                    // partSelection is left alone and onSelectionChanged is not raised.
                    if (selected != part.isEditing)
                    {
                        part.isEditing = selected;
                        hasChanges = true;
                    }
                }

                if (hasChanges)
                {
                    // Skipped while UpdateSelectedParts is applying the global selection, so that
                    // selection is not written back to itself.
                    if (m_UpdateSelectionOnToggleEvents > 0)
                    {
                        m_IgnoreSelectionEvents = true;
                        Singleton<RobotManager>.I.partSelection.Set(newSelection);
                        m_IgnoreSelectionEvents = false;
                    }

                    onSelectionChanged?.Invoke();
                }
            }
        }

        public void Deselect()
        {
            if (m_SelectedParts.Count > 0)
            {
                m_ToggleGroup.Deselect();
            }
        }

        protected override void InitItem(ItemT inItem)
        {
            // These add whatever handlers are attached to this list when the item is set up;
            // handlers added to onMouseEnter or onMouseExit later do not reach existing items.
            inItem.onMouseEnter += onMouseEnter;
            inItem.onMouseExit += onMouseExit;
            inItem.onNameChanged += OnNameChanged;
            m_ToggleGroup.AddToggle(inItem.toggle);
        }

        protected override void UpdateItem(ItemT inItem, Part inData)
        {
            inItem.ResetColors();
            inItem.SetPart(inData);
        }

        protected override void ClearItem(ItemT inItem)
        {
            inItem.SetPart(null);
        }

        private void OnNameChanged()
        {
            // Renaming a part re-sorts and repopulates the list, because the order can depend on
            // the name.
            Reload();
        }

        private void Reload()
        {
            // Orders by metadata listOrder when both parts have metadata and the values differ.
            // Otherwise it orders by the "name" property when both parts have one, and otherwise
            // treats the parts as equal. For example, listOrder 1 comes before 2, and with equal
            // listOrder "Arm" comes before "Base". List.Sort is not stable, so equal parts may
            // change places.
            m_AllParts.Sort((a, b) => {
                PartsDatabase db = Singleton<InventoryManager>.I.partsDatabase;
                PartMetadata aMeta = a.metadata;
                PartMetadata bMeta = b.metadata;
                if (aMeta != null && bMeta != null && aMeta.listOrder != bMeta.listOrder)
                {
                    return aMeta.listOrder.CompareTo(bMeta.listOrder);
                }

                Property<string> aName = a.properties?.Get<string>("name");
                Property<string> bName = b.properties?.Get<string>("name");
                
                if (aName != null && bName != null)
                {
                    return aName.Value.CompareTo(bName.Value);
                }

                return 0;
            });
            // Populate may fire toggle events; the flag keeps them from rewriting the selection.
            m_IgnoreToggleGroupEvents = true;
            Populate(m_AllParts);
            m_IgnoreToggleGroupEvents = false;
        }

        private void OnPartSelectionChanged(SelectionBase<Part> inSelection)
        {
            if (m_IgnoreSelectionEvents)
            {
                return;
            }

            UpdateSelectedParts();
        }

        private void OnRobotEdited(RobotManager.Message.EditArgs inArgs)
        {
            // Only edits to parts can change which parts exist, so other edits are ignored.
            if (inArgs.HasEdits(Robot.EditMask.Parts))
            {
                UpdateAllParts();
                UpdateSelectedParts();
            }
        }

        private void UpdateSelectedParts()
        {
            using (PooledList<Part> selection = PooledList<Part>.Create())
            {
                // Reads the global selection limited to parts this list accepts, then applies it
                // to the toggles while writes back to partSelection are suppressed.
                Singleton<RobotManager>.I.partSelection.FindObjects(selection, Predicate);

                DisablePartSelection();
                SetSelectedParts(selection);
                UnDisablePartSelection();
            }
        }

        public void DisablePartSelection()
        {
            m_UpdateSelectionOnToggleEvents--;
        }

        public void UnDisablePartSelection()
        {
            m_UpdateSelectionOnToggleEvents++;
        }

        /// <summary>
        /// Parts that are not in the list are skipped; the toggles are then set and the page
        /// switches to the first selected item.
        /// </summary>
        public void SetSelectedParts(ICollection<Part> inParts)
        {
            using(PooledList<Int32> indexes = PooledList<Int32>.Create())
            {
                foreach (var part in inParts)
                {
                    Int32 index = m_AllParts.IndexOf(part);
                    if (index != -1)
                    {
                        indexes.Add(index);
                    }
                }

                m_ToggleGroup.SetSelectedIndexes(indexes);
                ShowFirstSelection();
            }
        }

        public void SetSelectedParts(ICollection<UInt32> inRuntimeIds)
        {
            using(PooledList<Int32> indexes = PooledList<Int32>.Create())
            {
                foreach (var id in inRuntimeIds)
                {
                    // Matches on runtimeId: the first part with that id is used, and unknown ids
                    // are skipped.
                    Int32 index = m_AllParts.FindIndex(p => p.runtimeId == id);
                    if (index != -1)
                    {
                        indexes.Add(index);
                    }
                }

                m_ToggleGroup.SetSelectedIndexes(indexes);
                ShowFirstSelection();
            }
        }

        private void ShowFirstSelection()
        {
            IReadOnlyList<Int32> selectedInds = m_ToggleGroup.selectedIndexes;
            // With no selection, the current page is left as it is.
            Int32 firstSelection = (selectedInds != null && selectedInds.Count > 0) ? selectedInds[0] : -1;
            if (firstSelection != -1)
            {
                Transform parentPage = items[firstSelection].transform.parent;
                pagesControl.pageIndex = pagesControl.GetPageIndex(parentPage);
            }
        }

        private void UpdateAllParts()
        {
            Singleton<RobotManager>.I.FindParts(Predicate, m_AllParts, true);
            Reload();
        }

        /// <summary>
        /// Searches items linearly and returns null when no item shows the part.
        /// </summary>
        public ItemT FindItem(Part inPart)
        {
            var visibleItems = items;
            for (Int32 i = 0; i < visibleItems.Count; ++i)
            {
                ItemT item = visibleItems[i];
                if (item.part == inPart)
                {
                    return item;
                }
            }

            return null;
        }
    }
}
