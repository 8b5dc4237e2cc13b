/*
 * A part list limited to controllable parts. Each item is tinted with signalColor and shows the
 * icon of the signal whose hash code equals signalID. AutoselectAssignedControllables selects
 * every listed part that has that signal. Multi-editing is allowed only when all selected
 * controllables are of the same runtime type.
 */
using BeauPools;
using BeauRoutine;
using BeauUtil;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor {
    public class ControllablePartListUI : PartListUI<ControllableItem> {

        [SerializeField] private bool m_RequiresControls = false; 

        private Color m_SelectionColor;
        
        public int signalID { get; set; }
        public Color signalColor { get; set; }
        /// <summary>
        /// The setter recolours every existing item. Items updated later pick up the colour in
        /// UpdateItem.
        /// </summary>
        public Color selectedColor {
            get { return m_SelectionColor; }
            set {
                m_SelectionColor = value;
                foreach(ControllableItem i in items) {
                    i.selectedBackground.color = m_SelectionColor;   
                }
            }
        }

        // set what type of parts to add to this PartListUI
        protected override bool Predicate(Part inPart) {
            // With m_RequiresControls on, a controllable part is kept only if its metadata has at
            // least one signal entry. A part with zero entries is excluded.
            if (inPart.controllable && (!m_RequiresControls || inPart.metadata.signalMetadata.Length > 0)) {
        
                return true;
            }
                
            else
                return false;
               
        }

        // update an item's colors and signal icon for its part
        protected override void UpdateItem(ControllableItem inItem, Part inPart) {
            base.UpdateItem(inItem, inPart);
            inItem.signalBar.SetColor(signalColor, ColorUpdate.FullColor);
            inItem.iconBackground.SetColor(signalColor, ColorUpdate.FullColor);
            inItem.selectedBackground.color = m_SelectionColor;
            RefreshSignalIcon(inItem, inPart);
        }

        public void RefreshSignalIcons() {
            var items = this.items;
            for(int i = 0; i < items.Count; i++) {
                RefreshSignalIcon(items[i], items[i].part);
            }
        }

        private void RefreshSignalIcon(ControllableItem inItem, Part inPart) {
            var ctrlData = inPart.controllable.data;
            // Signals are matched by comparing GetHashCode with signalID, and the first match
            // wins. With no match, the icon is cleared.
            int iSignalIndex = ctrlData.signals.FindIndex(s => s.GetHashCode() == signalID);  // find controllables with same inputCode as clicked
            if (iSignalIndex != -1) {
                int signal = ctrlData.signals[iSignalIndex].signal;
                // The icon comes from the metadata entry whose signal value equals the matched
                // signal's value.
                SignalMetadata foundSignalMeta = System.Array.Find(inPart.metadata.signalMetadata, a => a.signal == signal); 
                inItem.signalIcon = foundSignalMeta.icon;
            }
            else {
                inItem.signalIcon = null;
            }
        }

        // select all assigned parts associated with the specific InputCode clicked
        public void AutoselectAssignedControllables() {
            var items = this.items;
            // The pooled list is returned when the using block ends, so SetSelectedParts must
            // finish with it before then.
            using (var selected = PooledList<Part>.Create()) {
                for(int i = 0; i < items.Count; i++) {
                    var item = items[i];
                    var part = item.part;

                    if (part.controllable.data.signals.Exists(s => s.GetHashCode() == signalID)) {
                        selected.Add(part);
                    }
                }
                SetSelectedParts(selected);
            }
        }

               // return whether the selected parts can be edited together
        public override bool CanMultiEditSelection() {
            var selectedParts = this.selectedParts;
            if(selectedParts.Count == 0) {
                return false;
            } else if (selectedParts.Count == 1) {
                return true;
            } else {
                var clazz = selectedParts[0].controllable.GetType();
                for(int i = 1; i < selectedParts.Count; i++) {
                    if (clazz != selectedParts[i].controllable.GetType()) {
                        return false;
                    }
                }
                return true;
            }
        }
    }
}
