/*
 * Keeps the EventSystem's pixel drag threshold matched to the current platform mode. VR uses the
 * larger value so tracked-hand jitter is not read as a drag.
 */
using BeauCast;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Lorbetor
{
    public class PlatformDragThreshold : MonoBehaviour
    {
        [SerializeField] private EventSystem m_EventSystem = null;
        
        [SerializeField] private int m_DesktopDragThreshold = 5;
        [SerializeField] private int m_VRDragThreshold = 15; //higher to ignore hand jitter

        private void Awake()
        {
            Messenger.Require(this).Register<PlatformMode>(Platform.Message.ModeChanged, OnPlatformModeChanged);
            // Applies the current mode once here, because the message only fires on later changes.
            // For example, starting in VR sets 15 pixels immediately.
            OnPlatformModeChanged(Platform.mode);
        }

        private void OnPlatformModeChanged(PlatformMode inMode)
        {
            m_EventSystem.pixelDragThreshold = inMode == PlatformMode.VR ? m_VRDragThreshold : m_DesktopDragThreshold;
        }
    }
}
