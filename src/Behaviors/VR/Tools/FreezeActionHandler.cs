/*
 * Drives the up tool button as a freeze/thaw toggle for the robot under the hand. Start stores the
 * robot and part. When a robot is given, it subscribes to the robot's editability changes and to
 * the button events; without one, the button is hidden. On release, a frozen broken robot is first
 * split at the hovered part, so only the connected piece changes state. The subject's frozen state
 * then flips and a lock or unlock sound plays at the hand. UpdateButtonState keeps visibility and
 * the toggle look in step with the robot.
 */
using System;
using Beaudio;
using BeauUtil;
using Lorbetor.Settings;
using UnityEngine;

namespace Lorbetor {
    /// <summary>
    /// Action handler for freezing/thawing an active Robot.
    /// 
    /// Responsible for VRToolButton:
    /// Up - Freeze/thaw
    /// </summary>
    public sealed class FreezeActionHandler : VRToolActionHandler {
        private VRToolButton m_Button;

        private Robot m_Robot;
        private Part m_Part;
        /// <summary>
        /// Cleared in Start and set on press; OnButtonUp acts only when it is true.
        /// </summary>
        private Boolean m_ButtonDown;

        public override void Start(HandUI inUI) {
            Start(inUI, null, null);
        }

        public void Start(HandUI inUI, Robot inRobot, Part inPart) {
            if (active) {
                return;
            }

            base.Start(inUI);

            m_Button = inUI.upButton;
            m_Robot = inRobot;
            m_Part = inPart;

            if (m_Robot) {
                m_Robot.onEditableChanged += OnEditableChanged;
                m_Button.onDown += OnButtonDown;
                m_Button.onUp += OnButtonUp;
                m_ButtonDown = false;
            }
            else {
                m_Button.SetVisible(false);
            }

            UpdateButtonState();
        }

        public override void End() {
            if (!active) {
                return;
            }

            if (m_Robot) {
                m_Robot.onEditableChanged -= OnEditableChanged;

                m_Button.onUp -= OnButtonUp;
            }

            base.End();
        }

        private void OnButtonDown() {
            m_ButtonDown = true;
        }

        private void OnButtonUp() {
            // Acts only after a press seen by this handler on a robot that is editable at release
            // time; the button state is refreshed either way.
            if (m_ButtonDown && m_Robot.isEditable) {
                Robot subject = m_Robot;

                // If the robot is frozen + broken, and the user is trying to unfreeze it...
                if (m_Robot.isFrozen && m_Robot.isBroken && m_Part) {
                    Part held = m_Robot.GetHeldPart(m_UI.hand);

                    // Split the robot.
                    subject = m_Robot.SplitConnectedParts(m_Part);

                    // If the hand is holding the currently hovered part, then re-grab.
                    if ((subject != m_Robot) && (held == m_Part)) {
                        m_UI.hand.DetachObject(m_Robot.gameObject, true);
                    }
                }

                // A frozen subject is about to thaw, so it is first removed from the part and
                // joint selections.
                if (subject.isFrozen) {
                    RobotManager.I.partSelection.Remove(subject);
                    RobotManager.I.jointSelection.Remove(subject);
                }

                // Flips the frozen state, passing the active build zone's transform (null when
                // there is none) and the hand.
                subject.SetFrozen(!subject.isFrozen, Playspace.activeBuildZone?.transform, m_UI.hand);

                // isFrozen is read after the toggle, so freezing plays the lock sound and thawing
                // plays the unlock sound.
                AudioEngine.PostEvent(subject.isFrozen
                                          ? AudioIds.UI_Freeze_Lock.Id()
                                          : AudioIds.UI_Freeze_Unlock.Id())
                           .OverridePosition(m_UI.hand.hoverSphereTransform.position);
            }

            UpdateButtonState();
        }

        private void OnEditableChanged(Robot inRobot) {
            if (inRobot == m_Robot) {
                UpdateButtonState();
            }
        }

        protected override void UpdateButtonState() {
            // Visible only for an editable robot that follows the hand, and when not force-hidden.
            Boolean enabled = m_Robot && m_Robot.isEditable && m_Robot.throwable.followHand && !m_ForceHidden;
            m_Button.SetVisible(enabled);
            if (enabled) {
                // The toggled look mirrors the frozen state; it is left untouched while the button
                // is hidden.
                m_Button.isToggled = m_Robot.isFrozen;
            }
        }
    }
}
