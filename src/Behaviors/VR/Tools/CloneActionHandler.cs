/*
 * Offers a clone action on the hand's left tool button and clones on release. The button shows
 * only while a part is given and the robot is editable, frozen and following the hand. Start binds
 * the button events and stores the robot and part, and UpdateButtonState decides visibility.
 * TryClone clones the part selection, the part's group, or a single part into a freshly spawned
 * robot. The clone is then forced into the hand in place of the original robot, with particles and
 * a sound. Start does nothing while active, so End must run before the handler can be bound again.
 */
using System;
using Beaudio;
using BeauUtil;
using Lorbetor.Settings;
using UnityEngine;
using UnityEngine.XR;

namespace Lorbetor {
    /// <summary>
    /// Action handler for cloning part/robot.
    /// 
    /// Responsible for VRToolButton:
    /// Left - Clone part/robot
    /// </summary>
    public sealed class CloneActionHandler : VRToolActionHandler {
        /// <summary>
        /// Left tool button of the hand UI, bound in Start and unbound in End.
        /// </summary>
        private VRToolButton m_Button;
        private Robot m_Robot;
        private Part m_Part;
        /// <summary>
        /// Set on button press; OnButtonUp clones only after this handler has seen a press.
        /// </summary>
        private Boolean m_ButtonDown;

        public override void Start(HandUI inUI) {
            Start(inUI, null, null, false);
        }

        /// <summary>
        /// Returns false if already active. Returns true only when inActionOnStart is set and the
        /// button is highlighted after the state update, in which case the clone runs immediately.
        /// </summary>
        public Boolean Start(HandUI inUI, Robot inRobot, Part inPart, Boolean inActionOnStart) {
            if (active) {
                return false;
            }

            base.Start(inUI);

            m_Button = inUI.leftButton;
            m_Button.onDown += OnButtonDown;
            m_Button.onUp += OnButtonUp;
            m_Robot = inRobot;
            m_Part = inPart;

            // Runs before the isHighlighted check below, so that check sees the current button
            // state.
            UpdateButtonState();

            if (inActionOnStart && m_Button.isHighlighted) {
                TryClone();
                return true;
            }

            return false;
        }

        public override void End() {
            if (!active) {
                return;
            }

            m_Button.onDown -= OnButtonDown;
            m_Button.onUp -= OnButtonUp;
            base.End();
        }

        private void OnButtonDown() {
            m_ButtonDown = true;
        }

        private void OnButtonUp() {
            if (!m_ButtonDown) {
                return;
            }

            TryClone();
            UpdateButtonState();
        }

        protected override void UpdateButtonState() {
            // Visible only when not force-hidden, a part is present, and the robot is editable,
            // frozen and following the hand.
            Boolean enabled = !m_ForceHidden && m_Part
                                             && m_Robot && m_Robot.isEditable && m_Robot.isFrozen
                                             && m_Robot.throwable.followHand;
            m_Button.SetVisible(enabled);
        }

        private void TryClone() {
            VRHandBase hand = m_UI.hand;

            Robot robot = null;
            Part part = null;
            if (m_Part.isSelected) {
                // If the part is selected, then multiple parts are being cloned.
                robot = RobotManager.I.partSelection.CloneSelectionAsync(out part);
            } else if (m_Part.group != null) {
                // If the part is in a group, clone the whole group.
                robot = m_Robot.CloneGroupAsync(m_Part, out part);
            } else {
                // The user is cloning a robot part that's unrelated to anything.
                // Clone it + create a new Robot for it.
                RobotManager manager = RobotManager.I;

                // Guards the single-part path; if either reference is gone, robot and part stay
                // null and the attach step below is skipped.
                if (m_Robot && m_Part) {
                    robot = manager.SpawnRobot();

                    robot.throwable.isFloating = true;
                    robot.transform.SetPositionAndRotation(m_Part.transform.position, m_Part.transform.rotation);

                    part = robot.SpawnPart(m_Part.GetData());
                }
            }

            // If the robot and part are valid, then attach the part to the user's hand and send off particles.
            if (robot && part) {
                // The original robot is released from the hand before the clone's part is
                // force-attached, so the hand ends up holding the copy.
                hand.DetachObject(m_Robot.gameObject, false);
                part.attachThrowable.ForceAttach(hand);
                m_UI.PlayCloneParticles();

                AudioHandle handle = AudioEngine.PostEvent(AudioIds.PartClone_Start.Id(), robot.audioObject);
                // The sound is placed at the center of the new robot's bounds, converted from the
                // robot's local space to world space.
                handle.OverridePosition(robot.cachedTransform.TransformPoint(robot.bounds.center));
            }
        }
    }
}
