/*
 * On a VR pointer submit, activates the item's transmitter with the submitting hand's input if its
 * id is a hand id and either the toggle is already on or the other hand holds a model with the
 * same id. Otherwise it deactivates the transmitter. Other event types are ignored.
 */
using UnityEngine.EventSystems;

namespace Lorbetor
{
  public class VRTransmitterModelActivator : UnityEngine.MonoBehaviour, ISubmitHandler
  {
    #region Inspector

    [UnityEngine.SerializeField] private TransmitterItem m_Toggle = null;

    #endregion // Inspector

    public TransmitterItem toggle
    {
      get { return m_Toggle; }
    }

    #region ISubmitHandler

    public void OnSubmit(BaseEventData inData)
    {
      VRPointerEventData vrEvent = inData as VRPointerEventData;
      if (vrEvent != null)
      {
        VRHandBase hand = vrEvent.hand;
        VRTransmitterModel currentModel = VRTransmitterModel.FindAttachedModel(hand.otherHand);
        if (TransmitterUtil.IsHandID(m_Toggle.transmitter.id) && (m_Toggle.toggle.isOn || (currentModel != null && currentModel.id == m_Toggle.transmitter.id)))
        {
          m_Toggle.toggle.SetIsOnWithoutNotify(true);
          m_Toggle.transmitter.Activate(hand.input, hand);
        }
        else
        {
          m_Toggle.transmitter.Deactivate();
        }
      }
    }

    #endregion // ISubmitHandler
  }
}
