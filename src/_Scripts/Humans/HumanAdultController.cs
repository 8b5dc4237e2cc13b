/*
 * Drives a physics-ragdoll human: it builds the controllers for arms, legs, face, head, mood and
 * gaze, keeps a prioritised stack of behaviour sessions, and moves the rig every fixed update.
 * Init, run once from Start, creates the drag and foot-weight arbiters, the controllers and the
 * session stack, then applies a short grace pose. Entering live mode registers the fixed-update
 * handler and starts any configured walking or sleeping; leaving it deregisters and resets the
 * stack, controllers, body and animator. Public methods push pathing, sleeping, knockout, shutdown
 * and search sessions onto the stack, and each session ends itself through a continuation that
 * revokes its own handle. OnFixedUpdate pulls the head toward the look target and turns the
 * bipedal base toward it.
 */
using BeauCast;
using BeauPools;
using BeauRoutine;
using BeauUtil;
using FilamentDebugging;
using Lorbetor.Humans.HumanTypes;
using Lorbetor.Penalty;
using Lorbetor.LorbetorCode.Runtime;
using Lorbetor.Scripting;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UpdateDispatching;
using static Lorbetor.Playspace;

namespace Lorbetor.Humans
{
    public partial class HumanAdultController : MonoBehaviour, IFixedUpdateHandler
    {
        /// <summary>
        /// Arbiter whose current entry is the active session. SessionManager.Transition is passed
        /// as its callback, and entries may be null when sessions are suppressed.
        /// </summary>
        private StateArbiter<ISession> m_SessionStack = null;

        /// <summary>
        /// Created on demand by SearchSession and parented to this human.
        /// </summary>
        private GameObject m_SearchGazeTarget;

        //Start Configurables
        [SerializeField] private HumanConfigurables m_Config = null;

        [SerializeField] private HumanRole m_Role = HumanRole.Actor;

        [Header("Rigidbodies")]
        [SerializeField]
        private HumanIOBehaviours m_IOBehaviours;

        [Header("Targets")]
        [UnityEngine.Serialization.FormerlySerializedAs("lookTarget")] public Transform m_LookTarget;
        /// <summary>
        /// Pose of m_LookTarget, captured in Init and restored when live mode ends.
        /// </summary>
        private TransformPose m_InitialLookTargetState;

        [Header("Speech Bubble")]
        public Sprite speechBubble_ItemWant;
        public HumanSpeechBubble speechBubble;
        public bool disallowShutdownMode;
        public EmergencyStopButton EmergencyStopButton;

        public HumanInventory m_Inventory;

        public float stareForce = 2f;
        [SerializeField]
        private float maxStareDistance = 100;
        [Header("Staring")]
        [SerializeField, HideInInspector] private Transform stareTransform;

        //Animator
        private Animator m_animator = null;

        [HideInInspector] public bool dontGetIntriguedByStareTarget;

        [SerializeField] private HumanInitialAnimationKeys m_InitialAnimationKeys;

        /// <summary>
        /// Distance in units from the pelvis at which a pathing node counts as reached.
        /// </summary>
        public float pathThreshold = 5f;
        [Header("Pathing")] public bool loopPath = false;

        [Header("SFX")] [SerializeField] private HumanGender m_Gender;

        [Header("Debug")]
        public bool showHandles;
        public bool ignoreRobot;
        public bool useBreakPoints;
        public MeshRenderer[] handleMeshes;

        public bool canBeKnockedOut = true;

        public UnityEvent<RSEventData> RSEvent = new HumanRSEvent();
        #region Awake/Start/+

        /// <summary>
        /// Handles of every sleeping session added, so StopSleeping can remove them all.
        /// </summary>
        private List<StateArbiter<ISession>.Handle> m_SleepingHandles = new List<StateArbiter<ISession>.Handle>();
        /// <summary>
        /// Handles of walking sessions, which StopWalking removes together.
        /// </summary>
        private List<StateArbiter<ISession>.Handle> m_PathingHandles = new List<StateArbiter<ISession>.Handle>();
        public IStateArbiter<ISession> sessionStack => m_SessionStack;

