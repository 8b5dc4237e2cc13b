/*
 * Answers the editor-state questions that decide which hot-key tips show. It reads the
 * RobotManager singleton's part and joint selections and the desktop player's current tool each
 * time a property is read, so results reflect that moment. GetActionForMenuAction maps a menu
 * action to a delegate to run later, and those delegates also look up the singletons only when
 * invoked. Several actions map to null, so callers must check the result before invoking it.
 */
using UnityEngine;
using Beaudio;
using BeauUtil;
using System.Linq;
using I2.Loc;

namespace Lorbetor {
    public static class ContextHotKeyHelper {

        /// <summary>
        /// A selection counts only if it is non-empty and visible, so a hidden selection reads as
        /// no selection; the joint properties below apply the same rule.
        /// </summary>
        public static bool IsPartSelected {
            get {
                return BeauUtil.Singleton<RobotManager>.I.partSelection.count != 0 &&
                        BeauUtil.Singleton<RobotManager>.I.partSelection.isVisible;
            }
        }

        public static bool IsJointSelected {
            get {
                return BeauUtil.Singleton<RobotManager>.I.jointSelection.count != 0 &&
                    BeauUtil.Singleton<RobotManager>.I.jointSelection.isVisible;
            }
        }

        /// <summary>
        /// True when any selected joint has isTypeChangable set; an empty or hidden joint selection
        /// gives false before the objects are scanned.
        /// </summary>
        public static bool IsChangeableJointSelected {
            get {
                if (BeauUtil.Singleton<RobotManager>.I.jointSelection.count != 0 &&
                    BeauUtil.Singleton<RobotManager>.I.jointSelection.isVisible) {
                    return BeauUtil.Singleton<RobotManager>.I.jointSelection.objects.Where(x => x.isTypeChangable == true).Any();
                }
                return false;
            }
        }

        /// <summary>
        /// CanGroup reports two flags through out parameters; this returns the first one.
        /// </summary>
        public static bool CanGroup {
            get {
                bool subset;
                bool superset;
                BeauUtil.Singleton<RobotManager>.I.partSelection.CanGroup(out subset, out superset);
                return subset;
            }
        }

        public static bool CanUngroup {
            get {
                bool subset;
                bool superset;
                // The out arguments are passed in swapped order, so the local named subset
                // receives CanGroup's second flag, and that is what this returns.
                BeauUtil.Singleton<RobotManager>.I.partSelection.CanGroup(out superset, out subset);
                return subset;
            }
        }

        public static bool IsGrabTool {
            // The null check guards the as cast; a tool of another type gives false.
            get { return PlayerManager.desktopPlayer.tool != null && PlayerManager.desktopPlayer.tool as GrabTool != null; }
        }

        public static bool IsDesktopJointTool {
            get { return PlayerManager.desktopPlayer.tool != null && PlayerManager.desktopPlayer.tool as DesktopJointTool != null; }
        }

        public static bool IsPlacingRobot {
            // These three compare the tool's toolType, so they hold for any tool reporting that
            // type, whatever its class.
            get { return PlayerManager.desktopPlayer.tool != null && PlayerManager.desktopPlayer.tool.toolType == DesktopTool.ToolType.Place; }
        }

        public static bool IsPaintToolActive {
            get { return PlayerManager.desktopPlayer.tool != null && PlayerManager.desktopPlayer.tool.toolType == DesktopTool.ToolType.Paint; }
        }

        public static bool IsEraseToolActive {
            get { return PlayerManager.desktopPlayer.tool != null && PlayerManager.desktopPlayer.tool.toolType == DesktopTool.ToolType.Erase; }
        }

        public static bool IsHoldingAPlacedPart {
            get { return BeauUtil.Singleton<RobotManager>.I.partSelection.IsHeld(); }
        }

        public static bool IsDraggingGizmo {
            get {
                // False when there is no tool or the tool is not a DesktopGizmoTool.
                if (PlayerManager.desktopPlayer.tool != null) {
                    DesktopGizmoTool dgt = PlayerManager.desktopPlayer.tool as DesktopGizmoTool;
                    if (dgt != null) {
                        return dgt.IsDraggingHandle;
                    }
                }
                return false;
            }
        }

        public static bool IsPlaceToolPartAligned {
            get {
                // IsPlacingRobot short-circuits first, so the cast runs only for a tool reporting
                // ToolType.Place; such a tool that is not a PlaceTool makes the cast throw.
                return IsPlacingRobot && ((PlaceTool)PlayerManager.desktopPlayer.tool).canSnap;
            }
        }

        /// <summary>
        /// Localization key for the text of the clear-scene confirmation panel.
        /// </summary>
        static LocalizedString m_ClearSceneMessage = "ui_build/clear_scene_confirm";

