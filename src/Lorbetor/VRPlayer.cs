/*
 * Drives the player in VR. It owns a headset rig and a fallback rig that works from a plain camera
 * and raycaster, keeps at most one of them shown, and mirrors that rig's hands into a shared
 * active-hand list. ActivatePlayer builds both rigs, picks the default one and starts a context.
 * After that, playspace, pause, theatre and scene-load events re-run UpdateActiveContext, which
 * swaps among the build, live, pause and intro contexts so that only one runs at a time. Tool mode
 * is cached across pause and live mode and restored afterwards, and every change re-applies the
 * robot highlight masks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using BeauCast;
using BeauRoutine;
using BeauUtil;
using BeauPools;
using Filament.Debugging;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Scripting;
using UnityEngine.XR;
using Object = UnityEngine.Object;

namespace Lorbetor {
    public class VRPlayer : MonoBehaviour, IPlayer {
        /// <summary>
        /// Message types this player broadcasts; the rig messages carry the Rig itself so listeners
        /// can reach its hands and transforms.
        /// </summary>
        public static class Message {
            public static readonly MsgType<Rig> RigWillDeactivate = MsgType.Declare<Rig>("VRPlayer.RigWillDeactivate").Force().Queue();
            public static readonly MsgType<Rig> RigActivated = MsgType.Declare<Rig>("VRPlayer.RigActivated").Force().Queue();
            public static readonly MsgType<float> ScaleChanged = MsgType.Declare<float>("VRPlayer.ScaleChanged").Discard().Immediate();
            public static readonly MsgType<VRPlayerTransform.State> TransformStateChanged = MsgType.Declare<VRPlayerTransform.State>("VRPlayerTransform.TransformStateChanged").Immediate();
            public static readonly MsgType<VRToolMode> ToolModeChanged = MsgType.Declare<VRToolMode>("VRPlayer.ToolModeChanged").Discard().Immediate();
        }

        /// <summary>
        /// One set of camera and hand objects. hands is indexed by the integer value of Handedness,
        /// and initialized stops the hands from being built twice; both runtime fields are
        /// NonSerialized so they are never saved with the scene.
        /// </summary>
        [Serializable]
        public class Rig {
            public GameObject root;
            public Transform hmdTransform;
            [NonSerialized] public VRHandBase[] hands = new VRHandBase[2] { null, null };
            [NonSerialized] public bool initialized = false;
        }

        [Header("Rigs")]
        [SerializeField] private VRPlayerResources m_Resources = null;
        [SerializeField] private Rig m_VRRig = null;
        [SerializeField] private Rig m_FallbackRig = null;

        [Header("UI")]
        [SerializeField] private GameObject m_FollowUI = null;
        [SerializeField] private VRSelectBox m_SelectBox = null;
        [SerializeField] private GameObject m_ToggleCanvas = null;

        [Header("Theatre")]
        [SerializeField] private GameObject m_TheatreScreen = null;
        [SerializeField] private RenderTexture m_TheatreRenderTexture = null;
        [SerializeField] private Color m_PausedFadeColor = new Color(0, 0, 0, 0.9f);

        [Header("Other")]
        [SerializeField] private Transform m_AudioListener = null;
        [SerializeField] private VRPlayerTransform m_TransformController = null;
        [SerializeField] private Tablet m_Tablet = null;

        private readonly List<VRHandBase> m_ActiveHands = new List<VRHandBase>();

        /// <summary>
        /// Created lazily by the hands getters; it wraps m_ActiveHands rather than copying it, so
        /// callers see later rig switches through the same instance.
        /// </summary>
        private ReadOnlyCollection<VRHandBase> m_ActiveHandsRO = null;

        [NonSerialized] private Rig m_ActiveRig = null;
        private VRPlayerContext m_ActiveContext = null;
        private Messenger m_Messenger;

        private bool m_InTheatreMode;

        /// <summary>
        /// Holds the tool mode saved when pause or live mode forces the mode to None, so it can be
        /// restored when that ends.
        /// </summary>
        private VRToolMode m_CachedToolMode = VRToolMode.Select;
        private VRToolMode m_ToolMode = VRToolMode.Select;

        #region Contexts

        /// <summary>
        /// Each context is created once and reused; activeContext only switches which one is
        /// running.
        /// </summary>
        private readonly VRBuildContext m_BuildContext = new VRBuildContext();
        private readonly VRLiveContext m_LiveContext = new VRLiveContext();
        private readonly VRPauseContext m_PauseContext = new VRPauseContext();
        private readonly VRIntroContext m_IntroContext = new VRIntroContext();

        #endregion // Contexts

        #region IPlayer

        public VRSelectBox selectBox { get { return m_SelectBox; } }

        public VRPlayerTransform transformController { get { return m_TransformController; } }

        public Tablet tablet { get { return m_Tablet; } }

        public IPlayerUI playerUI { get { return m_Tablet; } }

        Transform IPlayer.transform { get { return base.transform; } }

        /// <summary>
        /// Both of these return null while no rig is active.
        /// </summary>
        public Transform rootTransform { get { return m_ActiveRig?.root.transform; } }

        public Transform cameraTransform { get { return m_ActiveRig?.hmdTransform; } }

        public bool usingFallbackRig { get { return m_ActiveRig == m_FallbackRig; } }

        /// <summary>
        /// Both hands properties hand out the same cached wrapper; IReadOnlyList is covariant, so
        /// the VRHandBase list also serves as a list of Hand.
        /// </summary>
        IReadOnlyList<Hand> IPlayer.hands { get {
            return m_ActiveHandsRO ?? (m_ActiveHandsRO = new ReadOnlyCollection<VRHandBase>(m_ActiveHands)); } }

        public IReadOnlyList<VRHandBase> hands { get {
            return m_ActiveHandsRO ?? (m_ActiveHandsRO = new ReadOnlyCollection<VRHandBase>(m_ActiveHands)); } }

        public VRPlayerContext activeContext {
            get { return m_ActiveContext; }
            // Ends the old context before the new one starts, so two never run together; assigning
            // the current value does nothing, and assigning null only ends the current one.
            private set {
                if (m_ActiveContext != value) {
                    if (m_ActiveContext != null) {
                        m_ActiveContext.EndContext();
                    }

                    m_ActiveContext = value;

                    if (value != null) {
                        value.StartContext(this);
                    }
                }
            }
        }

        public VRToolMode toolMode {
            get { return m_ToolMode; }
            // Highlight masks are updated before the broadcast, so listeners already see selection
            // visibility that matches the new mode.
            set {
                if (m_ToolMode != value) {
                    m_ToolMode = value;
                    UpdateHighlightMasks();
                    m_Messenger.Broadcast(Message.ToolModeChanged, m_ToolMode);
                }
            }
        }

        private void Awake() {
            if (!m_Messenger) {
                m_Messenger = Messenger.Require(this);
            }

            // No code here deregisters this handler, unlike the playspace handlers that
            // ActivatePlayer and DeactivatePlayer add and remove.
            m_Messenger.Register(SceneLoader.Message.WillLoad, OnSceneWillLoad);

            // device available (fires only for initial, active devices)
            InputDevices.deviceConnected += OnDeviceConnected;

            // hide proper rig for awake
            m_FallbackRig.root.SetActive(false);
            // Both rigs start hidden; ActivateRig later shows the chosen one.
            m_VRRig.root.SetActive(false);

            m_SelectBox.gameObject.SetActive(false);
        }

        /// <summary>
        /// Builds the headset hands only once a tracked device gives a controller type. If none is
        /// found, the rig stays uninitialized so a later OnDeviceConnected can retry. Both hands
        /// are created before either is initialized, because InitHand links each hand to its
        /// partner.
        /// </summary>
        private void InitVRRig() {
            // we look up controler config first, since vert hands depends on it
            if (!m_VRRig.initialized) {
                VRController controllerId = FindControllerId();
                if (controllerId != VRController.None) {
                    VRHandBase leftHand = InstatiateHand(controllerId, Handedness.Left, m_VRRig.root.transform);
                    VRHandBase rightHand = InstatiateHand(controllerId, Handedness.Right, m_VRRig.root.transform);
                    InitHand(leftHand, rightHand);
                    InitHand(rightHand, leftHand);
                    m_VRRig.hands[(int)Handedness.Left] = leftHand;
                    m_VRRig.hands[(int)Handedness.Right] = rightHand;

                    m_VRRig.initialized = true;
                }
            }
        }

        /// <summary>
        /// Returns SteamVRIndex for every device, whatever its name.
        /// </summary>
        private static VRController GetControllerId(in UnityEngine.XR.InputDevice inDevice) {
            string deviceName = inDevice.name.ToLowerInvariant();
            return VRController.SteamVRIndex;
        }

        private void OnDeviceConnected(UnityEngine.XR.InputDevice inDevice) {
            // Only tracked devices count, and the handler then removes itself, so the rig is built
            // through this path at most once.
            if ((inDevice.characteristics & (InputDeviceCharacteristics.TrackedDevice)) != 0) {
                InitVRRig();
                InputDevices.deviceConnected -= OnDeviceConnected;
            }
        }

        private VRController FindControllerId() {
            // Only the first tracked device decides the controller type; the pooled list is
            // disposed when the using block ends, including on the early return.
            using (PooledList<UnityEngine.XR.InputDevice> devices = PooledList<UnityEngine.XR.InputDevice>.Create()) {
                InputDevices.GetDevicesWithCharacteristics(InputDeviceCharacteristics.TrackedDevice, devices);
                if (devices.Count > 0) {
                    return GetControllerId(devices[0]);
                }
            }

            return VRController.None;
        }

        private VRHandBase InstatiateHand(VRController inController, Handedness inHandedness, Transform inParent) {
            VRHandBase hand = m_Resources.InstantiateHand(inController, inHandedness, inParent);
            // When the headset rig is already active, hands created by a late device connection
            // must be added here, because ActivateRig copies the hand list only at activation
            // time.
            if (hand != null && m_ActiveRig == m_VRRig) {
                m_ActiveHands.Add(hand);
            }

            return hand;
        }

        private void InitHand(VRHandBase inHand, VRHandBase inOther) {
            // A null hand is skipped; otherwise a platform-specific input device is created as a
            // child of the hand and passed to Init with the opposite hand.
            if (inHand != null) {
                VRHandInputDevice handDevice = m_Resources.InstantiateInputDevice(
                    Platform.vrPlatform,
                    inHand.transform
                );

                inHand.Init(handDevice, inOther);
            }
        }

        /// <summary>
        /// Fallback hands get no input device; both share the Camera and PhysicsRaycaster found on
        /// the rig's hmdTransform. The casts require the resources to return FallbackHand for
        /// VRController.Fallback.
        /// </summary>
        private void InitFallbackRig() {
            if (!m_FallbackRig.initialized) {
                Camera unityCam = m_FallbackRig.hmdTransform.GetComponent<Camera>();
                UnityEngine.EventSystems.PhysicsRaycaster raycaster = m_FallbackRig.hmdTransform.GetComponent<UnityEngine.EventSystems.PhysicsRaycaster>();

                FallbackHand left = (FallbackHand) InstatiateHand(VRController.Fallback, Handedness.Left, m_FallbackRig.root.transform);
                FallbackHand right = (FallbackHand) InstatiateHand(VRController.Fallback, Handedness.Right, m_FallbackRig.root.transform);

                left.Init(null, right);
                left.InitFallback(unityCam, raycaster);

                right.Init(null, left);
                right.InitFallback(unityCam, raycaster);

                m_FallbackRig.hands[(int) Handedness.Left] = left;
                m_FallbackRig.hands[(int) Handedness.Right] = right;

                m_FallbackRig.initialized = true;
            }
        }

        public void ActivatePlayer() {
            // Runs only while the object is inactive, so repeated calls don't register the
            // playspace handlers twice.
            if (!gameObject.activeSelf) {
                if (!m_Messenger) {
                    m_Messenger = Messenger.Require(this);
                }

                m_Messenger.Register(Playspace.Message.LiveModeWillChangePre, OnLiveModePre)
                    .Register(Playspace.Message.LiveModeChanged, OnLiveModeChanged)
                    .Register(Playspace.Message.LiveModeChangedPost, OnLiveModePost)
                    .Register(Playspace.Message.PausedChanged, OnPausedChanged);

                gameObject.SetActive(true);

                // Rigs are built before ActivateDefaultRig so the chosen rig already has hands to
                // copy. InitVRRig may still find no tracked device and leave the headset rig
                // empty.
                InitVRRig();
                InitFallbackRig();

                foreach (var part in SingletonPart.GetAllActive()) {
                    part.gameObject.SetActive(true);
                }

                UpdateHighlightMasks();

                ActivateDefaultRig();

                if (activeContext == null) {
                    this.StartCall(UpdateActiveContext);
                }
            }
        }

        /// <summary>
        /// Leaves an active rig alone, so a rig chosen with ToggleFallbackRig survives deactivation
        /// and reactivation; otherwise the headset rig is chosen only when Platform.vrAvailable.
        /// </summary>
        private void ActivateDefaultRig() {
            if (m_ActiveRig == null) {
                if (Platform.vrAvailable) {
                    ActivateRig(m_VRRig);
                }
                else {
                    ActivateRig(m_FallbackRig);
                }
            }
        }

        /// <summary>
        /// Reverses ActivatePlayer: laser pointers are switched off, the context is ended through
        /// the activeContext setter, and the same four handlers are deregistered. m_ActiveRig is
        /// kept, so reactivating returns to the same rig.
        /// </summary>
        public void DeactivatePlayer() {
            if (gameObject.activeSelf) {
                gameObject.SetActive(false);

                foreach (var part in SingletonPart.GetAllActive()) {
                    part.gameObject.SetActive(false);
                }

                foreach (var hand in m_ActiveHands) {
                    hand.UI.laserPointer.isOn = false;
                }

                activeContext = null;

                if (m_Messenger) {
                    m_Messenger.Deregister(Playspace.Message.LiveModeWillChangePre, OnLiveModePre)
                        .Deregister(Playspace.Message.LiveModeChanged, OnLiveModeChanged)
                        .Deregister(Playspace.Message.LiveModeChangedPost, OnLiveModePost)
                        .Deregister(Playspace.Message.PausedChanged, OnPausedChanged);
                }
            }
        }

        /// <summary>
        /// The theatre camera renders into m_TheatreRenderTexture, which m_TheatreScreen shows, and
        /// UpdateActiveContext picks the intro context while m_InTheatreMode is set.
        /// </summary>
        void IPlayer.StartTheaterMode(Camera inTheatreCamera) {
            m_InTheatreMode = true;

            inTheatreCamera.targetTexture = m_TheatreRenderTexture;

            m_TheatreScreen.SetActive(true);
            m_FollowUI.SetActive(false);

            UpdateActiveContext();
        }

        void IPlayer.EndTheaterMode(Camera inTheatreCamera) {
            m_InTheatreMode = false;

            // A null targetTexture sends the theatre camera back to rendering to the screen.
            inTheatreCamera.targetTexture = null;

            m_TheatreScreen.SetActive(false);
            m_FollowUI.SetActive(true);

            UpdateActiveContext();
        }

        bool IPlayer.inTheatreMode {
            get { return m_InTheatreMode; }
        }

        #endregion // IPlayer

        #region Updates

        // called right as the scene is about to load
        private void OnSceneWillLoad() {
            // Ends the context and hides the active rig's hands before the new scene loads;
            // UpdateActiveContext keeps the context null while loadingIndex is not -1.
            activeContext = null;
            if (m_ActiveRig != null) {
                for (int i = 0; i < m_ActiveRig.hands.Length; i++) {
                    if (m_ActiveRig.hands[i] != null)
                        m_ActiveRig.hands[i].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Tool mode is cached and restored here only outside live mode, because OnLiveModePre and
        /// OnLiveModePost already handle it around live mode. For example, pausing in build mode
        /// with Joints saves Joints and sets None; unpausing sets Joints again, which re-applies
        /// the joint highlight masks.
        /// </summary>
        private void OnPausedChanged(bool inPaused) {
            if (Platform.mode != PlatformMode.VR) {
                return;
            }

            bool wasVROn = Playspace.liveMode;
            UpdateActiveContext();

            if (!wasVROn) {
                if (inPaused) {
                    m_CachedToolMode = m_ToolMode;
                    toolMode = VRToolMode.None;
                } else {
                    toolMode = m_CachedToolMode;
                }
            }
        }

        private void OnLiveModePre(bool inState) {
            if (Platform.mode != PlatformMode.VR)
                return;

            // Entering live mode caches the tool mode and forces None; leaving live mode is
            // handled after the change, in OnLiveModePost.
            if (inState) {
                m_CachedToolMode = m_ToolMode;
                toolMode = VRToolMode.None;
            }
        }

        private void OnLiveModeChanged(bool inState) {
            if (Platform.mode != PlatformMode.VR)
                return;

            UpdateActiveContext();
        }

        private void OnLiveModePost(bool inState) {
            if (Platform.mode != PlatformMode.VR)
                return;

            // Entering live mode points the transform controller at the build robot; leaving
            // clears its target and restores the tool mode saved in OnLiveModePre.
            if (inState) {
                // switch to robot
                m_TransformController.SetTarget(Singleton<RobotManager>.I.buildRobot);
            } else {
                m_TransformController.SetTarget(null);
                toolMode = m_CachedToolMode;
            }
        }

        /// <summary>
        /// Picks one context by priority: none while a scene loads, intro in theatre mode, pause
        /// when paused or with no tablet, live in live mode, otherwise build. For example, paused
        /// with no tablet gives the pause context with a clear fade, while paused with a tablet
        /// fades to m_PausedFadeColor.
        /// </summary>
        private void UpdateActiveContext() {
            if (Singleton<SceneLoader>.I.loadingIndex != -1) {
                activeContext = null;
                return;
            }

            if (m_InTheatreMode) {
                m_IntroContext.fadeColor = m_PausedFadeColor;
                activeContext = m_IntroContext;
            }
            else if (Playspace.paused || !m_Tablet) {
                m_PauseContext.fadeColor = m_Tablet != null ? m_PausedFadeColor : Color.clear;
                activeContext = m_PauseContext;
            } else if (Playspace.liveMode) {
                activeContext = m_LiveContext;
            } else {
                activeContext = m_BuildContext;
            }
        }

        #endregion // Updates

        #region Rig

        public void ToggleFallbackRig() {
            // Whether the headset root is shown decides the direction. Switching back to the
            // headset rig needs VR to be available; otherwise the call does nothing.
            if (m_VRRig.root.activeSelf) {
                ActivateRig(m_FallbackRig);
            } else if (Platform.vrAvailable) {
                ActivateRig(m_VRRig);
            }
        }

        private void ActivateRig(Rig rig) {
            if (rig == m_ActiveRig)
                return;

            // RigWillDeactivate is sent while m_ActiveRig still holds the old rig and before its
            // hands leave m_ActiveHands, so listeners can still reach them.
            if (m_ActiveRig != null) {
                m_Messenger.Broadcast(Message.RigWillDeactivate, m_ActiveRig);
                m_ActiveHands.Clear();
            }

            // Setting both roots makes the chosen rig the only one shown; a null rig hides both.
            m_VRRig.root.SetActive(rig == m_VRRig);
            m_FallbackRig.root.SetActive(rig == m_FallbackRig);

            m_ActiveRig = rig;

            if (m_ActiveRig != null) {
                // Null hands are skipped, so a headset rig without controllers activates with an
                // empty hand list.
                foreach (var hand in rig.hands) {
                    if (hand != null)
                        m_ActiveHands.Add(hand);
                }
                m_Messenger.Broadcast(Message.RigActivated, m_ActiveRig);
            }

            // The audio listener moves under the new camera with a zero local pose; with a null
            // rig, cameraTransform is null and SetParent moves the listener to the scene root.
            if (m_AudioListener) {
                m_AudioListener.transform.SetParent(cameraTransform, false);
                m_AudioListener.transform.localPosition = Vector3.zero;
                m_AudioListener.transform.localRotation = Quaternion.identity;
            }
        }

        #endregion // Rig

        #region Highlight

        /// <summary>
        /// Live mode hides both selections and turns highlighting off. Joints mode shows joint
        /// selection with hover and selected highlights, and every other mode shows part selection
        /// with hover only.
        /// </summary>
        private void UpdateHighlightMasks() {
            RobotManager robotManager = Singleton<RobotManager>.I;
            if (Playspace.liveMode) {
                robotManager.partSelection.isVisible = false;
                robotManager.jointSelection.isVisible = false;
                robotManager.highlightMask = HighlightMask.None;
            } else if (m_ToolMode == VRToolMode.Joints) {
                robotManager.partSelection.isVisible = false;
                robotManager.jointSelection.isVisible = true;
                robotManager.highlightMask = HighlightMask.Hover | HighlightMask.Selected;
            } else {
                robotManager.partSelection.isVisible = true;
                robotManager.jointSelection.isVisible = false;
                robotManager.highlightMask = HighlightMask.Hover;
            }
        }

        #endregion // Highlight

        /// <summary>
        /// A console command that acts only when the active player is a VRPlayer; Preserve keeps
        /// code stripping from removing the method.
        /// </summary>
        [Command("togglefallback", "Toggles fallback rig for VR player")]
        [Preserve]
        static private void DebugToggleFallback() {
            if (PlayerManager.activePlayer is VRPlayer player) {
                player.ToggleFallbackRig();
            }
        }
    }
}