        public IEnumerable<(StateArbiter<ISession>.Key key, ISession session)> behaviorStates => m_SessionStack.states;

        private ISession currentSession
        {
            // Null both when the stack has no current entry and when that entry is a null
            // suppression.
            get { return m_SessionStack.currentState.TryGetValue(out ISession a) ? a : null; }
        }

        private void InitializeSessions()
        {
            SessionManager sessionManager = new SessionManager();
            m_SessionStack = new StateArbiter<ISession>(sessionManager.Transition, null);
        }

        //default to be a pathing session.
        public void StartWalking()
        {
            // The handle is declared before the session so the continuation can capture it; when a
            // non-looping path ends, the session revokes its own entry.
            StateArbiter<ISession>.Handle balls = null;
            m_SessionStack.AddTemporaryState(new PathingSession(this, m_InitialAnimationKeys.startingPathNodes, 0, () =>
            {
                balls.Revoke(m_SessionStack);
            }), out balls);
            m_PathingHandles.Add(balls);
        }

        public void StopWalking()
        {
            m_PathingHandles.ForEach(a => m_SessionStack.RemoveState(a));
            m_PathingHandles.Clear();
        }

        public void StartShutDown()
        {
            // Only the current session is checked, so a shutdown further down the stack does not
            // stop another from being added.
            if (isInShutdownMode) { return; }

            StateArbiter<ISession>.Handle balls = null;
            m_SessionStack.AddTemporaryState(new ShutdownSession(this, () =>
            {
                balls.Revoke(m_SessionStack);
            }), out balls, m_Config.priorities.beingInShutdownMode);
        }

        public void StartSearching()
        {
            StateArbiter<ISession>.Handle balls = null;
            m_SessionStack.AddTemporaryState(new SearchSession(this, () =>
            {
                balls.Revoke(m_SessionStack);
            }), out balls, m_Config.priorities.beingInShutdownMode);
        }

        /// <summary>
        /// Pushes a null session at the given priority; the caller keeps the handle and removes it
        /// to let sessions resume.
        /// </summary>
        public void SupressSessions(out StateArbiter<ISession>.Handle outhandle, StateArbiter.Priority inPriority)
        {
            m_SessionStack.AddTemporaryState(null, out outhandle, inPriority);
        }

        public void Knockout()
        {
            if (!canBeKnockedOut) { return; }
            // Searches the whole stack, not just the current session, so a knockout is never
            // stacked twice.
            bool kOState = m_SessionStack.states.Any(a => a.Item2 is KnockoutSession);
            if (!kOState)
            {
                StateArbiter<ISession>.Handle knockoutHandle = null;
                m_SessionStack.AddTemporaryState(new KnockoutSession(this, () =>
                {
                    // When the knockout finishes, its continuation swaps the same entry for a
                    // ShutdownSession at shutdown priority. That session's continuation revokes
                    // the entry, ending the chain.
                    m_SessionStack.ReplaceState(new ShutdownSession(this, () =>
                    {
                        knockoutHandle.Revoke(m_SessionStack);
                    }), knockoutHandle, m_Config.priorities.beingInShutdownMode);

                }), out knockoutHandle, m_Config.priorities.beingKnockedout);
            }
        }

        public void GoToSleep() { GoToSleep(m_Config.priorities.beingAsleep); }

        /// <summary>
        /// Each call adds a separate SleepingSession; all are tracked so that one StopSleeping call
        /// wakes the human.
        /// </summary>
        public void GoToSleep(StateArbiter.Priority inPriority)
        {
            var newSession = new SleepingSession(this);
            m_SessionStack.AddTemporaryState(newSession, out StateArbiter<ISession>.Handle outHandle, inPriority);
            m_SleepingHandles.Add(outHandle);
        }

