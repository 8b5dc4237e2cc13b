/*
 * Deactivates the VR transmitter attached to whichever hand submitted this button. A submit
 * without VR pointer data, or from a hand with no attached transmitter model, does nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Lorbetor
{
    /// <summary>
    /// Allows the VR body camera tool to be disabled by the customize UI
    /// </summary>
    public class VRCameraToolButton : MonoBehaviour, ISubmitHandler
    {
        //deactivates the transmitter attached to the submitting hand
        public void OnSubmit(BaseEventData inData)
        {
            VRPointerEventData data = inData as VRPointerEventData;
            if (data != null)
            {
                VRTransmitterModel model = VRTransmitterModel.FindAttachedModel(data.hand);
                if (model != null)
                {
                    model.transmitter.Deactivate();
                }
            }
        }
    }
}