        /// <summary>
        /// clickedSelectable is used only by Detach. ThreeDView, Rename, AddPart and any unlisted
        /// value return null.
        /// </summary>
        public static System.Action GetActionForMenuAction(ContextHotKeyMenuData.HotKeyMenuAction hotKeyMenuAction, ISelectable clickedSelectable) {
            switch (hotKeyMenuAction) {
                case ContextHotKeyMenuData.HotKeyMenuAction.SelectAll: {
                    return () => {
                        // While the joint tool is active, Select All fills the joint selection;
                        // otherwise it fills the part selection, adding each robot whole.
                        if (IsDesktopJointTool) {
                            foreach (var robot in BeauUtil.Singleton<RobotManager>.I.robots) {
                                BeauUtil.Singleton<RobotManager>.I.jointSelection.Add(robot);
                            }
                        }
                        else {
                            foreach (var robot in BeauUtil.Singleton<RobotManager>.I.robots) {
                                BeauUtil.Singleton<RobotManager>.I.partSelection.Add(robot);
                            }
                        }
                    };
                }
                case ContextHotKeyMenuData.HotKeyMenuAction.CameraReset: {
                    return () => {
                        PlayerManager.desktopPlayer.cameraController.ResetCameraForceResetCacheIfEditMode();
                    };
                }
                case ContextHotKeyMenuData.HotKeyMenuAction.Undo: {
                    return () => {
                        BeauUtil.Singleton<RobotManager>.I.Undo();
                    };
                }
                case ContextHotKeyMenuData.HotKeyMenuAction.Redo: {
                    return () => {
                        BeauUtil.Singleton<RobotManager>.I.Redo();
                    };
                }

                case ContextHotKeyMenuData.HotKeyMenuAction.ThreeDView: {
                    return null;
                }
                case ContextHotKeyMenuData.HotKeyMenuAction.FixAllToGround: {
                    return () => {
                        MoveToGround.MoveSelectionToGround();
                    };
                }
                case ContextHotKeyMenuData.HotKeyMenuAction.ClearScene: {
                    return () => {
                        RobotManager rm = BeauUtil.Singleton<RobotManager>.I;
                        Robot buildRobot = rm.buildRobot;
                        // Does nothing without a build robot or a current confirm panel. On
                        // confirmation the delete is bracketed by TryPrepareBuildEdit and
                        // TryCommitBuildEdit, the same pairing the Clear action uses; declining
                        // changes nothing.
                        if (buildRobot != null) {
                            ConfirmPanel panel = ConfirmPanelGetter.current;
                            if (panel != null) {
                                // rm and buildRobot are captured when the panel opens, so the
                                // callback acts on that robot even if the build robot changes
                                // before the answer.
                                panel.Open((inConfirmed) => {
                                    if (inConfirmed) {
                                        rm.TryPrepareBuildEdit();
                                        buildRobot.TrashByDelete();
                                        AudioEngine.PostEvent(-181952935);
                                        rm.TryCommitBuildEdit();
                                    }
                                },
                                m_ClearSceneMessage);
                            }
                        }
                    };
                }
                case ContextHotKeyMenuData.HotKeyMenuAction.FocusCamera: {
                    return () => {
                        PlayerManager.desktopPlayer.cameraController.FocusSelection();
                    };
                }
                case ContextHotKeyMenuData.HotKeyMenuAction.Copy: {
                    return () => {
                        BeauUtil.Singleton<RobotManager>.I.CopySelectionToPasteboard();
                    };
                }
                case ContextHotKeyMenuData.HotKeyMenuAction.Paste: {
                    return () => {
                        BeauUtil.Singleton<RobotManager>.I.PasteFromPasteboard();
                    };
                }
                case ContextHotKeyMenuData.HotKeyMenuAction.Clear: {
                    return () => {
                        RobotManager robotManager = BeauUtil.Singleton<RobotManager>.I;
                        // Parts take priority: joints are touched only when no parts are selected,
                        // and only if their types can be cleared.
                        if (robotManager.partSelection.objects.Count != 0) {
                            robotManager.TryPrepareBuildEdit();
                            robotManager.partSelection.Trash();
                            robotManager.TryCommitBuildEdit();
                        }
                        else if(robotManager.jointSelection.count != 0 && robotManager.jointSelection.CanClearJointTypes()) {
                            robotManager.TryPrepareBuildEdit();
                            robotManager.jointSelection.ToggleClearJointTypes(null);
                            robotManager.TryCommitBuildEdit();
                            // The joint selection is cleared after the commit, so the edit is
                            // committed with the joints still selected.
                            robotManager.jointSelection.Clear();
                        }
                    };
                }
                case ContextHotKeyMenuData.HotKeyMenuAction.GroupSelection: {
                    return () => {
                        RobotManager robotManager = BeauUtil.Singleton<RobotManager>.I;
                        // An empty part selection makes group and ungroup do nothing.
                        if (robotManager.partSelection.objects.Count != 0) {
                            robotManager.partSelection.Group();
                        }
                    };
                }
                case ContextHotKeyMenuData.HotKeyMenuAction.UngroupSelection: {
                    return () => {
                        RobotManager robotManager = BeauUtil.Singleton<RobotManager>.I;
                        if (robotManager.partSelection.objects.Count != 0) {
                            robotManager.partSelection.Ungroup();
                        }
                    };
                }
                case ContextHotKeyMenuData.HotKeyMenuAction.PropertiesPanel: {
                    return () => {
                        DesktopUI desktopUI = PlayerManager.desktopPlayer.UI;
                        // Switches the top tab group by turning on the toggle that belongs to the
                        // properties panel's object.
                        desktopUI.topToggleTabGroup.FindToggle(desktopUI.propertiesUI.gameObject).isOn = true;
                    };
                }
                case ContextHotKeyMenuData.HotKeyMenuAction.ControlsPanel: {
                    return () => {
                        DesktopUI desktopUI = PlayerManager.desktopPlayer.UI;
                        desktopUI.topToggleTabGroup.FindToggle(desktopUI.controlsUI.gameObject).isOn = true;
                    };
                }
                case ContextHotKeyMenuData.HotKeyMenuAction.Detach: {
                    return () => {
                        // Selectables that are not parts are ignored; for a part, the split group
                        // its robot finds for it is added to the part selection.
                        if (clickedSelectable is Part) {
                            BeauUtil.Singleton<RobotManager>.I.partSelection.Add(clickedSelectable.robot.FindSplitGroup(clickedSelectable as Part));
                        }
                    };
                }
                case ContextHotKeyMenuData.HotKeyMenuAction.Rename: {
                    return null;
                }
                case ContextHotKeyMenuData.HotKeyMenuAction.AddPart: {
                    return null;
                }
                default:
                    return null;
            }
        }
    }
}