        public void StopSleeping()
        {
            m_SleepingHandles.ForEach(a => m_SessionStack.RemoveState(a));
            m_SleepingHandles.Clear();
        }

        [SerializeField] [HideInInspector] private HumanContactWithRobotDetector m_RobotContactDetector;

        public HumanConfigurables config { get { return m_Config; } }

        public HumanRole role { get { return m_Role; } }

        /// <summary>
        /// Both events start with an empty handler so they can be raised with no subscribers.
        /// </summary>
        public event HumanStateController<ArmAnimationKey>.OnChangeDelegate onArmChange = (a) => { };

        public event HumanStateController<LegAnimationKey>.OnChangeDelegate onLegChange = (a) => { };

        #endregion
        [Header("Optional Reactions")]
        [SerializeField]
        private List<HumanReactionField> m_ReactionOverrides = null;

        LegAnimationKey m_currentLegState { get { return m_Controllers.legsController.currentState; } }

        public HumanGender gender { get { return m_Gender; } }
        /// <summary>
        /// These flags test only the current session, so a session buried under a higher-priority
        /// one reports false.
        /// </summary>
        public bool isInShutdownMode => currentSession is ShutdownSession;

        /// <summary>
        /// True while the emergency stop button is active; ShutdownSession turns it on at its start
        /// and off when the chase ends.
        /// </summary>
        public bool isActivelyInShutdownMode => EmergencyStopButton.gameObject.activeInHierarchy;

        public bool isUnconscious => currentSession is KnockoutSession;

        public bool isPathing => currentSession is PathingSession;

        public bool isAsleep => currentSession is SleepingSession;

        public bool isSearching => currentSession is SearchSession;

        public HumanContactWithRobotDetector robotContactDetector { get { return m_RobotContactDetector; } }

        public IEnumerable<HumanReactionBehaviour> reactionBehaviours => m_ReactionOverrides.Select(a => a.reaction);

        public StateArbiter<FootWeight> heavyFeetState { get; private set; }

        StateArbiter<DragValues> m_DragState;

        StateArbiter<LegAnimationKey>.Handle m_AdjustingHandle;

        public HumanControllers Controllers { get { return m_Controllers; } }

        public HumanIOBehaviours IOBehaviours { get { return m_IOBehaviours; } }

        #region Awake/Start/+

        HumanMoodEventHandler m_MoodEventHandler;

        Messenger m_Messenger;

        Routine m_PoseGraceRoutine = new Routine();
        bool m_Initialized = false;

        public bool isEntirelyLimp { get { return m_currentLegState == LegAnimationKey.Limp && m_Controllers.armsController.currentState == ArmAnimationKey.Limp; } }
        public bool isStanding { get { return m_currentLegState != LegAnimationKey.Sit && m_currentLegState != LegAnimationKey.Limp; } }
        /// <summary>
        /// Registers for live-mode changes, sets the initial pose on the targets rig, and raises
        /// solver iterations to 20 on every body rigidbody plus both hands. The pooled list is
        /// returned when the using block ends.
        /// </summary>
        private void Awake()
        {

            m_Messenger = Messenger.Require(this);
            m_Messenger.Register<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged);




            m_IOBehaviours.targetsRig.SetPoseOnAwake(m_InitialAnimationKeys.armInitialPose, m_InitialAnimationKeys.legInitialPose);


            using (PooledList<Rigidbody> balls = PooledList<Rigidbody>.Create())
            {

                m_IOBehaviours.body.rigidbodies.GetAllBodies(balls);
                balls.Add(m_IOBehaviours.body.hands.left.rigidbody);
                balls.Add(m_IOBehaviours.body.hands.right.rigidbody);

                foreach (Rigidbody a in balls)
                {
                    a.solverIterations = 20;
                }
            }

        }

        UpdateDispatching.UpdateContract m_UpdateContract;

