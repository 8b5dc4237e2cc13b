/*
 * Binds controller buttons to actions while a hand's tool runs. The laser button summons, opens
 * properties or toggles the laser. The grip hands control of player movement to the transform
 * controller. The down button selects items one by one or by dragging out a box. Every handler
 * follows VRToolActionHandler's lifecycle: Start stores the HandUI and subscribes to button events
 * and Messenger.Root messages, End unsubscribes, and both return early when active already
 * matches. Changes to lasers, robots, selections or player movement all go to UpdateButtonState,
 * which decides whether the button shows and how it looks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BeauCast;
using BeauRoutine;
using TMPro;
using Combinators;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Lorbetor
{
    /// <summary>
    /// Drives button1 in priority order. First comes Summon, if the laser was on and the hand held
    /// something at Start. Next comes opening the configurable part's properties. Last comes
    /// toggling the laser when the hand is empty.
    /// </summary>
    public sealed class LaserActionHandler : VRToolActionHandler
    {
        private VRToolButton m_Button;
        private LaserPointer m_Laser;
        private Part m_ConfigurablePart;
        /// <summary>
        /// Set once in Start and cleared after one Summon, so a summon is offered at most once per
        /// activation.
        /// </summary>
        private bool m_CanSummon;
        private bool m_ShowLaser;
        
        public override void Start(HandUI inUI)
        {
            // Starts with no configurable part, so the properties action is never offered through
            // this overload.
            Start(inUI, null);
        }
        
        public void Start(HandUI inUI, Part inConfigPart)
        {
            // A second Start while active is ignored, which keeps event handlers from being added
            // twice.
            if (active)
                return;
            
            base.Start(inUI);
            
            m_Laser = m_UI.laserPointer;
            m_ConfigurablePart = inConfigPart;
            
            m_Button = inUI.button1;
            m_Button.onUp += OnButtonUp;
            
            m_CanSummon = m_Laser.isOn && !m_UI.hand.isEmpty;
            
            // Only a part that belongs to a robot subscribes to edit notifications, and End
            // removes the same subscription under the same check.
            if (m_ConfigurablePart?.robot != null)
            {
                m_ConfigurablePart.robot.onEditableChanged += OnRobotChanged;
            }
            
            Messenger.Root.Register<LaserPointer>(LaserPointer.Message.IsOnChanged, OnLaserChanged)
                .Register<VRPlayerTransform.State>(VRPlayer.Message.TransformStateChanged, OnPlayerTransformStateChanged);

            UpdateButtonState();
        }

        public override void End()
        {
            if (!active)
                return;
            
            if (m_ConfigurablePart?.robot != null)
            {
                m_ConfigurablePart.robot.onEditableChanged -= OnRobotChanged;
            }
                
            Messenger.Root.Deregister<LaserPointer>(LaserPointer.Message.IsOnChanged, OnLaserChanged)
                .Deregister<VRPlayerTransform.State> (VRPlayer.Message.TransformStateChanged, OnPlayerTransformStateChanged);
            
            m_Button.onUp -= OnButtonUp;
            
            base.End();
        }

        private void OnRobotChanged(Robot inRobot)
        {
            // Ignores notifications about any robot other than the configurable part's.
            if (inRobot == m_ConfigurablePart?.robot)
            {
                UpdateButtonState();
            }
        }

        private void OnLaserChanged(LaserPointer inPointer)
        {
            UpdateButtonState();
        }
        
        private void OnPlayerTransformStateChanged(VRPlayerTransform.State inState)
        {
            UpdateButtonState();
        }
        
        /// <summary>
        /// Acts on release in the same priority order as UpdateButtonState, so the action taken
        /// matches the icon shown.
        /// </summary>
        private void OnButtonUp()
        {
            if (m_CanSummon)
            {
                m_Laser.Summon();
                m_CanSummon = false;
            }
            else if(m_ConfigurablePart != null)
            {
                PlayerManager.vrPlayer.tablet.ShowPropertiesTab(m_ConfigurablePart);
            }
            else if (m_UI.hand.isEmpty)
            {
                m_Laser.isOn = !m_Laser.isOn;
            }

            // Refreshes after the action. For example, after a summon m_CanSummon is false, so the
            // button falls through to the properties or laser icon.
            UpdateButtonState();
        }

        protected override void UpdateButtonState()
        {
            if (!m_ForceHidden)
            {
                if (m_CanSummon)
                {
                    m_Button.SetVisible(true);
                    m_Button.isToggled = false;
                    m_Button.iconData = m_UI.resources.summonIcon;
                    return;
                }
                else if (m_ConfigurablePart != null)
                {
                    m_Button.SetVisible(true);
                    m_Button.isToggled = false;
                    m_Button.iconData = m_UI.resources.propertiesIcon;
                    return;
                }
                else if (m_UI.hand.isEmpty)
                {
                    m_Button.SetVisible(true);
                    // Shows as toggled while the laser is off.
                    m_Button.isToggled = !m_Laser.isOn;
                    m_Button.iconData = m_UI.resources.laserIcon;
                    return;
                }
            }
            
            // Reached when force-hidden or when no action applies: no summon, no configurable part
            // and the hand isn't empty.
            m_Button.SetVisible(false);
        }
    }
    
    /// <summary>
    /// While the grip is held, this hand becomes a control hand of the player's transform
    /// controller. The trigger button shows the current lock icon while the controller is listening
    /// or in lock mode.
    /// </summary>
    public sealed class PlayerTransformActionHandler : VRToolActionHandler
    {
        private VRPlayer m_Player;
        private VRToolGripButton m_GripButton;
        /// <summary>
        /// Tracks whether this hand is added to the transform controller, so AddControlHand and
        /// RemoveControlHand stay paired even if down or up events repeat.
        /// </summary>
        private bool m_GripDown;
        
        public override void Start(HandUI inUI)
        {
            if (active)
                return;
            
            base.Start(inUI);
            
            m_Player = PlayerManager.vrPlayer;
            m_GripButton = inUI.gripButton;
            m_GripButton.onDown += OnGripDown;
            m_GripButton.onUp += OnGripUp;
            // A cancelled grip goes through the same path as a release, so the hand is also
            // removed as a control hand on cancel.
            m_GripButton.onCancel += OnGripUp;
            
            Messenger.Root.Register(VRSelectBox.Message.Started, OnBoxSelect)
                .Register(VRSelectBox.Message.Ended, OnBoxSelect)
                .Register<VRPlayerTransform.State>(VRPlayer.Message.TransformStateChanged, OnPlayerTransformStateChanged);
            
            UpdateButtonState();

            // A grip already highlighted at Start is marked as down. OnGripDown then won't add the
            // hand, and the next release calls RemoveControlHand.
            if (m_GripButton.isHighlighted)
            {
                m_GripDown = true;
            }
        }
        
        public override void End()
        {
            if (!active)
                return;
            
            base.End();
            
            m_GripButton.onDown -= OnGripDown;
            m_GripButton.onUp -= OnGripUp;
            m_GripButton.onCancel -= OnGripUp;
            
            Messenger.Root.Deregister(VRSelectBox.Message.Started, OnBoxSelect)
                .Deregister(VRSelectBox.Message.Ended, OnBoxSelect)
                .Deregister<VRPlayerTransform.State>(VRPlayer.Message.TransformStateChanged, OnPlayerTransformStateChanged);
        }

        private void OnBoxSelect()
        {
            UpdateButtonState();
        }
        
        private void OnPlayerTransformStateChanged(VRPlayerTransform.State inState)
        {
            UpdateButtonState();
        }
        
        private void OnGripDown()
        {
            if (!m_GripDown)
            {
                m_GripDown = true;
                m_Player.transformController.AddControlHand(m_UI.hand);
            }
        }

        private void OnGripUp()
        {
            if (m_GripDown)
            {
                m_Player.transformController.RemoveControlHand(m_UI.hand);
                m_GripDown = false;
            }
        }

        protected override void UpdateButtonState()
        {
            // The grip button is hidden while any host owns the select box.
            m_GripButton.SetVisible(m_Player.selectBox.host == null);
            
            bool isListening = m_Player.transformController.transformState == VRPlayerTransform.State.Listening;
            bool isLocking = m_Player.transformController.transformMode == VRPlayerTransform.Mode.Lock;
            // Lock information shows only while the controller is listening or set to lock mode.
            // The icon and label come from the current transformLock.
            bool showTriggerButton = isListening || isLocking;
            if (showTriggerButton)
            {
                VRToolIcon playerTransformLockIcon = m_UI.resources.GetPlayerTransformLockIcon(m_Player.transformController.transformLock);
                m_UI.triggerButton.icon.sprite = playerTransformLockIcon.sprite;
                m_UI.triggerButton.text.text = playerTransformLockIcon.label;
            }

            m_UI.triggerButton.SetVisible(showTriggerButton);
        }
    }
    
    /// <summary>
    /// Selects ItemT objects into a SelT selection with the down button. Pressing on the target
    /// (m_Selectable) adds it. A release that neither selected nor dragged removes the target or
    /// clears the selection. With no target, no visible select box and the laser off, holding the
    /// trigger and moving past a small threshold drags out a box that selects what it overlaps.
    /// </summary>
    public class SelectActionHandler<SelT, ItemT> : VRToolActionHandler
        where SelT : SelectionBase<ItemT>
        where ItemT : class, ISelectable
    {
        /// <summary>
        /// Squared distance the hover sphere must move in player-local space before a drag starts.
        /// The square root of 0.0001 is 0.01, so the threshold is 0.01 units.
        /// </summary>
        private const float k_DragThresholdSq = 0.0001f;
        
        private VRToolButton m_Button;
        protected ItemT m_Selectable;
        protected SelT m_Selection;
        private bool m_RobotChangedMessageRegistered;
        private Routine m_BoxRoutine;
        private VRSelectBox m_SelectBox;
        private Vector3 m_StartPos;
        private Vector3 m_LocalStartPos;
        private bool m_IsDragging;
        private bool m_StartSet;
        /// <summary>
        /// Handle returned when a drag increments the hand's standardInteractionsDisabled counter.
        /// It is decremented and cleared once, when the trigger is released or the handler stops.
        /// </summary>
        private uint? m_StandardInteractionStateHandle;

        private bool m_ButtonDown;
        /// <summary>
        /// True when the current press selected something, so the matching release doesn't deselect
        /// it right away.
        /// </summary>
        private bool m_DidSelect;

        /// <summary>
        /// Static scratch lists shared by every instance. s_SelectionCache holds the selection as
        /// it was when the drag began, and s_Selectables is rebuilt from it every frame.
        /// </summary>
        private static List<ItemT> s_Selectables = new List<ItemT>();
        private static List<ItemT> s_SelectionCache = new List<ItemT>();
        
        public virtual void Start(HandUI inUI, SelT inSelection, ItemT inSelectable)
        {
            if (active)
                return;
            
            base.Start(inUI);
            
            m_SelectBox = PlayerManager.vrPlayer.selectBox;
            
            m_Button = inUI.downButton;
            m_Button.onDown += OnButtonDown;
            m_Button.onUp += OnButtonUp;
            m_Button.onCancel += StopBoxRoutine;
            
            m_Selection = inSelection;
            m_Selectable = inSelectable;
            // Records whether robot events were subscribed, so End unsubscribes from the same
            // robot only when it subscribed.
            m_RobotChangedMessageRegistered = false;
            
            if (m_Selectable?.robot != null)
            {
                m_RobotChangedMessageRegistered = true;
                m_Selectable.robot.onEditableChanged += OnRobotChanged;
                m_Selectable.robot.onPickedUp += OnRobotPickedUp;
                m_Selectable.robot.onDropped += OnRobotDropped;
            }
            
            Messenger.Root.Register<SelectionBase<ItemT>>(SelectionBase<ItemT>.Message.SelectionChanged, OnSelectionChanged)
                .Register<SelectionBase<ItemT>>(SelectionBase<ItemT>.Message.VisibleChanged, OnSelectionChanged)
                .Register<VRPlayerTransform.State>(VRPlayer.Message.TransformStateChanged, OnPlayerTransformStateChanged);
                
            UpdateButtonState();
            
            // If the button is highlighted at Start and the target isn't selected yet, the target
            // is selected at once, as OnButtonDown would do.
            if (m_Button.isHighlighted && m_Selectable != null && !m_Selectable.isSelected)
            {
                m_DidSelect = Select();
                if (m_DidSelect)
                {
                    m_Button.isToggled = false;
                }
            }
        }

        public override void End()
        {
            if (!active)
                return;
            
            m_Button.onDown -= OnButtonDown;
            m_Button.onUp -= OnButtonUp;
            m_Button.onCancel -= StopBoxRoutine;
            
            // Skips unsubscribing when Messenger.Root no longer exists, using Unity's object bool
            // check. The robot handlers are also removed only when it exists.
            if (Messenger.Root)
            {
                if (m_RobotChangedMessageRegistered)
                {
                    m_Selectable.robot.onEditableChanged -= OnRobotChanged;
                    m_Selectable.robot.onPickedUp -= OnRobotPickedUp;
                    m_Selectable.robot.onDropped -= OnRobotDropped;
                }

                Messenger.Root.Deregister<SelectionBase<ItemT>>(SelectionBase<ItemT>.Message.SelectionChanged, OnSelectionChanged)
                    .Deregister<SelectionBase<ItemT>>(SelectionBase<ItemT>.Message.VisibleChanged, OnSelectionChanged)
                    .Deregister<VRPlayerTransform.State>(VRPlayer.Message.TransformStateChanged, OnPlayerTransformStateChanged);
            }
            
            base.End();
            
            // Runs after base.End, so active is false and the box routine is stopped and cleaned
            // up at once instead of waiting for the trigger.
            StopBoxRoutine();
        }

        private void OnButtonDown()
        {
            m_ButtonDown = true;
            
            // A box drag can start only with no target, no visible select box and the laser off.
            // Otherwise a press selects the target.
            if (m_Selectable == null && !m_SelectBox.gameObject.activeSelf && !m_UI.laserPointer.isOn)
            {
                StartBoxRoutine();
            }
            else if (m_Selectable != null)
            {
                m_DidSelect = Select();
                if (m_DidSelect)
                {
                    m_Button.isToggled = false;
                }
            }
        }

        private void OnButtonUp()
        {
            // A plain click deselects, meaning a press begun here with no drag and no selection by
            // this press. It removes the target if selected, or clears the selection when there is
            // no target.
            if (!m_IsDragging && !m_DidSelect && m_ButtonDown)
            {
                Deselect();
            }
            
            m_DidSelect = false;
            m_ButtonDown = false;
            
            StopBoxRoutine();
            
            UpdateButtonState();
        }

        private void StartBoxRoutine()
        {
            // If the trigger is already held when the routine begins, the current hover position
            // is the drag start. Otherwise BoxRoutine records it when the trigger goes down.
            m_StartSet = false;

            bool trigger = m_UI.hand.input.GetTrigger();
            if (trigger)
            {
                m_StartPos = m_UI.hand.hoverSphereTransform.position;
                m_LocalStartPos = PlayerManager.vrPlayer.transform.InverseTransformPoint(m_StartPos);
                
                m_StartSet = true;
            }
            
            // Runs BoxRoutine on m_UI, replacing any routine already held in m_BoxRoutine.
            m_BoxRoutine.Replace(m_UI, BoxRoutine());
        }
        
        private void StopBoxRoutine()
        {
            if (!m_BoxRoutine)
                return;
            
            // While active, cleanup waits in TriggerRoutine until the trigger is released, so
            // hover and standard interactions stay locked for the rest of the press. After End,
            // cleanup happens immediately.
            if (active)
            {
                m_BoxRoutine.Replace(m_UI, TriggerRoutine());
            }
            else
            {
                m_BoxRoutine.Stop();
                
                m_UI.hand.HoverUnlock(null);
                if (m_StandardInteractionStateHandle.TryGet(out uint handle))
                {
                    m_UI.hand.standardInteractionsDisabled.Decrement(handle);
                    m_StandardInteractionStateHandle = null;
                }
                else
                {
                    Debug.LogWarning(string.Format("[{0}] Select action handler stopped without being started.", GetType()));
                }
            }

            if (m_IsDragging)
            {
                m_SelectBox.Hide(m_UI.gameObject);
                m_IsDragging = false;
            }
            
            // Drops the drag-start snapshot so the next drag takes a fresh one.
            s_SelectionCache.Clear();
        }

        /// <summary>
        /// Runs each frame until replaced or stopped. Positions are compared in the player's local
        /// space, so moving the player alone doesn't count as a drag. The box itself is sized in
        /// world space from m_StartPos.
        /// </summary>
        private IEnumerator BoxRoutine()
        {
            while (true)
            {
                Vector3 currPos = m_UI.hand.hoverSphereTransform.position;
                Vector3 localPos = PlayerManager.vrPlayer.transform.InverseTransformPoint(currPos);
                
                if (!m_IsDragging)
                {
                    bool trigger = m_UI.hand.input.GetTrigger();
                    
                    if (m_StartSet && trigger)
                    {
                        if ((localPos - m_LocalStartPos).sqrMagnitude > k_DragThresholdSq)
                        {
                            // Snapshots the current selection so the box adds to or subtracts from
                            // it instead of replacing it.
                            s_SelectionCache.Clear();
                            s_SelectionCache.AddRange(m_Selection.objects);
                            
                            m_UI.hand.standardInteractionsDisabled.Increment(out uint handle);
                            m_StandardInteractionStateHandle = handle;
                            m_UI.hand.HoverLock(null);
                            m_IsDragging = true;
                            
                            m_SelectBox.Show(m_UI.gameObject);
                        }
                    }

                    if (!m_StartSet && trigger)
                    {
                        m_StartPos = currPos;
                        m_LocalStartPos = localPos;
                    }

                    // Releasing the trigger before the threshold clears the start point, so the
                    // next press records a new one.
                    m_StartSet = trigger;
                }

                if (m_IsDragging)
                {
                    m_SelectBox.SetSize(m_StartPos, currPos);

                    BoxSelect();
                }
            
                yield return null;
            }
        }

        private IEnumerator TriggerRoutine()
        {
            // Waits while the trigger is held, then releases the hover lock and the interaction
            // handle taken when the drag started.
            while (m_UI.hand.input.GetTrigger())
                yield return null;

            m_UI.hand.HoverUnlock(null);
            if (m_StandardInteractionStateHandle.TryGet(out uint handle))
            {
                m_UI.hand.standardInteractionsDisabled.Decrement(handle);
                m_StandardInteractionStateHandle = null;
            }
            else
            {
                Debug.LogWarning(string.Format("[{0}] Select action handler stopped without being started.", GetType()));
            }
        }

        private void OnRobotChanged(Robot inRobot)
        {
            if (inRobot == m_Selectable?.robot)
            {
                UpdateButtonState();
            }
        }
        
        private void OnRobotPickedUp(Robot inRobot)
        {
            // Refreshes only when the robot is the one owning the first selected object.
            if (m_Selection.count > 0 && m_Selection.objects[0].robot == inRobot)
                UpdateButtonState();
        }
        
        private void OnRobotDropped(Robot inRobot, InventoryMetadata inPlaceMetadata)
        {
            if (m_Selection.count > 0 && m_Selection.objects[0].robot == inRobot)
                UpdateButtonState();
        }

        private void OnSelectionChanged(SelectionBase<ItemT> inSelection)
        {
            UpdateButtonState();
        }

        protected override void UpdateButtonState()
        {
            // Visible when all of these hold: not force-hidden, the selection is visible, and the
            // selection is either empty or its first object's robot follows the hand. In addition,
            // either the target's robot is editable and frozen, or the hand is empty and hovers
            // nothing.
            m_Button.SetVisible(!m_ForceHidden && m_Selection.isVisible &&
                                (m_Selection.count == 0 || m_Selection.objects[0].robot.throwable.followHand) &&
                                ((m_Selectable != null && m_Selectable.robot && m_Selectable.robot.isEditable && m_Selectable.robot.isFrozen) ||
                                 (m_UI.hand.hoveringInteractable == null &&
                                  m_UI.hand.isEmpty)));
            
            if (m_Button.isVisible)
            {
                // Toggled only when the target was already selected before the current press.
                m_Button.isToggled = m_Selectable != null && m_Selectable.isSelected && !m_DidSelect;
            }
        }

        private void OnPlayerTransformStateChanged(VRPlayerTransform.State inState)
        {
            UpdateButtonState();
        }

        protected virtual bool Select()
        {
            if (m_Selection.isVisible && m_Selectable != null && !m_Selectable.isSelected)
            {
                m_Selection.Add(m_Selectable);
                return true;
            }

            return false;
        }

        protected virtual void Deselect()
        {
            if (m_Selection.isVisible)
            {
                if (m_Selectable == null)
                {
                    m_Selection.Clear();
                }
                else if (m_Selectable.isSelected)
                {
                    m_Selection.Remove(m_Selectable);
                }
            }
        }

        private void BoxSelect()
        {
            // Reuses PhysicsUtil's shared collider buffer. OverlapBoxNonAlloc fills at most its
            // length, and the buffer is cleared at the end.
            Collider[] cachedColliders = PhysicsUtil.tempColliders;
            
            // Queries an unrotated box with selectMask and includes trigger colliders.
            int count = Physics.OverlapBoxNonAlloc(m_SelectBox.center, m_SelectBox.extents, cachedColliders, Quaternion.identity, selectMask, QueryTriggerInteraction.Collide);

            // Each frame starts again from the drag-start snapshot, so objects that leave the box
            // drop out again unless they were selected before the drag.
            s_Selectables.AddRange(s_SelectionCache);
            
            // Holding grip makes the box subtract instead of add. For example, with A selected
            // before the drag and the box over A and B, no grip gives {A, B} and grip gives {}.
            bool isGrip = m_UI.hand.input.GetGrip();
            
            for (int i = 0; i < count; i++)
            {
                var selectable = GetSelectableForCollider(cachedColliders[i]);
                if (selectable != null)
                {
                    if (!isGrip && !s_Selectables.Contains(selectable))
                    {
                        AddToBoxSelection(s_Selectables, selectable);
                    }
                    else if (isGrip)
                    {
                        RemoveFromBoxSelection(s_Selectables, selectable);
                    }
                }
            }
            
            // Replaces the whole selection with the rebuilt list on every frame of the drag.
            m_Selection.Set(s_Selectables);
            
            s_Selectables.Clear();
            Array.Clear(cachedColliders, 0, cachedColliders.Length);
        }
        
        protected virtual ItemT GetSelectableForCollider(Collider inCollider)
        {
            // Colliders without an ISelectable parent of type ItemT give null and are skipped.
            return inCollider.GetComponentInParent<ISelectable>() as ItemT;
        }

        protected virtual void AddToBoxSelection(List<ItemT> inBoxSelection, ItemT inSelectable)
        {
            inBoxSelection.Add(inSelectable);
        }

        protected virtual void RemoveFromBoxSelection(List<ItemT> inBoxSelection, ItemT inSelectable)
        {
            inBoxSelection.Remove(inSelectable);
        }

        /// <summary>
        /// By default, only the build-joint layer can be box-selected.
        /// </summary>
        protected virtual int selectMask { get { return 1 << Layers.buildJoint; } }
    }
    
    /// <summary>
    /// Selects parts with double-click support. A second press within the event system's
    /// double-click threshold adds the part's split group. Box selection works on multi-parts and
    /// whole groups.
    /// </summary>
    public class SelectPartActionHandler : SelectActionHandler<PartSelection, Part>
    {
        private float m_ClickTime;
        private int m_ClickCount;
        private float m_DoubleClickThreshold;
        
        public override void Start(HandUI inUI, PartSelection inSelection, Part inSelectable)
        {
            base.Start(inUI, inSelection, inSelectable);

            // Read once at Start from the current VREventSystem.
            m_DoubleClickThreshold = ((VREventSystem)EventSystem.current).doubleClickThreshold;
        }
        
        protected override bool Select()
        {
            if (m_Selection.isVisible && m_Selectable != null)
            {
                // Example with a 0.3 s threshold: presses at 10.0 s and 10.2 s give counts 1 and
                // 2, so the second press adds the split group. A second press at 10.5 s would
                // reset the count to 1.
                if (Time.realtimeSinceStartup - m_ClickTime < m_DoubleClickThreshold)
                {
                    ++m_ClickCount;
                }
                else
                {
                    m_ClickCount = 1;
                }

                m_ClickTime = Time.realtimeSinceStartup;
                
                if (m_ClickCount == 2)
                {
                    m_Selection.Add(m_Selectable.robot.FindSplitGroup(m_Selectable));
                    // Resetting count and time makes a third quick press count as a new single
                    // click, not a triple.
                    m_ClickCount = 0;
                    m_ClickTime = 0f;
                    return true;
                }
                else if (!m_Selectable.isSelected)
                {
                    m_Selection.Add(m_Selectable);
                    return true;
                }
            }

            return false;
        }

        protected override void Deselect()
        {
            if (m_Selection.isVisible)
            {
                if (m_Selectable == null)
                {
                    m_Selection.Clear();
                }
                else if (m_Selectable.isSelected && m_ClickCount == 1)
                {
                    m_Selection.Remove(m_Selectable);
                }
            }
        }

        protected override Part GetSelectableForCollider(Collider inCollider)
        {
            var part = inCollider.GetComponentInParent<ISelectable>() as Part;

            // Box selection targets the multi-part that a part belongs to, when there is one.
            return part.multiPart ?? part;
        }

        protected override void AddToBoxSelection(List<Part> inBoxSelection, Part inSelectable)
        {
            // A part in a group brings its whole group into the box selection, and grip removes
            // the whole group.
            if (inSelectable.group == null)
            {
                inBoxSelection.Add(inSelectable);
            }
            else
            {
                inBoxSelection.AddRange(inSelectable.group.parts);
            }
        }

        protected override void RemoveFromBoxSelection(List<Part> inBoxSelection, Part inSelectable)
        {
            if (inSelectable.group == null)
            {
                inBoxSelection.Remove(inSelectable);
            }
            else
            {
                ReadOnlyCollection<Part> allParts = inSelectable.group.parts;
                
                for (int i = 0; i < allParts.Count; i++)
                {
                    inBoxSelection.Remove(allParts[i]);
                }
            }
        }

        /// <summary>
        /// Box selection uses layers 18 and 19 instead of the build-joint layer.
        /// </summary>
        protected override int selectMask { get { return (1 << 18) | (1 << 19); } }
    }

    /// <summary>
    /// Base lifecycle for a tool's button handlers. Start binds a HandUI and sets active, End
    /// clears active, and subclasses test active so repeated Start or End calls do nothing.
    /// </summary>
    public abstract class VRToolActionHandler
    {
        /// <summary>
        /// When set, subclasses hide their buttons whatever the other state is.
        /// </summary>
        protected bool m_ForceHidden;
        protected HandUI m_UI;
        private bool m_Active;
        
        protected abstract void UpdateButtonState();

        public bool active
        {
            get { return m_Active; }
        }

        /// <summary>
        /// Subclasses call this before reading m_UI, because it is what assigns m_UI.
        /// </summary>
        public virtual void Start(HandUI inUI)
        {
            m_UI = inUI;
            m_Active = true;
        }

        public virtual void End()
        {
            m_Active = false;
        }

        /// <summary>
        /// Calls UpdateButtonState only on a real change, so setting the same value again does
        /// nothing.
        /// </summary>
        public void SetForceHidden(bool inHidden)
        {
            if (m_ForceHidden != inHidden)
            {
                m_ForceHidden = inHidden;
                UpdateButtonState();
            }
        }
    }
}
