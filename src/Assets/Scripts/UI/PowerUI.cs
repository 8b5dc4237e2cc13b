/*
 * Shows the battery charge of the first unfrozen robot as a fill bar and a "charge / capacity"
 * label, but only while live mode is on. It listens for live-mode messages and also starts or
 * stops with its own enable state, in both cases registering a late-update handler that redraws
 * the bar every frame. The robot and its capacity are captured once when updating starts. With no
 * robot, or with a robot that has no batteries, it shows m_NoBatteryMessage and an empty bar.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using BeauRoutine;
using Cinemachine;
using BeauCast;
using BeauUtil;
using EasyInput;
using I2.Loc;
using TMPro;
using UnityEngine.UI;
using UpdateDispatching;

namespace Lorbetor
{
    public class PowerUI : MonoBehaviour, ILateUpdateHandler
    {
        [SerializeField] private RectTransform m_FillBar = null;
        [SerializeField] private Text m_Text = null;
        [SerializeField] private string m_NoBatteryMessage = "NO BATTERY";

        private Messenger m_Messenger;
        private float m_Capacity;
        private Robot m_Robot;

        private void Awake()
        {
            // Live-mode messages are subscribed once and stay subscribed while the object is
            // disabled, so StartUpdating can also run when the object is inactive.
            m_Messenger = Messenger.Require(this);
            m_Messenger.Register<Boolean>(Playspace.Message.LiveModeChanged, OnLiveModeChanged);
        }

        private void OnEnable()
        {
            // The enable and disable hooks only act in live mode. Outside live mode,
            // OnLiveModeChanged alone drives updating.
            if (Playspace.liveMode)
            {
                StartUpdating();
            }
        }

        private void OnDisable()
        {
            if (Playspace.liveMode)
            {
                StopUpdating();
            }
        }

        private void OnLiveModeChanged(Boolean inLive)
        {
            if (inLive)
            {
                StartUpdating();
            }
            else
            {
                StopUpdating();
            }
        }
	    
        private void StartUpdating()
        {
            UpdateContract.RegisterLateUpdate(this);
            // Only the first entry of unfrozenRobots is shown, and it is not re-picked until
            // updating restarts.
            m_Robot = Singleton<RobotManager>.I.unfrozenRobots.Count > 0 ? Singleton<RobotManager>.I.unfrozenRobots[0] : null;
            // Capacity is cached here. A robot with no robot found gives 0.
            m_Capacity = m_Robot ? (Single) m_Robot.batteryCapacity : 0;

            // Draws once right away so the bar is correct before the first late update.
            OnLateUpdate();
        }

        private void StopUpdating()
        {
            UpdateContract.DeregisterLateUpdate(this);
            m_Robot = null;
        }

        public void OnLateUpdate()
        {
            if(m_Robot && m_Robot.batteries.Count > 0)
            {
                float charge = m_Robot.batteryCharge;
                // The bar width is charge divided by capacity, times the parent's width. Example:
                // charge 50, capacity 200 and parent width 400 give a width of 100.
                float width = (charge / m_Capacity) * ((RectTransform)m_FillBar.parent).rect.width;
                m_FillBar.sizeDelta = new Vector2(width, m_FillBar.sizeDelta.y);
                // Both numbers are rounded to whole numbers. For example, 49.6 and 200 show as "50
                // / 200".
                m_Text.text = $"{Mathf.RoundToInt(charge)} / {Mathf.RoundToInt(m_Capacity)}";
            }
            else
            {
                m_Text.text = m_NoBatteryMessage;
                m_FillBar.sizeDelta = new Vector2(0, m_FillBar.sizeDelta.y);
            }
        }
    }
}
