/*
 * Feeds a transmitter's actions into the shared selection list, ordered by input code ascending,
 * and tags every row with transmitterID. InitItem and ClearItem return null, so these rows never
 * join the toggle group and cannot be selected.
 */
using System.Collections.Generic;
using BeauUtil;

namespace Lorbetor
{
    public class TransmitterActionDataListSource : SelectionListSource<TransmitterActionDataItem, TransmitterActionData>
    {
        /// <summary>
        /// Must be set before Populate, because each row reads it when it is built.
        /// </summary>
        public TransmitterID transmitterID { get; set; }

        protected override void Sort(List<TransmitterActionData> inDataList)
            {
                inDataList.Sort((a, b) => a.inputCode.CompareTo(b.inputCode));
            }

        protected override UnityEngine.UI.Toggle InitItem(int inIndex, TransmitterActionDataItem inItem, TransmitterActionData inData)
            {
                inItem.SetAction(transmitterID, inData.inputCode, inData.name);
                return null;
            }

        protected override UnityEngine.UI.Toggle ClearItem(TransmitterActionDataItem inItem)
            {
                inItem.Clear();
                return null;
            }

        protected override void OnToggleSelectionChanged(IReadOnlyList<TransmitterActionData> inSelectedData)
            {
            }
    }
}
