/*
 * Builds a dropdown of camera focus buttons, one per target, and keeps its selection in step with
 * messages. A PopulateButtons message destroys old clones, instantiates count copies of a template
 * button, and hides the whole UI when fewer than two exist. It then broadcasts QueryIndex so that
 * the current index comes back through RoBitIndexChanged. When the user turns a button on,
 * TargetRoBit is broadcast with its 0-based index, and the preview label shows that index 1-based.
 */
using BeauPools;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Lorbetor
{
    public class DesktopCameraFocusUI : MonoBehaviour
    {
        public static class Message
        {
            public static readonly BeauCast.MsgType<int> TargetRoBit = BeauCast.MsgType.Declare<int>("DesktopCameraFocusUI.TargetRoBit").Discard().Immediate();
            public static readonly BeauCast.MsgType QueryIndex = BeauCast.MsgType.Declare("DesktopCameraFocusUI.QueryIndex").Discard().Immediate();
        }

        private PooledList<DesktopCameraFocusButton> m_targetToggles;
        private Transform m_container;

        public DesktopCameraFocusButton ButtonToClone;

        [SerializeField] private GameObject m_dropdown;
        [SerializeField] private TextMeshProUGUI m_previewCamNumber;

        /// <summary>
        /// Stays -1 until the first populate and is set to 0 on every populate.
        /// </summary>
        private int m_toggleIndex = -1;
        private BeauCast.Messenger m_Messenger;

        private void Awake()
        {
            m_targetToggles = PooledList<DesktopCameraFocusButton>.Create();
            // The template's parent is the container that every clone is placed under.
            m_container = ButtonToClone.transform.parent;

            m_Messenger = BeauCast.Messenger.Require(this)
                .Register<int>(DesktopCamera.Message.PopulateButtons, PopulateButtons)
                .Register<int>(DesktopCamera.Message.RoBitIndexChanged, OnRoBitIndexChanged);
        }

        public void PopulateButtons(int count)
        {
            m_targetToggles.Clear();
            m_toggleIndex = 0;

            // A count of -1 hides the UI and leaves existing children in place.
            if (count == -1)
            {
                this.gameObject.SetActive(false);
                return;
            }

            // Destroys every child except index 0, where the template is kept. Unity's Destroy
            // takes effect at the end of the frame.
            for (int i = m_container.childCount - 1; i >= 1; i--)
            {
                Destroy(m_container.GetChild(i).gameObject);
            }

            ButtonToClone.gameObject.SetActive(true);
            // The template is added here and removed after the loop, so the list ends up holding
            // only clones; for example, count 3 leaves three entries with indices 0 to 2.
            m_targetToggles.Add(ButtonToClone);

            for (int i = 0; i < count; i++)
            {
                var newButton = Instantiate(ButtonToClone.gameObject);

                var newButtonData = newButton.GetComponent<DesktopCameraFocusButton>();
                newButtonData.Initialize(i, m_container);

                m_targetToggles.Add(newButtonData);

                // The closure captures this clone's own newButtonData, so each listener reports
                // its own index.
                newButtonData.toggle.onValueChanged.AddListener(
                    delegate (bool isOn) { if (isOn) { onToggleClick(newButtonData.index); } }
                );
            }

            m_targetToggles.Remove(ButtonToClone);

            // With zero or one target there is nothing to choose, so the UI hides.
            if (m_targetToggles.Count <= 1)
            {
                this.gameObject.SetActive(false);
                return;
            }

            // Keeps the hidden template at child 0 so the next populate's destroy loop skips it.
            ButtonToClone.transform.SetAsFirstSibling();
            ButtonToClone.gameObject.SetActive(false);

            m_Messenger.Broadcast(Message.QueryIndex);
        }

        public void OnRoBitIndexChanged(int index)
        {
            // Out-of-range indices are ignored. Turning the chosen toggle on and every other one
            // off leaves exactly one toggle on. Setting isOn raises onValueChanged when the value
            // changes, so this path can also reach onToggleClick and broadcast TargetRoBit.
            if (index >= 0 && index < m_targetToggles.Count)
            {
                m_toggleIndex = index;
                m_previewCamNumber.text = string.Format("{0}", index + 1);
                m_targetToggles[index].toggle.isOn = true;

                for (int i = 0; i < index; ++i)
                {
                    m_targetToggles[i].toggle.isOn = false;
                }

                for (int i = index + 1; i < m_targetToggles.Count; ++i)
                {
                    m_targetToggles[i].toggle.isOn = false;
                }
            }
        }

        public void onToggleClick(int index)
        {
            // An index of -1 reuses the last stored index.
            if (index != -1)
            {
                m_toggleIndex = index;
            }

            // Broadcasts only while that toggle is still on.
            if (m_targetToggles[m_toggleIndex].toggle.isOn)
            {
                m_previewCamNumber.text = string.Format("{0}", m_toggleIndex + 1);
                m_Messenger.Broadcast(Message.TargetRoBit, m_toggleIndex);
            }
        }
    }
}
