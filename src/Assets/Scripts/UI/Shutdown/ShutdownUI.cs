/*
 * Shows the live-mode shutdown overlay. It registers with the shutdown manager as an observer,
 * which drives EnterShutdownMode, ShowShutdownBar, HideShutdownBar and ShutdownProgressChanged.
 * Live-mode changes and the toggle key hide the overlay again. Both buttons leave live mode, and
 * the fill bar shows progress by scaling its x axis.
 */
using BeauCast;
using Lorbetor.Humans;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{

    public class ShutdownUI : MonoBehaviour, IShutdownObserver
    {
        [SerializeField] GameObject m_ShutDownObject = null;
        [SerializeField] Button m_CornerButton = null;
        [SerializeField] Button m_MiddleButton = null;
        [SerializeField] GameObject m_MiddeGlow = null;
        [SerializeField] Image m_ShutDownFillBar = null;

        private void Awake()
        {
            // The overlay starts hidden until EnterShutdownMode runs.
            m_ShutDownObject.SetActive(false);

            Messenger.Require(this)
                .Register(Playspace.Message.LiveModeChanged, OnLiveModeChannged)
                .Register(DesktopLiveContext.Message.LiveModeToggleKeyPressed, OnLiveModeToggleKeyPressed)
                .Broadcast(Humans.ShutdownManager.Message.RegisterObserver, this);

            // One shared handler makes the corner and middle buttons behave the same.
            UnityEngine.Events.UnityAction exitLiveMode = () => Playspace.SetLiveMode(false, false);

            m_MiddleButton.onClick.AddListener(exitLiveMode);
            m_CornerButton.onClick.AddListener(exitLiveMode);
        }

        private void OnLiveModeToggleKeyPressed(Message inMessage)
        {
            m_ShutDownObject.SetActive(false);
        }

        private void OnLiveModeChannged()
        {
            m_ShutDownObject.SetActive(false);
            // Resets progress to empty so a later shutdown starts from zero.
            m_ShutDownFillBar.transform.localScale = new Vector3(0, 1, 1);
        }

        public void ShutdownProgressChanged(float inPercent)
        {
            // Progress maps straight to x scale, so 0.5 draws the bar at half width.
            m_ShutDownFillBar.transform.localScale = new Vector3(inPercent, 1, 1);
        }

        public void EnterShutdownMode()
        {
            m_ShutDownObject.SetActive(true);
            m_CornerButton.gameObject.SetActive(true);
            // Entering shutdown mode shows only the corner button; the middle button and glow wait
            // for ShowShutdownBar.
            HideShutdownBar();
        }

        public void ShowShutdownBar()
        {
            m_MiddleButton.gameObject.SetActive(true);
            m_MiddeGlow.SetActive(true);
        }

        public void HideShutdownBar()
        {
            m_MiddleButton.gameObject.SetActive(false);
            m_MiddeGlow.gameObject.SetActive(false);
            m_ShutDownFillBar.transform.localScale = new Vector3(0, 1, 1);
        }
    }
}