        HumanControllers m_Controllers;

        void Start()
        {
            Init();
        }

        void Init()
        {
            // Guard so that repeated calls leave the built controllers and arbiters untouched.
            if (m_Initialized) { return; }

            m_Initialized = true;

            m_animator = GetComponent<Animator>();

            // Drag and foot weight are arbiters whose winning value is pushed to the body through
            // SetDrag and SetFeetHeavy, with the given value at Lowest priority as the fallback.
            // They must exist before the legs controller raises foot-target events.
            m_DragState = new StateArbiter<DragValues>(m_IOBehaviours.body.SetDrag, m_Config.usualDrag, StateArbiter.Priority.Lowest);
            heavyFeetState = new StateArbiter<FootWeight>(m_IOBehaviours.body.SetFeetHeavy, FootWeight.Heavy, StateArbiter.Priority.Lowest);
            m_IOBehaviours.targetsRig.Init();

            // Runs the anti-spaz checks as a routine on this component.
            Routine.Start(this, AntiSpazRoutine());

            GenerateRestingMoodChangeHandler(out var moodHandler, out var removeMood);

            m_MoodEventHandler = new HumanMoodEventHandler(this);

            this.m_Controllers = new HumanControllers()
            {
            armsController = new HumanArmsController(m_Config, m_animator, this,  m_InitialAnimationKeys.favoriteArmState, m_IOBehaviours.targetsRig, m_IOBehaviours.body),
            faceController = new HumanFaceController(m_IOBehaviours.body,  m_Config, m_Gender, m_IOBehaviours.particleSystem, m_InitialAnimationKeys.faceKey),
            headController = new HumanHeadController(m_IOBehaviours.body, m_Config),
            moodController = new HumanMoodController(m_Config, this, m_MoodEventHandler.Handle, moodHandler, removeMood),
            legsController = new HumanLegsController(m_animator,  m_Config, this, m_InitialAnimationKeys.favoriteLegState, a =>
            {
                // Leg events toggle the rig's foot targets against heavyFeetState; any event other
                // than DisableFootTargets enables them.
                switch(a)
                {
                    case HumanLegsController.LegEvent.DisableFootTargets:
                    {
                        m_IOBehaviours.targetsRig.DisableFootTargets(heavyFeetState);
                        break;
                    }
                    case HumanLegsController.LegEvent.EnableFootTargets:
                    default:
                    {
                        m_IOBehaviours.targetsRig.EnableFootTargets(heavyFeetState);
                        break;
                    }

                }
            }, m_IOBehaviours.targetsRig),
            gazeController = new HumanGazeController(m_Config, m_IOBehaviours.targetsRig.handLTarget, m_IOBehaviours.targetsRig.handRTarget, m_InitialAnimationKeys.stareKey, m_InitialAnimationKeys.defaultStareTransform, maxStareDistance, this)
            };

            // Needs m_Controllers, so it must follow their creation.
            SetGracePose();


            // Forwards controller changes to the public events.
            m_Controllers.armsController.onChangeDelegate += a => onArmChange(a);
            m_Controllers.legsController.onChangeDelegate += a => onLegChange(a);


            // The session stack is created after the controllers, and the enabled reaction
            // behaviours are initialised only after it exists.
            InitializeSessions();

            foreach (var cont in m_ReactionOverrides.Where(a => a.enabled).Select(a => a.reaction))
            {
                cont.Init(this);
            }

            m_InitialLookTargetState = new TransformPose(m_LookTarget);

            // Handle meshes are hidden unless showHandles is set.
            if (!showHandles && handleMeshes.Length != 0)
            {
                foreach (MeshRenderer a in handleMeshes)
                {
                    a.enabled = false;
                }
            }

            m_IOBehaviours.body.hands.left.OnBreak.AddListener(OnDrop);
            m_IOBehaviours.body.hands.right.OnBreak.AddListener(OnDrop);
        }

