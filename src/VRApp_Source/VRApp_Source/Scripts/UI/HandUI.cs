/*
 * Maps a VR controller's input onto the on-hand tool buttons and colors the hover sphere for
 * whichever tool is assigned. Assigning tool ends the old tool, remembers its type, loads the new
 * tool's UI config into the button icons and then starts the new tool with this hand. Every
 * LateUpdate, registered only while enabled, turns pad presses, pad touches, grip, trigger and
 * button1 edges into OnDown, OnUp, OnCancel and label calls on the matching buttons. Directional
 * buttons are reached only through GetDirectionalButton, so a direction without an icon in the
 * current config is ignored. Hover begin and end events from the hand recolor the sphere and the
 * laser line.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Runtime.CompilerServices;

namespace Lorbetor
{
    public class HandUI : MonoBehaviour, UpdateDispatching.ILateUpdateHandler
    {
        #region Inspector
        
        [SerializeField, HeaderAttribute("Buttons")]
        [FormerlySerializedAs("upButton")]
        private VRToolButton m_UpButton;
        [SerializeField]
        [FormerlySerializedAs("downButton")]
        private VRToolButton m_DownButton;
        [SerializeField]
        [FormerlySerializedAs("leftButton")]
        private VRToolButton m_LeftButton;
        [SerializeField]
        [FormerlySerializedAs("rightButton")]
        private VRToolButton m_RightButton;
        [SerializeField]
        [FormerlySerializedAs("m_TrackpadButton")]
        private VRToolButton m_CenterButton;
        [SerializeField]
        [FormerlySerializedAs("m_PrimaryButton")]
        private VRToolButton m_Button1;
        [SerializeField]
        [FormerlySerializedAs("triggerButton")]
        private VRToolButton m_TriggerButton;
        [SerializeField]
        [FormerlySerializedAs("gripButton")]
        private VRToolGripButton m_GripButton;

        /// <summary>
        /// When false, hover begin and end leave the sphere and laser colors unchanged.
        /// </summary>
        [SerializeField, HeaderAttribute("Hover Sphere")]
        [FormerlySerializedAs("highlightSphere")]
        public bool m_HighlightSphere;
        [SerializeField]
        [FormerlySerializedAs("hoverSphereColor")]
        private ColorPropertyBlock m_HoverSphereColor;
        [SerializeField]
        [FormerlySerializedAs("hoverSphereXRay")]
        private XRay m_HoverSphereXRay;
        [SerializeField]
        private Color m_HighlightColor = Color.yellow;

        /// <summary>
        /// Copied into the grip button each time a non-null config is applied.
        /// </summary>
        [SerializeField, HeaderAttribute("Other")]
        [FormerlySerializedAs("handedness")]
        private Handedness m_Handedness = Handedness.BOTH;
        [SerializeField]
        [FormerlySerializedAs("hand")]
        private VRHandBase m_Hand;
        [SerializeField]
        [FormerlySerializedAs("laserPointer")]
        private LaserPointer m_LaserPointer;
        [SerializeField]
        private VREyedropperHandUI m_EyedropperUI;
        [SerializeField]
        [FormerlySerializedAs("cloneParticles")]
        private ParticleSystem m_CloneParticles;
        #endregion

        [SerializeField]
        private VRToolResources m_Resources;

        /// <summary>
        /// Tool owned by this UI. The tool setter and OnDestroy are the places that call End on it.
        /// </summary>
        private VRTool m_Tool;

        /// <summary>
        /// Type of the last tool that was replaced. It stays at its default until a tool is first
        /// swapped out.
        /// </summary>
        private VRToolType m_PreviousToolType;
        private VRToolUIConfig m_Config;

        public VRToolButton upButton { get { return m_UpButton; } }
        public VRToolButton downButton { get { return m_DownButton; } }
        public VRToolButton leftButton { get { return m_LeftButton; } }
        public VRToolButton rightButton { get { return m_RightButton; } }
        public VRToolButton centerButton { get { return m_CenterButton; } }
        public VRToolButton button1 { get { return m_Button1; } }
        public VRToolButton triggerButton { get { return m_TriggerButton; } }
        public VRToolGripButton gripButton { get { return m_GripButton; } }

        public VRHandBase hand { get { return m_Hand; } }
        public LaserPointer laserPointer { get { return m_LaserPointer; } }
        public VREyedropperHandUI EyedropperUI { get { return m_EyedropperUI; } }

        public VRToolResources resources {  get { return m_Resources; } }

        /// <summary>
        /// Direction currently pressed on the pad. None means no press, and None also maps to the
        /// center button.
        /// </summary>
        public TrackPadDir trackPadDir { get; private set; }
        /// <summary>
        /// Direction the finger rests on without needing a press. Each new config resets it to
        /// None.
        /// </summary>
        public TrackPadDir touchDir { get; private set; }
        public VRTool tool
        {
            get
            {
                return m_Tool;
            }
            // Assigning the same tool does nothing. Otherwise the old tool is ended before the new
            // one starts, so the two never run at once.
            set
            {
                if (m_Tool != value)
                {
                    if (m_Tool != null)
                    {
                        m_PreviousToolType = m_Tool.toolType;
                        m_Tool.End();
                    }
                    
                    m_Tool = value;

                    if (value != null)
                    {
                        // The config is applied before Start, so the buttons already carry the new
                        // icons when the tool begins.
                        SetConfig(m_Tool.GetUIConfig(m_Resources));
                        value.Start(hand);
                    }
                    else
                    {
                        SetConfig(null);
                    }
                }
            }
        }

        public VRToolType previousToolType
        {
            get
            {
                return m_PreviousToolType;
            }
        }

        /// <summary>
        /// Applying the same config again does nothing. A null config clears every icon and leaves
        /// the grip's handedness as it was.
        /// </summary>
        private void SetConfig(VRToolUIConfig value)
        {
            if (m_Config != value)
            {
                m_Config = value;

                // The reset makes the next touch update treat the finger position as new and show
                // that direction's label.
                this.touchDir = TrackPadDir.None;

                // copy values from config
                if (m_Config != null)
                {
                    this.button1.iconData = m_Config.button1Icon;

                    this.gripButton.handedness = m_Handedness;
                    this.gripButton.iconData = m_Config.gripIcon;

                    this.triggerButton.iconData = m_Config.triggerIcon;

                    this.leftButton.iconData = m_Config.leftIcon;
                    this.rightButton.iconData = m_Config.rightIcon;
                    this.upButton.iconData = m_Config.upIcon;
                    this.downButton.iconData = m_Config.downIcon;
                    this.centerButton.iconData = m_Config.centerIcon;

                    // set button highlight state when the tool is switched
                    var hInput = m_Hand.input;
                    // These steps restore highlights for inputs that are already held when the
                    // tool changes. They use trackPadDir from the last update, and a touch label
                    // is shown only when the pad is not also pressed.
                    if(hInput.GetPad())
                    {
                        var dirButton = GetDirectionalButton(this.trackPadDir);
                        if (dirButton != null)
                        {
                            dirButton.SetHighlighted(true);
                        }
                    }
                    else if (hInput.GetTouch())
                    {
                        var dirButton = GetDirectionalButton(this.trackPadDir);
                        if (dirButton != null)
                        {
                            dirButton.SetShowLabel(true);
                        }
                    }

                    if (hInput.GetButton1())
                    {
                        this.button1.SetHighlighted(true);
                    }

                    if (hInput.GetTrigger())
                        this.triggerButton.SetHighlighted(true);

                    if (hInput.GetGrip())
                        this.gripButton.SetHighlighted(true);
                }
                else
                {
                    this.button1.iconData = null;
                    
                    this.triggerButton.iconData = null;
                    this.gripButton.iconData = null;

                    this.leftButton.iconData = null;
                    this.rightButton.iconData = null;
                    this.upButton.iconData = null;
                    this.centerButton.iconData = null;
                    this.downButton.iconData = null;
                }
            }
        }

        /// <summary>
        /// Applies a config directly without changing the tool, so the buttons can show a config
        /// that does not belong to m_Tool.
        /// </summary>
        public void SetConfig_DEBUG(VRToolUIConfig value)
        {
            SetConfig(value);
        }

        #region Private methods
        private void Awake()
        {
            this.hand.onHoverBegin += OnHoverStart;
            this.hand.onHoverEnd += OnHoverEnd;

            this.trackPadDir = TrackPadDir.None;
            this.touchDir = TrackPadDir.None;

            // Every button except the grip starts inactive here.
            this.button1.gameObject.SetActive(false);
            this.triggerButton.gameObject.SetActive(false);
            this.leftButton.gameObject.SetActive(false);
            this.rightButton.gameObject.SetActive(false);
            this.upButton.gameObject.SetActive(false);
            this.centerButton.gameObject.SetActive(false);
            this.downButton.gameObject.SetActive(false);

            m_HoverSphereColor.color = Color.white;
        }

        /// <summary>
        /// End is called only while the BeauCast Messenger root still exists.
        /// </summary>
        private void OnDestroy()
        {
            // make sure the tool gets destroyed
            if(m_Tool != null && BeauCast.Messenger.Root)
            {
                m_Tool.End();
            }
        }

        private void OnEnable()
        {
            // Paired with the deregistration in OnDisable, so OnLateUpdate runs only while this
            // component is enabled.
            UpdateDispatching.UpdateContract.RegisterLateUpdate(this);
        }

        private void OnDisable()
        {
            UpdateDispatching.UpdateContract.DeregisterLateUpdate(this);
        }

        private void OnHoverStart(Hand hand)
        {
            if (m_HighlightSphere)
            {
                SetInteractionColor(m_HighlightColor);
            }
        }

        private void OnHoverEnd(Hand hand)
        {
            if (m_HighlightSphere)
            {
                SetInteractionColor(Color.white);
            }
        }

        private void SetInteractionColor(Color color)
        {
            // One color goes to both the laser line and the sphere. The XRay copy keeps the RGB
            // but replaces alpha with its own targetAlpha.
            this.laserPointer.lineColor.color = m_HoverSphereColor.color = color;
            if (m_HoverSphereXRay != null)
            {
                color.a = m_HoverSphereXRay.targetAlpha;
                m_HoverSphereXRay.color = color;
            }
        }

        #endregion

        #region Public methods
        public void SetSphereVisible(bool inVisible)
        {
            m_HoverSphereColor.gameObject.SetActive(inVisible);
        }

        public bool isSphereVisible
        {
            get { return m_HoverSphereColor.gameObject.activeSelf; }
        }

        public Vector3 spherePosition
        {
            get { return m_HoverSphereColor.transform.position; }
        }

        /// <summary>
        /// None maps to the center button. A button counts only if it exists and has icon data, so
        /// directions without an icon in the current config return null and callers skip them.
        /// </summary>
        public VRToolButton GetDirectionalButton(TrackPadDir dir)
        {
            VRToolButton button = null;
            switch (dir)
            {
                case TrackPadDir.Left:
                    button = this.leftButton;
                    break;
                case TrackPadDir.Right:
                    button = this.rightButton;
                    break;
                case TrackPadDir.Up:
                    button = this.upButton;
                    break;
                case TrackPadDir.Down:
                    button = this.downButton;
                    break;
                case TrackPadDir.None:
                    button = this.centerButton;
                    break;
            }

            if(button != null && button.iconData)
            {
                return button;
            }

            return null;
        }
        #endregion

        /// UPDATE ///
        public void OnLateUpdate()
        {
            // Without input or a config nothing is processed, so with no tool assigned the buttons
            // get no events.
            if(hand.input == null || m_Config == null)
            {
                return;
            }

            var input = hand.input;
            // trackpad
            if (input.GetPad() == true)
            {
                // new pad dir
                TrackPadDir prevPadDir = this.trackPadDir;
                // The direction is read every frame while the pad is pressed, so sliding the
                // finger can change it.
                this.trackPadDir = hand.input.GetPadDirection();

                // trackpad button added
                if (input.GetPadDown() == true)
                {
                    var dirButton = GetDirectionalButton(this.trackPadDir);
                    // A button that is already highlighted, for example one restored by SetConfig,
                    // gets no second OnDown.
                    if (dirButton != null && !dirButton.isHighlighted)
                    {
                        dirButton.OnDown();
                    }
                }
                // trackpad button removed
                else if (this.trackPadDir != prevPadDir)
                {
                    // cancel previous button
                    var prevDirBut = GetDirectionalButton(prevPadDir);
                    // Sliding from Left to Up while pressed cancels Left without an OnUp and
                    // starts a press on Up.
                    if (prevDirBut != null)
                    {
                        prevDirBut.OnCancel();
                    }

                    var dirBut = GetDirectionalButton(this.trackPadDir);
                    if (dirBut != null)
                    {
                        dirBut.OnDown();
                    }
                }
            }
            // user removed finger from trackpad
            else if (input.GetPadUp() == true)
            {
                // OnUp goes to the button for the last pressed direction, and then the direction
                // returns to None.
                var dirButton = GetDirectionalButton(this.trackPadDir);
                if (dirButton != null)
                {
                    dirButton.OnUp();
                }

                this.trackPadDir = TrackPadDir.None;
            }

            // trackpad touch
            if (input.GetTouch() == true)
            {
                // new pad dir
                TrackPadDir padDir = input.GetPadDirection();
                // Labels swap only when the touched direction changes, not on every frame the
                // finger rests.
                if (this.touchDir != padDir)
                {
                    // remove previous touch display
                    var prevButton = GetDirectionalButton(this.touchDir);
                    if (prevButton)
                        prevButton.SetShowLabel(false);

                    // show new touch display
                    var dirButton = GetDirectionalButton(padDir);
                    if (dirButton)
                        dirButton.SetShowLabel(true);

                    this.touchDir = padDir;
                }
            }
            // user removed finger from touchpad
            else if(input.GetTouchUp() == true)
            {
                var dirButton = GetDirectionalButton(this.touchDir);
                if (dirButton)
                    dirButton.SetShowLabel(false);

                this.touchDir = TrackPadDir.None;
            }
            
            // Grip and trigger edges go straight to their buttons, without the icon check used for
            // directional buttons.
            if(input.GetGripDown() == true)
            {
                gripButton.OnDown();
            }
            else if(input.GetGripUp() == true)
            {
                gripButton.OnUp();
            }
            if (input.GetTriggerDown() == true)
            {
                triggerButton.OnDown();
            }
            else if (input.GetTriggerUp() == true)
            {
                triggerButton.OnUp();
            }
            // Both returns follow every other check, so they skip nothing. If button1 reports down
            // and up in one frame, only OnDown is sent.
            if(input.GetButton1Down() == true)
            {
            	button1.OnDown();
            	return;
            }
            if(input.GetButton1Up() == true)
            {
            	button1.OnUp();
            	return;
            }

        }

        #region Events
        public delegate void HandUIDelegate(HandUI inUI);
        /// <summary>
        /// Invokes the delegate with this HandUI and does nothing when it has no subscribers.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void TryInvokeEvent(HandUIDelegate inDelegate)
        {
            if (inDelegate != null)
                inDelegate(this);
        }
        #endregion
        public void PlayCloneParticles()
        {
            // The particle object is activated first so that Play still runs when it was left
            // inactive.
            m_CloneParticles.gameObject.SetActive(true);
            m_CloneParticles.Play();
        }
    }
}
