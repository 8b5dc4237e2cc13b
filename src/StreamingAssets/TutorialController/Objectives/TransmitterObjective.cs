/*
 * Completes once any configured transmitter has been used with the selected inputs for longer than
 * a threshold. Starting to listen runs a coroutine in the LateUpdate phase, and stopping halts it.
 * The coroutine first waits for the desktop player's transmitter bar. After that, each frame it
 * polls every active transmitter and builds a set of inputs from joystick directions, the right
 * trigger and the left menu axis, keeping only inputs enabled in the configured flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Lorbetor;
using Lorbetor.LorbetorCode;
using BeauRoutine;
using BeauUtil;
using UnityEngine;
using UnityEngine.UI;
using BeauCast;
using TMPro;

namespace Lorbetor
{
    public class TransmitterObjective : TutorialObjective
    {
        [Header("Transmitter")]
        [SerializeField] private TransmitterID[] m_Ids = null;
        [SerializeField, BitMask(typeof(InputFlags))] private InputFlags m_InputFlags = InputFlags.Joystick;
        [SerializeField] private float m_Time = 0.25f;

        private Routine m_Routine;

        protected override void OnStartListening()
        {
            // Replace stops any routine already held, so restarting never leaves two polling loops
            // running.
            m_Routine.Replace(ListeningRoutine()).SetPhase(RoutinePhase.LateUpdate);
        }

        protected override void OnStopListening()
        {
            m_Routine.Stop();
        }

        private IEnumerator ListeningRoutine()
        {
            while (PlayerManager.desktopPlayer.UI.transmitterBar == null)
                yield return null;

            // Both values persist across frames and across transmitters. Time adds up whenever any
            // input is held, with no need for one continuous press. Two transmitters both giving
            // input in the same frame add deltaTime twice.
            float currentTime = 0;
            InputFlags cumulativeInput = InputFlags.None;

            InputFlags inputFlags = m_InputFlags;
            // Flags and the manager are read once, so changes to m_InputFlags after listening
            // starts have no effect on this run.
            TransmitterManager tm = Singleton<RobotManager>.I.transmitterManager;

            while (true)
            {
                yield return null;

                for (int i = 0; i < m_Ids.Length; ++i)
                {
                    Transmitter transmitter = tm.GetTransmitter(m_Ids[i]);
                    if (transmitter != null && transmitter.isActive)
                    {
                        InputFlags currentInput = InputFlags.None;

                        if ((inputFlags & InputFlags.Joystick) != 0)
                        {
                            float dirLeft = transmitter.GetInputAxisWithDeadZone((int) TransmitterController.Axis.LeftJoystickLeft);
                            float dirRight = transmitter.GetInputAxisWithDeadZone((int) TransmitterController.Axis.LeftJoystickRight);
                            float dirUp = transmitter.GetInputAxisWithDeadZone((int) TransmitterController.Axis.LeftJoystickUp);
                            float dirDown = transmitter.GetInputAxisWithDeadZone((int) TransmitterController.Axis.LeftJoystickDown);
                            // Left takes precedence over right, and down over up, when both report
                            // positive values.
                            if (dirLeft > 0 && (inputFlags & InputFlags.Left) == InputFlags.Left)
                            {
                                currentInput |= InputFlags.Left;
                            }
                            else if (dirRight > 0 && (inputFlags & InputFlags.Right) == InputFlags.Right)
                            {
                                currentInput |= InputFlags.Right;
                            }
                            if (dirDown > 0 && (inputFlags & InputFlags.Down) == InputFlags.Down)
                            {
                                currentInput |= InputFlags.Down;
                            }
                            else if (dirUp > 0 && (inputFlags & InputFlags.Up) == InputFlags.Up)
                            {
                                currentInput |= InputFlags.Up;
                            }
                        }

                        // Trigger and menu use the raw axis with a fixed 0.05 threshold instead of
                        // the dead-zone reading used for the joystick.
                        if ((inputFlags & InputFlags.Trigger) == InputFlags.Trigger && transmitter.GetInputAxis((int) TransmitterController.Axis.TriggerR) > 0.05f)
                        {
                            currentInput |= InputFlags.Trigger;
                        }

                        if ((inputFlags & InputFlags.MenuButton) == InputFlags.MenuButton && transmitter.GetInputAxis((int) TransmitterController.Axis.LeftMenu) > 0.05f)
                        {
                            currentInput |= InputFlags.MenuButton;
                        }

                        if (currentInput != InputFlags.None)
                            currentTime += Time.deltaTime;
                        cumulativeInput |= currentInput;

                        // With m_Time 0.25 and about 0.0167 seconds per frame, input has to be
                        // held on roughly 16 frames before this passes.
                        if ((cumulativeInput & inputFlags) != 0 && currentTime > m_Time)
                        {
                            Complete();
                            // Complete already stops the routine through StopListening. The break
                            // also leaves the transmitter loop for this frame.
                            break;
                        }
                    }
                }
            }
        }
    }
}
