/*
 * Placement objective that additionally requires the placed construct to have a controllable part
 * with a signal in the chosen transmitter category. With Unknown, any signal counts.
 */
using UnityEngine;

namespace Lorbetor {
    public class PlaceControllableObjective : PlaceObjective
    {
        [SerializeField] private TransmitterCategory m_TransmitterCategory = default;

        protected override bool Evaluate(IInventoryMetadata inMetadata)
        {
            // Only constructs qualify, and the base placement test must also pass.
            if (!(inMetadata is ConstructMetadata))
                return false;

            if (!base.Evaluate(inMetadata))
                return false;

            RobotData data = null;
            ((ConstructMetadata) inMetadata).GetCachedData((cachedData) => { data = cachedData; });

            // Iterate through all parts
            for (int i = 0; i < data.parts.Count; i++)
            {
                IPartData part = data.parts[i];
                // A part is either a PartData holding a controllable, or is itself the
                // controllable data.
                IControllableData controllable = (part as PartData)?.controllable ?? part as IControllableData;
                
                if (controllable != null)
                {
                    int signalCount = controllable.signals.Count;

                    // Unknown acts as a wildcard: any controllable with at least one signal
                    // satisfies it.
                    if (m_TransmitterCategory == TransmitterCategory.Unknown && signalCount > 0)
                    {
                        return true;
                    }
                    
                    for (int j = 0; j < signalCount; j++)
                    {
                        // Otherwise each signal's transmitter ID is mapped to its category. The
                        // first match returns true; if no part matches, the method ends with
                        // false.
                        if (TransmitterUtil.GetCategoryForID(controllable.signals[j].transmitterID) ==
                            m_TransmitterCategory)
                            return true;
                    }
                }
            }
            
            

            return false;
        }
    }
}
