/*
 * Shows a bounds warning and swaps the live-mode button's tooltip between the live-mode text and
 * an out-of-bounds text, depending on whether the active build zone is in bounds. Awake subscribes
 * to the zone's in-bounds messages. OnEnable syncs with the current state and treats having no
 * active zone as in bounds.
 */
using BeauCast;
using I2.Loc;
using UnityEngine;

namespace Lorbetor
{
    public class LiveModeButtonControl : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_BoundsWarning = null;

        [SerializeField]
        private Tooltip m_Tooltip = null;

        [SerializeField]
        private LocalizedString m_LiveModeString = null;

        [SerializeField]
        private LocalizedString m_OutOfBoundsString = null;

        private Messenger m_Messenger;

        private void Awake()
        {
            m_Messenger = Messenger.Require(this);
            m_Messenger.Register<bool>(BuildZone.Message.InBoundsChanged, OnInBoundsChanged);
        }

        private void OnEnable()
        {
            BuildZone buildZone = Playspace.activeBuildZone;
            OnInBoundsChanged(buildZone != null ? buildZone.inBounds : true);
        }

        private void OnInBoundsChanged(bool inInBounds)
        {
            m_BoundsWarning.SetActive(!inInBounds);
            m_Tooltip.title = inInBounds ? m_LiveModeString : m_OutOfBoundsString;
        }
    }
}
