/*
 * Drives the right tool button to group or ungroup parts of a frozen, editable robot. When both
 * part and robot are given, Start subscribes to the robot's group and editability events, the
 * global selection-changed message and the button release. End removes the same subscriptions
 * under the same check. On release, the change runs between a build-edit prepare and commit. A
 * selected part groups or ungroups the whole selection depending on the toggle, while an
 * unselected grouped part dissolves its group. UpdateButtonState recomputes visibility and toggle
 * after each change.
 */
using System;
using BeauCast;
using BeauUtil;
using UnityEngine;

namespace Lorbetor {
    /// <summary>
    /// Action handler for grouping/ungrouping part.
    /// 
    /// Responsible for VRToolButton:
    /// Right - Group/ungroup parts
    /// </summary>
    public sealed class GroupActionHandler : VRToolActionHandler {
        private VRToolButton m_Button;
        private Robot m_Robot;
        private Part m_Part;

        public override void Start(HandUI inUI) {
            Start(inUI, null, null);
        }

        public void Start(HandUI inUI, Robot inRobot, Part inPart) {
            if (active) {
                return;
            }

            base.Start(inUI);

            m_Button = inUI.rightButton;
            m_Robot = inRobot;
            m_Part = inPart;

            // End unsubscribes under this same condition, so the two checks must stay matched.
            if (m_Part && m_Robot) {
                m_Robot.onGroupsChanged += OnRobotChanged;
                m_Robot.onEditableChanged += OnRobotChanged;
                Messenger.Root.Register(PartSelection.Message.SelectionChanged, OnSelectionChanged);
                m_Button.onUp += OnButtonUp;
            }

            UpdateButtonState();
        }

        public override void End() {
            if (!active) {
                return;
            }

            if (m_Part && m_Robot) {
                m_Robot.onGroupsChanged -= OnRobotChanged;
                m_Robot.onEditableChanged -= OnRobotChanged;
                Messenger.Root.Deregister(PartSelection.Message.SelectionChanged, OnSelectionChanged);
                m_Button.onUp -= OnButtonUp;
            }

            base.End();
        }

        private void OnButtonUp() {
            if (m_Robot.isEditable) {
                // The edit runs between TryPrepareBuildEdit and TryCommitBuildEdit, even when
                // neither branch below changes anything.
                m_Robot.manager.TryPrepareBuildEdit();

                if (m_Part.isSelected) {
                    // UpdateButtonState sets the toggle to mean that grouping is not possible, so
                    // an untoggled button groups and a toggled one ungroups.
                    if (!m_Button.isToggled) {
                        m_Robot.manager.partSelection.Group();
                    }
                    else {
                        m_Robot.manager.partSelection.Ungroup();
                    }
                }
                else if (m_Part.group != null) {
                    // An unselected part can only ungroup; grouping needs a selection.
                    m_Part.robot.Ungroup(m_Part.group);
                }

                m_Robot.manager.TryCommitBuildEdit();
            }

            UpdateButtonState();
        }

        private void OnRobotChanged(Robot inRobot) {
            if (inRobot == m_Robot) {
                UpdateButtonState();
            }
        }

        private void OnSelectionChanged() {
            UpdateButtonState();
        }

        protected override void UpdateButtonState() {
            if (!m_ForceHidden && m_Part && m_Robot && m_Robot.isEditable && m_Robot.isFrozen &&
                m_Robot.throwable.followHand) {
                Boolean canGroup = false;
                Boolean canUngroup = false;

                if (m_Part.isSelected) {
                    m_Robot.manager.partSelection.CanGroup(out canGroup, out canUngroup);
                }
                else {
                    // An unselected part can never group, only ungroup its existing group.
                    canUngroup = m_Part.group != null;
                }

                // Shown only when some action applies; for example, a lone unselected part with no
                // group hides the button.
                m_Button.SetVisible((canGroup || canUngroup) && (m_Part.isSelected || m_Part.group != null));
                if (m_Button.isVisible) {
                    // Toggled means the next release ungroups, since grouping is unavailable.
                    m_Button.isToggled = !canGroup;
                }
            } else {
                m_Button.SetVisible(false);
            }
        }
    }
}
