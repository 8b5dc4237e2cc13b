/*
 * Keeps a bar of toggle items in step with the transmitter manager, binding each item to one
 * transmitter under the left, center or right container for its category. Messages about the
 * transmitter list, activation changes and live mode drive the refresh methods, and OnEnable
 * replays the current list to catch changes missed while disabled. The template is itself the
 * first pooled item, and further items are cloned from it. In live mode, items and containers
 * without a live transmitter are hidden.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BeauCast;
using BeauPools;
using BeauRoutine;
using BeauUtil;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    public class TransmitterBarUI : MonoBehaviour
    {
        #region Inspector

        /// <summary>
        /// Live mode changes are handled only when this matches Platform.mode. Click listeners that
        /// activate transmitters are attached only in Desktop mode.
        /// </summary>
        [SerializeField] private PlatformMode m_PlatformMode = PlatformMode.Desktop;
        /// <summary>
        /// Used directly as the first item and as the prefab for every further item.
        /// </summary>
        [SerializeField] private TransmitterItem m_Template = null;
        [SerializeField] private GameObject m_CameraToolButton = null;
        [SerializeField] private Transform m_LeftParent = null;
        [SerializeField] private Transform m_CenterParent = null;
        [SerializeField] private Transform m_RightParent = null;

        #endregion

        /// <summary>
        /// Pooled items: index i holds transmitter i of the last list received. Items past the
        /// list's end stay here, hidden and unbound, for reuse.
        /// </summary>
        private List<TransmitterItem> m_Items = new List<TransmitterItem>();

        private Messenger m_Messenger;

        private TransmitterManager m_TransmitterMgr;

        private void Awake()
        {
            m_TransmitterMgr = Singleton<RobotManager>.I.transmitterManager;

            m_Messenger = Messenger.Require(this);
            m_Messenger.Register<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged);
            m_Messenger.Register<Transmitter>(Transmitter.Message.ActiveChanged, OnTransmitterActivationChanged);
            m_Messenger.Register<ReadOnlyCollection<Transmitter>>(TransmitterManager.Message.TransmittersChanged, OnTransmittersChanged);
        }

        /// <summary>
        /// Picks the container for a category and the sibling slot to place an item in. Left and
        /// center items end up just before the container's last child, and Right items go to the
        /// front, so each new right item lands ahead of earlier ones. The index is read before the
        /// item moves in, and OnTransmittersChanged adjusts it.
        /// </summary>
        private Transform GetCategoryParent(TransmitterCategory inCategory, out int ioSiblingIndex)
        {
            switch (inCategory)
            {
                case TransmitterCategory.Left:
                    ioSiblingIndex = m_LeftParent.childCount - 1;
                    return m_LeftParent;
                case TransmitterCategory.Right:
                    ioSiblingIndex = 0;
                    return m_RightParent;
                default:
                    ioSiblingIndex = m_CenterParent.childCount - 1;
                    return m_CenterParent;
            }
        }

        private void Start()
        {
            if (m_CameraToolButton != null)
            {
                m_CameraToolButton.gameObject.SetActive(Playspace.liveMode);
            }
        }

        private void OnEnable()
        {
            // Replays the manager's current list so the bar matches it even if the list changed
            // while this object was disabled.
            OnTransmittersChanged(m_TransmitterMgr.transmitters);

            if (Playspace.liveMode)
            {
                Routine.StartCall(UpdateLiveTransmitters);
            }
        }

        private void OnLiveModeChanged(bool inLive)
        {
            if (m_PlatformMode == Platform.mode)
            {
                if (m_CameraToolButton != null)
                {
                    m_CameraToolButton.gameObject.SetActive(inLive);
                }

                if (inLive)
                {
					Routine.StartCall(UpdateLiveTransmitters);
                }
                else
                {
	                // Leaving live mode undoes the filtering done by UpdateLiveTransmitters. Every
	                // bound item reappears with its toggle synced to its transmitter, and all
	                // three containers are shown again.
	                for (int i = 0; i < m_Items.Count; i++)
	                {
		                m_Items[i].gameObject.SetActive(m_Items[i].transmitter != null);
		                m_Items[i].toggle.SetIsOnWithoutNotify(m_Items[i].transmitter != null && m_Items[i].transmitter.isActive);
	                }

	                m_LeftParent.gameObject.SetActive(true);
	                m_RightParent.gameObject.SetActive(true);
	                m_CenterParent.gameObject.SetActive(true);
                }
            }
        }

        private void OnTransmitterActivationChanged(Transmitter inTransmitter)
        {
            var item = FindItem(inTransmitter);
            if (item != null)
            {
                item.toggle.SetIsOnWithoutNotify(inTransmitter.isActive);
            }
        }

        private void OnTransmittersChanged(ReadOnlyCollection<Transmitter> inTransmitters)
        {
	        // The template becomes item zero on the first call only, so unchecking it and
	        // attaching its desktop listener happen once.
	        if (!m_Items.Contains(m_Template))
	        {
		        m_Items.Add(m_Template);
		        m_Template.toggle.isOn = false;
		        if (m_PlatformMode == PlatformMode.Desktop)
		        {
			        InitDesktopToggle(m_Template);
		        }
	        }

            int i = 0;
            for (; i < inTransmitters.Count; ++i)
            {
                int siblingIndex;
                Transform parent = GetCategoryParent(inTransmitters[i].category, out siblingIndex);

                TransmitterItem item;
                if (i < m_Items.Count)
                {
                    item = m_Items[i];
                    item.transform.SetParent(parent);
                }
                else
                {
                    item = UnityEngine.Object.Instantiate(m_Template, parent, false);
                    m_Items.Add(item);
                    if (m_PlatformMode == PlatformMode.Desktop)
                    {
	                    InitDesktopToggle(item);
                    }
                }

                item.transmitter = inTransmitters[i];
                item.toggle.SetIsOnWithoutNotify(item.transmitter.isActive);

                // An item that already sits before the target slot in this parent shifts the slot
                // down by one when moved. Example: Left holds [A, X], so the target is 1; a new
                // item appended at index 2 is moved to 1, giving [A, item, X].
                if (item.transform.GetSiblingIndex() < siblingIndex)
                    --siblingIndex;
                item.transform.SetSiblingIndex(siblingIndex);

                item.gameObject.SetActive(true);
            }
            
            // Items beyond the new list's length are unbound, unchecked and hidden, but kept in
            // m_Items.
            for (; i < m_Items.Count; ++i)
            {
                m_Items[i].transmitter = null;
                m_Items[i].toggle.SetIsOnWithoutNotify(false);
                m_Items[i].gameObject.SetActive(false);
            }
        }

        private void InitDesktopToggle(TransmitterItem inToggle)
        {
            inToggle.toggle.onValueChanged.AddListener((bool value) =>
            {
                OnDesktopToggle(inToggle, value);
            });
        }

        /// <summary>
        /// A shift-click toggles just this transmitter, while a plain click acts as a radio button
        /// within the category.
        /// </summary>
        private void OnDesktopToggle(TransmitterItem inToggle, bool inValue)
        {
            if (HotKey.GetShift())
            {
                SetDesktopTransmitterActive(inToggle.transmitter, inValue);
                return;
            }

            // radio buttons - only allow one active per category
            inToggle.toggle.SetIsOnWithoutNotify(true);
            // Forcing the clicked toggle back on means a plain click never turns it off. This loop
            // changes only transmitter state: the clicked transmitter is activated and every other
            // bound one in its category is deactivated. Other toggles change only through
            // OnTransmitterActivationChanged or the refresh methods.
            for (int i = 0; i < m_Items.Count; ++i)
            {
                if (m_Items[i].transmitter != null && m_Items[i].transmitter.category == inToggle.transmitter.category)
                    SetDesktopTransmitterActive(m_Items[i].transmitter, m_Items[i] == inToggle);
            }

        }

        private void SetDesktopTransmitterActive(Transmitter inTransmitter, bool inActive)
        {
            if (inActive)
            {
                // Activation uses the desktop player's hand controller input for the transmitter's
                // category.
                var input = PlayerManager.desktopPlayer.hand.GetControllerInput(inTransmitter.category);
                inTransmitter.Activate(input, null);
                return;
            }

            // Deactivate
            inTransmitter.Deactivate();
        }

        /// <summary>
        /// Counts live items per category so that containers with nothing live are hidden. For
        /// example, if only two left-hand transmitters are live, only the left container stays
        /// visible.
        /// </summary>
        public void UpdateLiveTransmitters()
        {
	        ReadOnlyCollection<TransmitterID> liveIDs = m_TransmitterMgr.liveIDs;
	        int leftHands = 0;
	        int rightHands = 0;
	        int headDevices = 0;

	        for (int i = 0; i < m_Items.Count; i++)
	        {
		        var item = m_Items[i];
		        bool isLive = item.transmitter != null && liveIDs.Contains(item.transmitter.id);
		        item.gameObject.SetActive(isLive);
		        if (isLive)
		        {
			        item.hotKey = item.transmitter.hotKey;
			        switch (item.transmitter.category)
			        {
				        case TransmitterCategory.Left:
					        leftHands++;
					        break;
				        case TransmitterCategory.Right:
					        rightHands++;
					        break;
				        default:
					        headDevices++;
					        break;
			        }

			        if (item.transmitter.isActive)
			        {
				        item.toggle.SetIsOnWithoutNotify(true);
			        }
		        }
	        }

	        m_LeftParent.gameObject.SetActive(leftHands > 0);
	        m_CenterParent.gameObject.SetActive(headDevices > 0);
	        m_RightParent.gameObject.SetActive(rightHands > 0);
        }

        /// <summary>
        /// Linear search by reference. Returns null when no item is bound to the transmitter, and
        /// the activation handler then does nothing.
        /// </summary>
        public TransmitterItem FindItem(Transmitter inTransmitter)
        {
            for (int i = 0; i < m_Items.Count; i++)
            {
                TransmitterItem item = m_Items[i];
                if (item.transmitter == inTransmitter)
                {
                    return item;
                }
            }

            return null;
        }
    }
}