        /// <summary>
        /// Holds the initial arm and leg poses at Lowest priority for one second, then removes
        /// both; Replace cancels any earlier pending removal.
        /// </summary>
        void SetGracePose()
        {
            m_Controllers.legsController.AddTemporaryState(m_InitialAnimationKeys.legInitialPose, out var poseLegHandle, StateArbiter.Priority.Lowest);

            m_Controllers.armsController.AddTemporaryState(m_InitialAnimationKeys.armInitialPose, out var poseArmHandle, StateArbiter.Priority.Lowest);

            m_PoseGraceRoutine.Replace(this, Routine.Delay(() =>
            {
                m_Controllers.legsController.RemoveState(poseLegHandle);
                m_Controllers.armsController.RemoveState(poseArmHandle);
            }, 1f));
        }

        void OnDrop(bool isDirty)
        {
            // Reacts when the break was flagged dirty or the robot contact detector reports dirty
            // for 1f. It registers a Drop action with the mood handler and shows a shocked face
            // and scared arms for one second each.
            if (isDirty || robotContactDetector.IsDirty(1f))
            {
                m_Controllers.moodController.handler.discreteAction(HumanTypes.Mood.DiscreteAction.Drop);
                m_Controllers.faceController.AddStaticAnimation(StaticFacialAnimationKey.RandomShocked, 1f, StateArbiter.Priority.Neutral);

                m_Controllers.armsController.AddTemporaryState(ArmAnimationKey.Scared, 1f, StateArbiter.Priority.Neutral);
            }
        }

        private void OnDisable()
        {
            m_UpdateContract.TryDeregisterFixedUpdate(this);
        }


