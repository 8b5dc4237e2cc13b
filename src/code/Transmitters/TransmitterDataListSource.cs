/*
 * Lists transmitters in ascending id order for the shared selection list and adds each row's
 * toggle to the toggle group.
 */
using System.Collections.Generic;
using BeauUtil;

namespace Lorbetor
{
    public class TransmitterDataListSource : SelectionListSource<TransmitterDataItem, TransmitterData>
    {
        protected override void Sort(List<TransmitterData> inDataList)
            {
                inDataList.Sort((a, b) => a.id.CompareTo(b.id));
            }

        protected override UnityEngine.UI.Toggle InitItem(int inIndex, TransmitterDataItem inItem, TransmitterData inData)
            {
                inItem.SetTransmitter(inData.id, inData.name);
                // Only the first row starts checked; in a list of four, only index 0 is on.
                inItem.toggle.isOn = inIndex == 0;
                return inItem.toggle;
            }

        protected override UnityEngine.UI.Toggle ClearItem(TransmitterDataItem inItem)
            {
                // The item itself is not reset; returning the toggle lets the base class take it
                // out of the group before the item goes back to the pool.
                return inItem.toggle;
            }

        protected override void OnToggleSelectionChanged(IReadOnlyList<TransmitterData> inSelectedData)
            {
            }
    }
}
