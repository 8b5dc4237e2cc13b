/*
 * Shows a strip of context hot-key tips and decides which of them are visible each time the editor
 * state changes. Awake waits for the scene-parameter message, and only then does OnActivateScene
 * subscribe to selection, tool, gizmo, live-mode and tutorial messages, each of which ends in
 * OnContextChanged. That method first sets every item's visibility from the ContextHotKeyHelper
 * queries, the tutorial's disabled state and the forced-hidden flag. It then hides items from the
 * right that overflow the screen. Resize tool messages swap the modifier items' data before that
 * refresh, and resolution changes rerun only the overflow trimming.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using System.Linq;
using BeauUtil;
using Beaudio;
using BeauCast;

namespace Lorbetor {
    public class ContextHotKeyHUDUI : MonoBehaviour {
        /// <summary>
        /// Item order matters: FixOffScreenCommands trims from the end of this array, so the last
        /// entries are dropped first when space runs out.
        /// </summary>
        [SerializeField, ReadOnly]
        private ContextHotKeyHUDItem[] m_contextHotKeyHUDItems = null;
        /// <summary>
        /// These modifier-key items can have their data replaced for a while; the resize tool gives
        /// Shift and Ctrl their own tips.
        /// </summary>
        [SerializeField] private ContextHotKeyHUDItem m_dynamicShiftItem = null;
        [SerializeField] private ContextHotKeyHUDItem m_dynamicCtrlItem = null;
        [SerializeField] private ContextHotKeyHUDItem m_dynamicAltItem = null;
        [Header("Modifier Data")]
        [SerializeField] private ContextHotKeyHUDData m_resizeCtrlData = null;
        [SerializeField] private ContextHotKeyHUDData m_resizeShiftData = null;

        /// <summary>
        /// Reused buffer for GetWorldCorners, which fills the corners in the order bottom-left,
        /// top-left, top-right, bottom-right, so index 3 is the bottom-right corner.
        /// </summary>
        private readonly Vector3[] m_tempObjectCornerArray = new Vector3[4];
        private Messenger m_Messenger;
        /// <summary>
        /// While true, every item is hidden whatever the context; tutorial start and the tips menu
        /// set it, tutorial end clears it.
        /// </summary>
        private bool m_ForcedHidden = false;
        /// <summary>
        /// Only ever set to true here; once set, items whose first hot key is reported disabled by
        /// the HotKeyManager stay hidden.
        /// </summary>
        private bool m_HotKeysDisabled = false;

        private void Awake() {
            // Only the scene-parameter message is registered up front; all other subscriptions
            // wait until OnActivateScene.
            m_Messenger = Messenger.Require(this)
                .Register(ChallengeManager.Message.SceneParameter, OnActivateScene);
        }

        private void OnActivateScene() {
            // In live mode the HUD is hidden, so the first refresh is left to
            // OnLiveModeChangedPost when live mode ends.
            if (!Playspace.liveMode) {
                OnContextChanged();
            }

            // Every handler below ends in OnContextChanged, directly or after updating a flag or
            // override, so any change to selection, tool or tutorial state triggers a full
            // recompute.
            m_Messenger
                .Register<bool>(Playspace.Message.LiveModeChangedPost, OnLiveModeChangedPost)
                .Register<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged)

            // Robot Manager
                .Register(SelectionBase<Part>.Message.SelectionChanged, OnContextChanged)
                .Register(SelectionBase<BuildJoint>.Message.SelectionChanged, OnContextChanged)
                .Register(DesktopPlayer.Message.ToolChanged, OnContextChanged)
                .Register(DesktopGizmoTool.GizmoMessage.DragHandleStarted, OnContextChanged)
                .Register(DesktopGizmoTool.GizmoMessage.DragHandleEnded, OnContextChanged)
                .Register(RobotManager.Message.RobotPickedUp, OnContextChanged)
                .Register(RobotManager.Message.RobotDropped, OnContextChanged)
                .Register(PlaceTool.Message.SnapTargetChanged, OnContextChanged)

            // Tutorial
                .Register<bool>(TutorialUI.Message.TipsMenuChanged, ChangeForceHUDHidden)
                .Register(TutorialController.Message.Started, ForceHUDHidden)
                .Register(TutorialController.Message.Ended, EndForceHUDHidden)
                .Register(ResizeTool.Message.Started, SetModifiersItemsResize)
                .Register(ResizeTool.Message.Ended, ClearDynamicModifiers)
                .Register(TutorialController.Message.HotKeysDisabled, () => { m_HotKeysDisabled = true; })
                .Register<ContextHotKeyHUDData[]>(TutorialController.Message.ContextDisabled, SetDisabledItem);
        }

        private void SetDisabledItem(ContextHotKeyHUDData[] inItems) {
            // Replaces the previous set rather than adding to it, so an empty array re-enables all
            // items; a null array throws in the foreach.
            m_DisabledItems.Clear();

            foreach(var item in inItems) {
                if(!m_DisabledItems.Contains(item)) {
                    m_DisabledItems.Add(item);
                }
            }
        }

        #region Unity Life Cycle

        private void OnEnable() {
            GameSettings.properties.resolution.OnValueChanged += OnResolutionChanged;
            GameSettings.properties.showCommandTips.OnValueChanged += OnShowCommandTipsChanged;
        }

        private void OnDisable() {
            // When GameSettings is not available, unsubscribing is skipped so its properties are
            // not touched then.
            if (GameSettings.available) {
                GameSettings.properties.resolution.OnValueChanged -= OnResolutionChanged;
                GameSettings.properties.showCommandTips.OnValueChanged -= OnShowCommandTipsChanged;
            }
        }

        #endregion // Unity Life Cycle

        #region Handlers

        private void OnLiveModeChanged(bool isLive) {
            // Hides before the switch to live mode; showing again waits for the post message so
            // the refresh reads the state after the switch.
            if (isLive) {
                gameObject.SetActive(false);
            }
        }

        private void OnLiveModeChangedPost(bool isLive) {
            if (!isLive) {
                gameObject.SetActive(true);
                OnContextChanged();
            }
        }

        private void ForceHUDHidden() {
            ChangeForceHUDHidden(true);
        }

        private void EndForceHUDHidden() {
            ChangeForceHUDHidden(false);
        }

        private void ChangeForceHUDHidden(bool inHidden) {
            m_ForcedHidden = inHidden;
            OnContextChanged();
        }

        private void OnShowCommandTipsChanged(bool value) {
            OnContextChanged();
        }

        private void OnResolutionChanged(SerializedResolution inResolution) {
            FixOffScreenCommands();
        }

        private void SetModifiersItemsResize() {
            // Shift and Ctrl show resize tips while the resize tool runs; Alt is returned to its
            // own data, so any earlier override on it is dropped.
            m_dynamicShiftItem.OverrideContext(m_resizeShiftData);
            m_dynamicCtrlItem.OverrideContext(m_resizeCtrlData);
            m_dynamicAltItem.ClearOverrideContext();

            OnContextChanged();
        }

        private void ClearDynamicModifiers() {
            m_dynamicShiftItem.ClearOverrideContext();
            m_dynamicCtrlItem.ClearOverrideContext();
            m_dynamicAltItem.ClearOverrideContext();
            OnContextChanged();
        }

        private void OnContextChanged() {
            // Order matters: visibility must be settled before trimming, because trimming measures
            // only the items left active.
            UpdateHotKeyVisualsBasedOnContext();
            FixOffScreenCommands();
        }

        #endregion // Handlers

        #region Logic

        private void UpdateHotKeyVisualsBasedOnContext() {
            // Every query is read once up front, so all items are judged against the same
            // snapshot.
            bool isPartSelected = ContextHotKeyHelper.IsPartSelected;
            bool isJointSelected = ContextHotKeyHelper.IsJointSelected;
            bool isHeldPartPlaced = ContextHotKeyHelper.IsHoldingAPlacedPart;
            bool isToolPlacing = ContextHotKeyHelper.IsPlacingRobot;
            bool isPaintToolActive = ContextHotKeyHelper.IsPaintToolActive;
            bool isEraseToolActive = ContextHotKeyHelper.IsEraseToolActive;
            bool isGroupableSelection = ContextHotKeyHelper.CanGroup;
            bool isUngroupableSelection = ContextHotKeyHelper.CanUngroup;
            bool isPlaceToolPartAligning = ContextHotKeyHelper.IsPlaceToolPartAligned;
            bool isDraggingGizmo = ContextHotKeyHelper.IsDraggingGizmo;
            bool changableJointSelected = ContextHotKeyHelper.IsChangeableJointSelected;

            HotKeyManager hotKeyManager = BeauUtil.Singleton<HotKeyManager>.I;
            for (int i = 0; i < m_contextHotKeyHUDItems.Count(); i++) {
                ContextHotKeyHUDItem item = m_contextHotKeyHUDItems[i];
                // True means the item may stay visible; it is ANDed into isActive at the end. It
                // turns false when the tutorial has disabled hot keys and the item's first hot key
                // code is disabled. It is also forced false when the item's current data is in
                // m_DisabledItems.
                bool hotKeyDisabled = true;
                // Items without hot key codes skip this check, and only the first code is
                // consulted.
                if (m_HotKeysDisabled && item.ContextsData.HotKeyCodes.Count() > 0) {
                    hotKeyDisabled = !hotKeyManager.IsKeyCodeDisabled(item.ContextsData.HotKeyCodes.First());
                }
                if (m_DisabledItems.Count > 0 && m_DisabledItems.Contains(item.ContextsData)) {
                    hotKeyDisabled = false;
                }
                bool isActive = false;
                // When forced hidden, or when command tips are off in settings, isActive stays
                // false and both context loops are skipped.
                if (!m_ForcedHidden && GameSettings.properties.showCommandTips.Value) {
                    // Valid Contexts
                    foreach (HotKeyHUDContext context in item.ContextsData.ValidHotKeyContexts) {
                        switch (context) {
                            case HotKeyHUDContext.Always:
                                isActive = true;
                                break;
                            case HotKeyHUDContext.EmptySelection:
                                isActive = !isPartSelected && !isJointSelected && !isToolPlacing;
                                break;
                            case HotKeyHUDContext.JointSelected:
                                isActive = isJointSelected && !isHeldPartPlaced;
                                break;
                            case HotKeyHUDContext.PartSelected:
                                isActive = isPartSelected && !isHeldPartPlaced;
                                break;
                            case HotKeyHUDContext.GroupableSelection:
                                isActive = isPartSelected && !isHeldPartPlaced && isGroupableSelection;
                                break;
                            case HotKeyHUDContext.UngroupableSelection:
                                isActive = isPartSelected && !isHeldPartPlaced && isUngroupableSelection;
                                break;
                            case HotKeyHUDContext.HoldingAPlacedPart:
                                isActive = isHeldPartPlaced && !isDraggingGizmo;   // Ignore this check if we are dragging a gizmo
                                break;
                            case HotKeyHUDContext.PlacingRobot:
                                isActive = isToolPlacing;
                                break;
                            case HotKeyHUDContext.PlaceToolPartAligned:
                                isActive = isPlaceToolPartAligning;
                                break;
                            case HotKeyHUDContext.PaintToolActive:
                                isActive = isPaintToolActive;
                                break;
                            case HotKeyHUDContext.EraseToolActive:
                                isActive = isEraseToolActive;
                                break;
                            case HotKeyHUDContext.ChangeableJointSelected:
                                isActive = changableJointSelected && !isHeldPartPlaced;
                                break;
                        }
                        if (isActive) break;
                    }
                    // Invalid Contexts
                    if (isActive) {
                        foreach (HotKeyHUDContext context in item.ContextsData.InvalidHotKeyContexts) {
                            switch (context) {
                                case HotKeyHUDContext.EmptySelection:
                                    isActive = isPartSelected || isJointSelected || isToolPlacing;
                                    break;
                                case HotKeyHUDContext.JointSelected:
                                    isActive = !isJointSelected || isHeldPartPlaced;
                                    break;
                                case HotKeyHUDContext.PartSelected:
                                    isActive = !isPartSelected || isHeldPartPlaced;
                                    break;
                                case HotKeyHUDContext.GroupableSelection:
                                    isActive = !(isPartSelected && !isHeldPartPlaced && isGroupableSelection);
                                    break;
                                case HotKeyHUDContext.UngroupableSelection:
                                    isActive = !(isPartSelected && !isHeldPartPlaced && isUngroupableSelection);
                                    break;
                                case HotKeyHUDContext.HoldingAPlacedPart:
                                    isActive = !isHeldPartPlaced || isDraggingGizmo;   // Ignore this check if we are dragging a gizmo
                                    break;
                                case HotKeyHUDContext.PlacingRobot:
                                    isActive = !isToolPlacing;
                                    break;
                                case HotKeyHUDContext.PlaceToolPartAligned:
                                    isActive = !isPlaceToolPartAligning;
                                    break;
                                case HotKeyHUDContext.PaintToolActive:
                                    isActive = !isPaintToolActive;
                                    break;
                                case HotKeyHUDContext.EraseToolActive:
                                    isActive = !isEraseToolActive;
                                    break;
                                case HotKeyHUDContext.ChangeableJointSelected:
                                    isActive = !changableJointSelected || isHeldPartPlaced;
                                    break;
                            }
                            if (!isActive) break;
                        }
                    }
                }
                isActive &= hotKeyDisabled;

                item.gameObject.SetActive(isActive);
                // The divider follows its item here; FixOffScreenCommands later turns off the
                // divider of the last visible item.
                item.SetDividerActive(isActive);
            }
        }
            
        private void FixOffScreenCommands() {
            // The layout is rebuilt at once so corner positions reflect the visibility just set,
            // not the previous layout.
            LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
            // Walks backward from the last item. Inactive items are skipped, and active items
            // whose bottom-right x is past Screen.width are hidden. The first active item that
            // fits ends the walk with its divider off, since nothing visible follows it. Example:
            // with Screen.width 1920 and the last active items ending at x 2100, 1980 and 1850,
            // the first two are hidden and the third becomes the last item, shown without a
            // divider.
            for (int i = m_contextHotKeyHUDItems.Length - 1; i >= 0; i--) {
                if (m_contextHotKeyHUDItems[i].gameObject.activeSelf) {
                    m_contextHotKeyHUDItems[i].CameraBoundsRectTransform.GetWorldCorners(
                        m_tempObjectCornerArray);
                    if (m_tempObjectCornerArray[3].x > Screen.width) {
                        m_contextHotKeyHUDItems[i].gameObject.SetActive(false);
                        m_contextHotKeyHUDItems[i].SetDividerActive(false);
                    }
                    else {
                        m_contextHotKeyHUDItems[i].SetDividerActive(false);
                        break;
                    }
                }
            }
        }
        #endregion //Logic

        /// <summary>
        /// Holds data assets, not items, so an item is matched by its current ContextsData,
        /// including a resize override.
        /// </summary>
        private HashSet<ContextHotKeyHUDData> m_DisabledItems = new HashSet<ContextHotKeyHUDData>();
    }
}