        /// <summary>
        /// Runs each physics step while live. Automatic transform syncing is switched off while the
        /// transforms below are written, and the earlier setting is restored at the end.
        /// </summary>
        void IFixedUpdateHandler.OnFixedUpdate()
        {
            bool balls = Physics.autoSyncTransforms;

            Physics.autoSyncTransforms = false;


            HumanBodyRigidbodies rigidbodies = m_IOBehaviours.body.rigidbodies;
            Rigidbody pelvisRb = rigidbodies.pelvisRb;
            Rigidbody skullRb = rigidbodies.headRb;
            Rigidbody footRightRb = rigidbodies.footRightRb;
            Rigidbody footLeftRb = rigidbodies.footLeftRb;




            // Rig forces are skipped while both arms and legs are limp.
            if (!isEntirelyLimp)
            {
                m_IOBehaviours.targetsRig.ApplyForces();
            }

            // An unconscious human neither applies the look force nor moves the look target.
            if (!isUnconscious)
            {
                var gaze = m_Controllers.gazeController.currentTarget;
                if (gaze.target)
                {
                    Transform headPosition = m_IOBehaviours.targetsRig.headPosition;

                    // An impulse of stareForce toward the look target, applied one unit behind the
                    // head position, so the head is pulled round to face the target.
                    Vector3 lookingForce =
                        (m_LookTarget.position - headPosition.position).normalized * stareForce;
                    Vector3 offset = headPosition.position + (headPosition.forward * -1);
                    Vector3 line = m_LookTarget.transform.position - headPosition.position;

                    skullRb.AddForceAtPosition(lookingForce, offset, ForceMode.Impulse);

                    if (showHandles)
                    {
                        Debug.DrawRay(offset, line, Color.white);
                        Debug.DrawRay(offset, lookingForce, Color.yellow);

                        Debug.DrawRay(gaze.target.position, Vector3.up * 10, Color.magenta);


                    }

                    // Pathing always follows the gaze target. Other sessions follow it only in
                    // live mode while the gaze controller reports the head in range; otherwise the
                    // human looks at a point 4 units ahead of and 5 above the pelvis.
                    if (currentSession is PathingSession)
                    {
                        m_LookTarget.position = gaze.target.position;
                    }
                    else if (Controllers.gazeController.InRange(headPosition) &&
                        (Playspace.liveMode))
                    {
                        m_LookTarget.position = gaze.target.position;

                    }
                    else
                    {
                        m_LookTarget.position = (pelvisRb.transform.position +
                                                    (pelvisRb.transform.forward * 4) + (Vector3.up * 5));
                    }
                }
            }

            Transform bipedalBasePosition = m_IOBehaviours.targetsRig.bipedalBase;
            // The base sits midway between the feet.
            bipedalBasePosition.position = (footRightRb.transform.position + footLeftRb.transform.position) / 2;

            if (m_currentLegState != LegAnimationKey.Dance)
            {
                // When sitting or limp, the base faces across the line from the left foot to the
                // right foot, flattened to the horizontal.
                if (m_currentLegState == LegAnimationKey.Sit || m_currentLegState == LegAnimationKey.Limp)
                {
                    Vector3 forwardVector = footRightRb.transform.position - footLeftRb.transform.position;
                    forwardVector.Normalize();

                    Vector3 cross = Vector3.Cross(forwardVector, Vector3.up);
                    cross.y = 0;
                    cross.Normalize();
                    bipedalBasePosition.rotation = Quaternion.LookRotation(cross);
                }
                else
                {
                    // Otherwise the base turns toward the look target on the horizontal plane,
                    // blending by Time.deltaTime times 2 each step.
                    Vector3 moveDirection = m_LookTarget.position - bipedalBasePosition.position;
                    moveDirection.y = 0;
                    Quaternion forward = Quaternion.LookRotation(moveDirection);
                    bipedalBasePosition.rotation = Quaternion.Slerp(bipedalBasePosition.rotation, forward, Time.deltaTime * 2);

                    if (m_Controllers.gazeController.currentTarget.target)
                    {
                        Vector3 lookTarget = new Vector3(m_LookTarget.position.x,
                            bipedalBasePosition.position.y, m_LookTarget.position.z);
                        Vector3 vectorToForward = bipedalBasePosition.forward;

                        Vector3 targetForwardVector = lookTarget - bipedalBasePosition.position;

                        // Hysteresis: the Adjust leg state is added once the target is more than
                        // 20 degrees off while standing, and removed below 10 degrees, so at 15
                        // degrees nothing changes. The handle is nulled on removal so a later turn
                        // can add it again.
                        if (Vector3.Angle(vectorToForward, targetForwardVector) > 20 && m_AdjustingHandle == null && m_currentLegState == LegAnimationKey.Stand)
                        {
                            m_Controllers.legsController.AddTemporaryState(LegAnimationKey.Adjust, out m_AdjustingHandle, m_Config.priorities.adjusting);
                        }
                        else if (Vector3.Angle(vectorToForward, targetForwardVector) < 10 && m_AdjustingHandle != null)
                        {
                            m_Controllers.legsController.RemoveState(m_AdjustingHandle);
                            m_AdjustingHandle = null;
                        }


                        if (showHandles)
                        {
                            Debug.DrawRay(bipedalBasePosition.position, bipedalBasePosition.forward * 10, Color.green);
                            Debug.DrawRay(bipedalBasePosition.position, targetForwardVector, Color.green);
                        }
                    }
                }
            }

            // Keeps the waist target on the pelvis.
            m_IOBehaviours.targetsRig.waistTarget.SetPositionAndRotation(pelvisRb.transform.position, pelvisRb.transform.rotation);

            Physics.autoSyncTransforms = balls;
        }

        /// <summary>
        /// Builds a pair of delegates that share one captured removal action. The handler undoes
        /// the previous resting face, adds the new one at mood priority, stores its undo in the
        /// captured variable and raises a mood-changed event. The removal action undoes whatever
        /// face is current.
        /// </summary>
        void GenerateRestingMoodChangeHandler(out Action<StaticFacialAnimationKey> outHandler, out Action outRemovalAction)
        {
            Action removeRestingMood = () => { };

            outHandler = (mood) =>
            {
                //The old mood animation is still held in the local method-scope removeRestingMood delegate, we revoke it before generating a new removal function for the next resting mood
                removeRestingMood();

                m_Controllers.faceController.AddStaticAnimation(mood, out removeRestingMood, m_Config.priorities.mood);
                RSEvent.Invoke(RSEventData.OnMoodChanged());
            };

            outRemovalAction = () =>
            {
                removeRestingMood();
            };
        }

        //Not an important/infrequent enough thing to take up a FUpdateCall slot, so is given its own coroutine
        public IEnumerator AntiSpazRoutine()
        {
            // Checks the head every tick, reusing one WaitForSeconds object for every wait.
            var tick = new WaitForSeconds(m_Config.antiSpazTickRate);

            while (true)
            {
                // Compared with squared speed, so antiSpazForceThreshold is in squared units. When
                // it is exceeded, antiSpazDrag holds for one tick and is revoked before the usual
                // tick wait, so each burst of damping is followed by at least one tick without it.
                if (m_IOBehaviours.body.rigidbodies.headRb.velocity.sqrMagnitude > m_Config.antiSpazForceThreshold)
                {
                    m_DragState.AddTemporaryState(m_Config.antiSpazDrag, out var undo, m_Config.priorities.AntiSpaz);
                    yield return tick;
                    undo.Revoke(m_DragState);
                }
                yield return tick;
            }
        }

        public void ApplyHeadImpulse(Vector3 inImpulse)
        {
            m_IOBehaviours.targetsRig.ApplyHeadForce(inImpulse);
        }

        //Code called from Rulescript
        public void RSSetFace(FacialAnimationKey expression)
        {
            // The key is cast to each facial enum and applied for every enum that defines that
            // underlying value, so one key can trigger both a spoken and an indefinite static
            // animation.
            if (Enum.IsDefined(typeof(SpokenFacialAnimationKey), (SpokenFacialAnimationKey)expression))
            {
                m_Controllers.faceController.AddSpokenAnimation((SpokenFacialAnimationKey)expression);
            }
            if (Enum.IsDefined(typeof(StaticFacialAnimationKey), (StaticFacialAnimationKey)expression))
            {
                m_Controllers.faceController.AddIndefiniteStaticAnimation((StaticFacialAnimationKey)expression, m_Config.priorities.rulescriptFace);
            }
        }

        //Code called from Rule Script. duration is in seconds
        public void RSSetFace(StaticFacialAnimationKey expression, float inDuration)
        {

            m_Controllers.faceController.AddStaticAnimation(expression, inDuration, m_Config.priorities.rulescriptFace);
        }

        public void SaySomething(OldVoicedFacialAnimationKey facialAnimKey, SpeechBubbleKey spriteKey)
        {
            RSEvent.Invoke(RSEventData.OnSpeech(spriteKey));


            // The sprite comes from the first config entry with a matching key; for ItemWant it is
            // always replaced by the serialized sprite.
            var sprite = m_Config.speechBubblesArray.FirstOrDefault(a => a.key == spriteKey).sprite;

            if (spriteKey == SpeechBubbleKey.ItemWant)
                sprite = speechBubble_ItemWant;


            speechBubble.UpdateSpeechBubble(sprite, StateArbiter.Priority.Neutral);


            // The old voiced key is converted with HumanUtils.UpdateKey before being played as a
            // spoken animation.
            m_Controllers.faceController.AddSpokenAnimation(HumanUtils.UpdateKey(facialAnimKey));


            m_Controllers.headController.AnimateHead(HeadAnimationKey.Talk);
        }

        public void SaySomething(SpokenFacialAnimationKey inKey, out Action outFaceHandle, SpeechBubbleKey spriteKey, StateArbiter.Priority inPriority = StateArbiter.Priority.Neutral)
        {
            RSEvent.Invoke(RSEventData.OnSpeech(spriteKey));

            var sprite = m_Config.speechBubblesArray.FirstOrDefault(a => a.key == spriteKey).sprite;

            if (spriteKey == SpeechBubbleKey.ItemWant)
                sprite = speechBubble_ItemWant;


            speechBubble.UpdateSpeechBubble(sprite, inPriority);

            // Unlike the other overload, the caller can undo the face animation through
            // outFaceHandle, and the bubble uses the given priority.
            m_Controllers.faceController.AddRevokableSpokenAnimation(inKey, out outFaceHandle);


            m_Controllers.headController.AnimateHead(HeadAnimationKey.Talk);
        }

        public void ForceShutdownMode(bool overrideDisallow = false)
        {

            // overrideDisallow lets callers bypass disallowShutdownMode.
            if (overrideDisallow || !disallowShutdownMode)
            {
                if (!isInShutdownMode)
                {
                    StartShutDown();
                }
            }



        }


        void OnLiveModeChanged(bool inLive)
        {
            if (!inLive)
            {
                // Leaving live mode stops fixed updates and resets the look target, foot weight,
                // session stack, controllers, body, particles, mood events, animator and rig pose.
                m_UpdateContract.TryDeregisterFixedUpdate(this);

                m_InitialLookTargetState.Apply(m_LookTarget);
                heavyFeetState.Reset(FootWeight.Heavy, StateArbiter.Priority.Lowest);
                // The session stack is reset to a null session at Lowest priority.
                m_SessionStack.Reset(null, StateArbiter.Priority.Lowest);
                m_Controllers.ExitLiveMode();
                m_IOBehaviours.body.LeaveLiveMode();
                m_IOBehaviours.particleSystem.StopAll();
                m_MoodEventHandler.Reset();
                ResetAnimator();
                m_IOBehaviours.targetsRig.ResetPose(m_InitialAnimationKeys.armInitialPose, m_InitialAnimationKeys.legInitialPose, true);

            }
            else
            {
                Awaken();
            }
        }

        [ContextMenu("Awaken")]
        void Awaken()
        {
            // Entering live mode registers fixed updates, clears the animator flags and gives the
            // animator a random Offset between 0 and 1. It then wakes the controllers and body and
            // reapplies the grace pose before any starting walk or sleep session is added.
            m_UpdateContract.TryRegisterFixedUpdate(this);
            ResetAnimator();

            if (m_animator)
            {
                m_animator.SetFloat("Offset", UnityEngine.Random.Range(0f, 1f));
            }

            m_Controllers.Awaken();

            m_IOBehaviours.body.EnterLiveMode();
            SetGracePose();

            if (m_InitialAnimationKeys.startingPathNodes.Any()) { StartWalking(); }
            if (m_InitialAnimationKeys.startAsleep) { GoToSleep(); }


        }
        /// <summary>
        /// Clears every animator bool that the sessions set.
        /// </summary>
        void ResetAnimator()
        {
            m_animator.SetBool("isAdjusting", false);
            m_animator.SetBool("isUnconscious", false);
            m_animator.SetBool("isWalking", false);
            m_animator.SetBool("isRunning", false);
            m_animator.SetBool("isRetreating", false);

        }
        /// <summary>
        /// Also clears face animations.
        /// </summary>
        void ResetToIdle()
        {
            ResetAnimator();
            m_Controllers.faceController.ClearAnimations();
        }

        public void SetReactionEnabled(bool inEnabled, int inIndex)
        {
            // Out-of-range indices are ignored.
            if (inIndex >= m_ReactionOverrides.Count() || inIndex < 0) { return; }

            var behaviour = m_ReactionOverrides[inIndex].reaction;

            behaviour.enabled = inEnabled;

            // Timer reactions also start or stop their coroutine.
            if (behaviour is HumanReactionTimer timer)
            {
                timer.EnableCoroutine(inEnabled);
            }
        }
        #endregion
    }
}
