/*
 * Exposes a human character to RuleScript: script actions drive the face, gaze, head, particles,
 * arms, legs, walking, sleep and item holding of the attached HumanAdultController, and queries
 * read its mood and leg state. While the component is executing, events raised by the controller
 * are turned into global triggers for mood changes, speech and shutdown. Most animation actions
 * add a prioritized state to one of the controller's channel controllers. The keyed variants
 * remember the returned handle or release action under a key entity, so a later call with the same
 * key replaces it and RemoveStatesWithKey drops all of them at once. Particle overrides are kept
 * in a list so StopParticles can undo them together, and every keyed state is cleared when live
 * mode is switched on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Lorbetor.Humans;
using Lorbetor.Penalty;
using RuleScript;
using RuleScript.Data;
using RuleScript.Runtime;
using BeauCast;
using BeauRoutine;
using Lorbetor.Humans.HumanTypes;
using HumanTypes = Lorbetor.Humans.HumanTypes;
using Lorbetor.LorbetorCode.Runtime.Features;
using Lorbetor.Settings;
using UnityEngine;
using UnityEngine.Events;
using ArmAnimationKey = Lorbetor.Humans.HumanTypes.ArmAnimationKey;
using FacialAnimationKey = Lorbetor.Humans.HumanTypes.FacialAnimationKey;
using LegAnimationKey = Lorbetor.Humans.HumanTypes.LegAnimationKey;
using StareKey = Lorbetor.Humans.HumanTypes.StareKey;
using Tuple = System.Tuple;

namespace Lorbetor.Scripting
{
    /// <summary>
    /// Registered with RuleScript under the "human" name. Every action and query reads through
    /// m_HumanController, so nothing here works until CacheRefs has filled it in.
    /// </summary>
    [RSComponent("human")]
    [DisallowMultipleComponent]
    [AddComponentMenu("Scripting/Environment/RS Human")]
    public class RSHuman : RSComponent
    {
        /// <summary>
        /// The human this component drives. CacheRefs fills it, and every action, query and event
        /// hookup in the class goes through it.
        /// </summary>
        [SerializeField] private HumanAdultController m_HumanController;

        /// <summary>
        /// One (particle key, handle) pair for each particle override added by PlayParticles or
        /// StopParticles(key). Both actions append, and neither takes anything out, so playing and
        /// then stopping the same key leaves two entries. Only StopParticles() empties the list,
        /// after removing every recorded state.
        /// </summary>
        private List<Tuple<HeadParticleKey, StateArbiter<HumanParticleSystem.ParticleState>.Handle>>
            m_LiveParticleCallbacks
                = new List<Tuple<HeadParticleKey, StateArbiter<HumanParticleSystem.ParticleState>.Handle>>();

        /// <summary>
        /// Release actions for keyed face states, one per key entity id. Calling the action removes
        /// that face state. The stored action is always invoked before it is replaced or dropped.
        /// </summary>
        private Dictionary<RSEntityId, Action> m_KeyedFaceHandles = new Dictionary<RSEntityId, Action>();

        /// <summary>
        /// At most one gaze handle per key entity id. A new keyed gaze replaces the old one, which
        /// is first removed from the gaze controller.
        /// </summary>
        private Dictionary<RSEntityId, StateArbiter<HumanGazeController.GazeTarget>.Handle> m_KeyedGazeHandles
            = new Dictionary<RSEntityId, StateArbiter<HumanGazeController.GazeTarget>.Handle>();

        /// <summary>
        /// At most one arm handle per key entity id, used by SetArmsWithKey and SetArmsWithKeyTimed
        /// and cleared by RemoveStatesWithKey and ClearAllKeyedStates.
        /// </summary>
        private Dictionary<RSEntityId, StateArbiter<HumanTypes.ArmAnimationKey>.Handle> m_KeyedArmsHandles
            = new Dictionary<RSEntityId, StateArbiter<HumanTypes.ArmAnimationKey>.Handle>();

        /// <summary>
        /// At most one leg handle per key entity id, kept by SetLegsWithKey under the same
        /// replace-then-store rule as the other keyed maps.
        /// </summary>
        private Dictionary<RSEntityId, StateArbiter<HumanTypes.LegAnimationKey>.Handle> m_KeyedLegsHandles
            = new Dictionary<RSEntityId, StateArbiter<HumanTypes.LegAnimationKey>.Handle>();

        /// <summary>
        /// How HoldItem chooses a hand. Left and Right pick that hand directly. Infer searches the
        /// item's parent chain for a hand, and if none is found HoldItem falls back to the nearer
        /// hand by distance.
        /// </summary>
        public enum HandArgument
        {
            Left,
            Right,
            Infer
        }

        #region Base RSComponent Methods

        /// <summary>
        /// Hooks LiveModeChanged as soon as the component wakes, so keyed states are cleared even
        /// when the component is not executing.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            Messenger.Require(this).Register<bool>(Playspace.Message.LiveModeChanged, OnExitLiveMode);
        }

        /// <summary>
        /// Despite its name, this acts only when the flag is true, meaning live mode has just been
        /// switched on. It then drops every keyed state. A switch to false does nothing here;
        /// StartExecuting's own handler stops the particles in that case.
        /// </summary>
        private void OnExitLiveMode(bool inLiveMode)
        {
            if (inLiveMode)
            {
                ClearAllKeyedStates();
            }
        }

        /// <summary>
        /// Removes every keyed arm, gaze and leg state from its controller and calls every face
        /// release action, then empties the four maps. Each map is cleared only after its loop,
        /// because changing a Dictionary while enumerating its Values throws. Particle overrides
        /// are not touched here.
        /// </summary>
        private void ClearAllKeyedStates()
        {
            foreach (var armHandle in m_KeyedArmsHandles.Values)
            {
                m_HumanController.Controllers.armsController.RemoveState(armHandle);
            }

            m_KeyedArmsHandles.Clear();

            foreach (var face in m_KeyedFaceHandles.Values)
            {
                face();
            }

            m_KeyedFaceHandles.Clear();

            foreach (var gazeHandle in m_KeyedGazeHandles.Values)
            {
                m_HumanController.Controllers.gazeController.RemoveState(gazeHandle);
            }

            m_KeyedGazeHandles.Clear();

            foreach (var legHandle in m_KeyedLegsHandles.Values)
            {
                m_HumanController.Controllers.legsController.RemoveState(legHandle);
            }

            m_KeyedLegsHandles.Clear();
        }

        /// <summary>
        /// Read-only access to the driven controller.
        /// </summary>
        public HumanAdultController human => m_HumanController;

        /// <summary>
        /// Hands each controller event to whichever of the three handlers matches its kind:
        /// shutdown with no data, speech with a speech bubble key, or mood change.
        /// </summary>
        private void DispatchEvents(RSEventData inEvent)
        {
            inEvent.Match(
                OnEnterShutdownMode,
                OnSaySomething,
                OnMoodChange
            );
        }

        /// <summary>
        /// Broadcasts this component's entity, which matches the RSEntity parameter type declared
        /// on MoodChanged.
        /// </summary>
        private void OnMoodChange()
        {
            RSSystem.Instance(this).Broadcast(Triggers.MoodChanged, Entity);
        }

        /// <summary>
        /// Forwards the bubble key as the HumanSpeaks argument, so listeners can tell what was
        /// said.
        /// </summary>
        private void OnSaySomething(SpeechBubbleKey saySprite)
        {
            RSSystem.Instance(this).Broadcast(Triggers.HumanSpeaks, saySprite);
        }

        /// <summary>
        /// First raises the ShutdownMode trigger for scripts, then asks the penalty manager to
        /// apply UpsetHuman at infinite strength.
        /// </summary>
        private void OnEnterShutdownMode()
        {
            RSSystem.Instance(this).Broadcast(Triggers.ShutdownMode);
            
            //stop the human from inadvertently triggering penalties after player gets crt broken by setting penaltylevel to max
            Messenger.Root.Broadcast<Action<IPenaltyManager>>(PenaltyManager.Message.UseManager, a => a.InvokePenalty(GlobalPenalty.UpsetHuman, Single.PositiveInfinity));
        }

        /// <summary>
        /// Starts forwarding controller events to the dispatcher and registers a second
        /// LiveModeChanged handler. That handler stops every recorded particle override when live
        /// mode turns off, so overrides do not carry over once live mode ends.
        /// </summary>
        public override void StartExecuting()
        {
            base.StartExecuting();
            m_HumanController.RSEvent.AddListener(DispatchEvents);

            Messenger.Require(this).Register<bool>(Playspace.Message.LiveModeChanged, delegate(bool liveMode)
            {
                if (liveMode == false)
                {
                    StopParticles();
                }
            });
        }

        /// <summary>
        /// Detaches the same dispatcher delegate added in StartExecuting, so controller events stop
        /// producing triggers. The LiveModeChanged registration is left in place.
        /// </summary>
        public override void StopExecuting()
        {
            m_HumanController.RSEvent.RemoveListener(DispatchEvents);
            base.StopExecuting();
        }

        /// <summary>
        /// Fills m_HumanController through RSUtils after the base references are cached. Everything
        /// else in the class assumes it is set.
        /// </summary>
        protected override void CacheRefs()
        {
            base.CacheRefs();
            RSUtils.CacheComponentRef(this, ref m_HumanController);
        }

        /// <summary>
        /// Reports the face controller's current expression as the human's mood.
        /// </summary>
        [RSQuery("Human:current-mood", Name = "Env/Human/Current Mood",
            Description = "Returns the mood of the given human")]
        private HumanTypes.FacialAnimationKey CurrentExpression()
        {
            return m_HumanController.Controllers.faceController.currentExpression;
        }

        /// <summary>
        /// Reports the legs controller's current state as a LegAnimationKey.
        /// </summary>
        [RSQuery("Human:leg-state", Name = "Env/Human/Leg State",
            Description = "Returns the leg state of the human")]
        private HumanTypes.LegAnimationKey CurrentLegState()
        {
            return m_HumanController.Controllers.legsController.currentState;
        }

        /// <summary>
        /// Trigger ids raised by the event handlers above. All three are Global. MoodChanged
        /// carries the human's RSEntity, HumanSpeaks carries a SpeechBubbleKey, and ShutdownMode
        /// carries no argument.
        /// </summary>
        public static class Triggers
        {
            [RSTrigger("human:mood-changed", Name = "Env/Human/Mood Changed", Global = true,
                ParameterType = typeof(RSEntity), Description = "Broadcasts when a human's mood has changed")]
            public static readonly RSTriggerId MoodChanged;

            [RSTrigger("human:speaks", Name = "Env/Human/Human Speaks", Global = true,
                ParameterType = typeof(SpeechBubbleKey),
                Description = "Broadcasts whenever a human speaks")]
            public static readonly RSTriggerId HumanSpeaks;

            [RSTrigger("human:shutdown-mode", Name = "Env/Human/Shutdown Mode", Global = true,
                Description = "Broadcast when a human enters shutdown mode.")]
            public static readonly RSTriggerId ShutdownMode;
        }

        #endregion

        #region LiveMethods

        /// <summary>
        /// Suspends the calling script until two checks are true on the same frame: the gaze
        /// target's transform is the given entity's transform, and the gaze controller reports the
        /// rig's head position in range. If the human never looks there, the routine never
        /// finishes.
        /// </summary>
        [RSAction("human:Wait-Looking-At", Name = "Env/Human/Wait/Experimental/Looking At")]
        public IEnumerator WaitTillLookingAt([RSParameter("Target")] RSEntity inTarget)
        {
            yield return Routine.WaitCondition(() =>
                m_HumanController.Controllers.gazeController.currentTarget.target == inTarget.transform &&
                m_HumanController.Controllers.gazeController.InRange(m_HumanController.IOBehaviours.targetsRig
                    .headPosition));
        }

        /// <summary>
        /// Static and unrelated to the human: it waits on an RSBool component found on the given
        /// entity. If the entity has none, it logs an error and the routine ends at once, so the
        /// script continues without waiting.
        /// </summary>
        [RSAction("human:Wait-Till-True", Name = "Time/Wait Until True")]
        public static IEnumerator WaitTillBoolIsTrue([RSParameter("Bool")] RSEntity inEntity)
        {
            var boolToggle = inEntity.GetRSComponent<RSBool>();
            if (boolToggle)
            {
                // Polls the RSBool's CurrentValue every time the routine is updated until it
                // yields true.
                yield return Routine.WaitCondition(boolToggle.CurrentValue);
            }
            else
            {
                Debug.LogError("[RSHuman] Component does not have RSBool attached");
            }
        }

        #endregion

        #region Face Methods

        /// <summary>
        /// Sets the face through the controller's RSSetFace with no duration. How long the face is
        /// held is decided by the controller.
        /// </summary>
        [RSAction("human:legacy-set-face", Name = "Env/Human/Face/Set Face")]
        public void SetFace([RSParameter("Face")] FacialAnimationKey inFace)
        {
            m_HumanController.RSSetFace(inFace);
        }

        /// <summary>
        /// Timed overload. It takes a static face key and defaults to one second when the script
        /// leaves the duration unset.
        /// </summary>
        [RSAction("human:legacy-set-face-timed", Name = "Env/Human/Face/Set Face Timed")]
        public void SetFace([RSParameter("Face")] StaticFacialAnimationKey inFace,
            [RSParameter("Duration")] float inDuration = 1f)
        {
            m_HumanController.RSSetFace(inFace, inDuration);
        }

        /// <summary>
        /// Clears the face controller's animations outright. This includes keyed faces, whose
        /// release actions stay stored in m_KeyedFaceHandles.
        /// </summary>
        [RSAction("human:legacy-reset-face", Name = "Env/Human/Face/Reset Face")]
        public void ResetFace()
        {
            m_HumanController.Controllers.faceController.ClearAnimations();
        }

        #endregion

        #region Speech Methods

        /// <summary>
        /// Legacy speech: plays a voiced expression together with a speech bubble, without keeping
        /// any handle to undo it.
        /// </summary>
        [RSAction("human:legacy-say-something", Name = "Env/Human/Speech/Say Something")]
        public void SaySomething(
            [RSParameter("Expression")] OldVoicedFacialAnimationKey inSayAnimation,
            [RSParameter("Sprite")] SpeechBubbleKey inSaySprite)
        {
            m_HumanController.SaySomething(inSayAnimation, inSaySprite);
        }

        /// <summary>
        /// Speaks and keeps the returned release action under the key. The new face is started
        /// before the old one is released, so this key's face never lapses in between. Example:
        /// calling twice with key K releases the first face during the second call and stores only
        /// the second release action.
        /// </summary>
        [RSAction("human:speak-with-key", Name = "Env/Human/Speech/Say Something With Key")]
        public void SpeakWithKey(
            [RSParameter("Expression")] SpokenFacialAnimationKey inFaceKey,
            [RSParameter("Sprite")] SpeechBubbleKey inSaySprite,
            [RSParameter("key")] RSEntity inHandleKey)
        {
            // removeFace comes out of the controller's SaySomething. Calling it later is the only
            // way this class undoes this face.
            m_HumanController.SaySomething(inFaceKey, out var removeFace, inSaySprite);

            if (m_KeyedFaceHandles.TryGetValue(inHandleKey.Id, out var handle))
            {
                handle();
            }

            m_KeyedFaceHandles[inHandleKey.Id] = removeFace;
        }

        /// <summary>
        /// Adds a static face at the rulescriptFace priority and keeps its release action under the
        /// key. As in SpeakWithKey, the new face goes in before the previous face for this key is
        /// released.
        /// </summary>
        [RSAction("human:set-face-with-key", Name = "Env/Human/Face/Set Face With Key")]
        public void SetFaceWithKey([RSParameter("Expression")] StaticFacialAnimationKey inFaceKey,
            [RSParameter("key")] RSEntity inHandleKey)
        {
            m_HumanController.Controllers.faceController.AddStaticAnimation(inFaceKey, out var faceReleased,
                m_HumanController.config.priorities.rulescriptFace);

            if (m_KeyedFaceHandles.TryGetValue(inHandleKey.Id, out var handle))
            {
                handle();
            }

            m_KeyedFaceHandles[inHandleKey.Id] = faceReleased;
        }

        #endregion

        #region Gazing Methods

        /// <summary>
        /// Looks at a stare target indefinitely with no distance limit, at the rulescriptGaze
        /// priority. No handle is kept, so only ResetGaze clears it.
        /// </summary>
        [RSAction("human:legacy-look-at", Name = "Env/Human/Gaze/Look At")]
        public void LookAt([RSParameter("Target")] StareKey inTarget)
        {
            m_HumanController.Controllers.gazeController.AddIndefiniteState(inTarget, float.PositiveInfinity,
                m_HumanController.config.priorities.rulescriptGaze);
        }

        /// <summary>
        /// Same as LookAt but with a caller-given maximum distance. What the limit does is up to
        /// the gaze controller.
        /// </summary>
        [RSAction("human:legacy-look-at-with-maxdistance", Name = "Env/Human/Gaze/Look At With Max Distance")]
        public void LookAtWithDistance(
            [RSParameter("Target")] StareKey inTarget,
            [RSParameter("MaxDistance")] float inMaxDistance)
        {
            m_HumanController.Controllers.gazeController.AddIndefiniteState(inTarget, inMaxDistance,
                m_HumanController.config.priorities.rulescriptGaze);
        }

        /// <summary>
        /// Looks at the target for inDuration with no distance limit, using the controller's
        /// temporary-state overload.
        /// </summary>
        [RSAction("human:legacy-timed-look-at", Name = "Env/Human/Gaze/Look At Timed")]
        public void LookAt(
            [RSParameter("Target")] StareKey inTarget,
            [RSParameter("Duration")] float inDuration)
        {
            m_HumanController.Controllers.gazeController.AddTemporaryState(inTarget, float.PositiveInfinity,
                inDuration, m_HumanController.config.priorities.rulescriptGaze);
        }

        /// <summary>
        /// Timed look with both a duration and a maximum distance. Note the argument order:
        /// distance comes before duration in the controller call.
        /// </summary>
        [RSAction("human:legacy-timed-look-at-distance", Name = "Env/Human/Gaze/Look At Timed With MaxDistance")]
        public void LookAt(
            [RSParameter("Target")] StareKey inTarget,
            [RSParameter("Duration")] float inDuration,
            [RSParameter("MaxDistance")] float inMaxDistance)
        {
            m_HumanController.Controllers.gazeController.AddTemporaryState(inTarget, inMaxDistance, inDuration,
                m_HumanController.config.priorities.rulescriptGaze);
        }

        /// <summary>
        /// The parameter is declared NotNull, yet a null entity is still checked here. It is logged
        /// through the script context's logger, if one exists, and nothing else happens.
        /// </summary>
        [RSAction("human:legacy-look-at-entity", Name = "Env/Human/Gaze/Look At Entity")]
        public void LookAtEntity(
            IScriptContext inContext,
            [RSParameter("Target Entity", NotNull = true)]
            RSEntity inEntity)
        {
            if (inEntity == null)
            {
                inContext?.Logger?.Error("Human {0} cannot stare at null target", this);
                return;
            }

            // Uses the entity's cached transform, so the gaze follows the entity as it moves
            // rather than a fixed point.
            m_HumanController.Controllers.gazeController.AddIndefiniteState(inEntity.CachedTransform,
                float.PositiveInfinity, m_HumanController.config.priorities.rulescriptGaze);
        }

        /// <summary>
        /// Clears all gaze animations, including keyed ones. Their handles remain in
        /// m_KeyedGazeHandles and are passed to RemoveState later.
        /// </summary>
        [RSAction("human:legacy-gaze-reset", Name = "Env/Human/Gaze/Reset")]
        public void ResetGaze()
        {
            m_HumanController.Controllers.gazeController.ClearAnimations();
        }

        /// <summary>
        /// Keyed gaze at a stare target. Distance defaults to infinity. The new state is added
        /// first and then any earlier handle for the same key is removed, so the key always maps to
        /// the most recent gaze.
        /// </summary>
        [RSAction("human:legacy-look-at-with-key", Name = "Env/Human/Gaze/Look At With Key")]
        public void AddGazeWithKey(
            [RSParameter("Target")] StareKey inStareKey,
            [RSParameter("Key")] RSEntity inHandleKey,
            [RSParameter("Distance")] float inDistance = Single.PositiveInfinity)
        {
            var lookPriority = m_HumanController.config.priorities.rulescriptGaze;
            
            m_HumanController.Controllers.gazeController.AddTemporaryState(inStareKey, inDistance, out var handle,
                lookPriority);
            if (m_KeyedGazeHandles.TryGetValue(inHandleKey.Id, out var oldHandle))
            {
                m_HumanController.Controllers.gazeController.RemoveState(oldHandle);
            }

            m_KeyedGazeHandles[inHandleKey.Id] = handle;
        }


        /// <summary>
        /// Keyed gaze at an entity's transform, with the same replace order as the stare-key
        /// overload. A null target entity is not checked here.
        /// </summary>
        [RSAction("human:legacy-look-at-entity-with-key", Name = "Env/Human/Gaze/Look At Entity With Key")]
        public void AddGazeWithKey(
            [RSParameter("Target")] RSEntity inTarget,
            [RSParameter("Key")] RSEntity inHandleKey,
            [RSParameter("Distance")] float inDistance = Single.PositiveInfinity)
        {
            var lookPriority = m_HumanController.config.priorities.rulescriptGaze;
            m_HumanController.Controllers.gazeController.AddTemporaryState(inTarget.CachedTransform, inDistance,
                out var handle, lookPriority);
            if (m_KeyedGazeHandles.TryGetValue(inHandleKey.Id, out var oldHandle))
            {
                m_HumanController.Controllers.gazeController.RemoveState(oldHandle);
            }

            m_KeyedGazeHandles[inHandleKey.Id] = handle;
        }

        #endregion

        #region Head Methods

        /// <summary>
        /// Passes the impulse vector straight to the controller. Its units and space are whatever
        /// ApplyHeadImpulse expects.
        /// </summary>
        [RSAction("human:legacy-add-head-impulse", Name = "Env/Human/Head/Add Head Impulse")]
        public void AddHeadImpulse([RSParameter("Head Impulse")] Vector3 inImpulse)
        {
            m_HumanController.ApplyHeadImpulse(inImpulse);
        }

        /// <summary>
        /// Triggers a one-off head animation through the head controller. No handle is kept.
        /// </summary>
        [RSAction("human:legacy-animate-head", Name = "Env/Human/Head/Animate Head")]
        public void AnimateHead([RSParameter("Animate Head")] HumanTypes.HeadAnimationKey inHeadAnimation)
        {
            m_HumanController.Controllers.headController.AnimateHead(inHeadAnimation);
        }

        /// <summary>
        /// Forces the keyed particle system into Playing as a temporary state and records the
        /// handle, so StopParticles() can later remove it.
        /// </summary>
        [RSAction("human:legacy-particles-play-particles", Name = "Env/Human/Particles/Play Particles")]
        public void PlayParticles(
            [RSParameter("Particles Key")] HumanTypes.HeadParticleKey inParticles)
        {
            m_HumanController.IOBehaviours.particleSystem.state[inParticles]
                .AddTemporaryState(HumanParticleSystem.ParticleState.Playing, out var handle);
            m_LiveParticleCallbacks.Add(Tuple.Create(inParticles, handle));
        }

        /// <summary>
        /// Forces NotPlaying as another recorded override instead of removing the Playing one. A
        /// later StopParticles() removes both, which lets the particle state fall back to whatever
        /// rules it without these overrides.
        /// </summary>
        [RSAction("human:legacy-particles-stop-these-particles", Name = "Env/Human/Particles/Stop These Particles")]
        public void StopParticles(
            [RSParameter("Particles Key")] HumanTypes.HeadParticleKey inParticles)
        {
            m_HumanController.IOBehaviours.particleSystem.state[inParticles]
                .AddTemporaryState(HumanParticleSystem.ParticleState.NotPlaying, out var handle);
            m_LiveParticleCallbacks.Add(Tuple.Create(inParticles, handle));
        }

        /// <summary>
        /// Removes every recorded particle override, in the order they were added, then empties the
        /// list. Each pair's key selects which particle state arbiter gets its handle back. Also
        /// called when live mode turns off.
        /// </summary>
        [RSAction("human:legacy-particles-stop-particles", Name = "Env/Human/Particles/Stop Particles")]
        public void StopParticles()
        {
            m_LiveParticleCallbacks.ForEach(key_handle =>
                m_HumanController.IOBehaviours.particleSystem.state[key_handle.Item1].RemoveState(key_handle.Item2));
            m_LiveParticleCallbacks.Clear();
        }

        #endregion

        #region Arms methods

        /// <summary>
        /// Indefinite arm state at the rulescriptArms priority with no handle kept. Only
        /// ResetArmStates clears it.
        /// </summary>
        [RSAction("human:legacy-update-arm-state", Name = "Env/Human/Arms/Set Arm State")]
        public void SetArmStates([RSParameter("Arm State")] ArmAnimationKey inArmState)
        {
            var armsPriority = m_HumanController.config.priorities.rulescriptArms;

            m_HumanController.Controllers.armsController.AddIndefiniteState(inArmState, armsPriority);
        }

        /// <summary>
        /// Arm state that lasts inDuration, at the same priority as the untimed overload.
        /// </summary>
        [RSAction("human:legacy-timed-arm-state", Name = "Env/Human/Arms/Set Arm State Timed")]
        public void SetArmStates(
            [RSParameter("Arm State")] ArmAnimationKey inArmState,
            [RSParameter("Duration")] float inDuration)
        {
            var armsPriority = m_HumanController.config.priorities.rulescriptArms;

            m_HumanController.Controllers.armsController.AddTemporaryState(inArmState, inDuration, armsPriority);
        }

        /// <summary>
        /// Clears all arm animations, including keyed ones, whose handles stay stored in
        /// m_KeyedArmsHandles.
        /// </summary>
        [RSAction("human:legacy-reset-arm-state", Name = "Env/Human/Arms/Reset Arm State")]
        public void ResetArmStates()
        {
            m_HumanController.Controllers.armsController.ClearAnimations();
        }

        #endregion

        #region Leg Methods

        /// <summary>
        /// Indefinite leg state at the rulescriptLegs priority, with no handle kept.
        /// </summary>
        [RSAction("human:legacy-update-leg-state", Name = "Env/Human/Legs/Set Leg State")]
        public void SetLegStates([RSParameter("Leg State")] LegAnimationKey inLegState)
        {
            var legsPriority = m_HumanController.config.priorities.rulescriptLegs;

            m_HumanController.Controllers.legsController.AddIndefiniteState(inLegState, legsPriority);
        }

        /// <summary>
        /// Leg state that lasts inDuration at the same priority.
        /// </summary>
        [RSAction("human:legacy-update-Timed-leg-state", Name = "Env/Human/Legs/Set Leg State Time")]
        public void SetLegStates(
            [RSParameter("Leg State")] LegAnimationKey inLegState,
            [RSParameter("Duration")] float inDuration)
        {
            var legsPriority = m_HumanController.config.priorities.rulescriptLegs;
            m_HumanController.Controllers.legsController.AddTemporaryState(inLegState, inDuration, legsPriority);
        }

        /// <summary>
        /// Clears all leg animations, keyed or not.
        /// </summary>
        [RSAction("human:legacy-reset-leg-state", Name = "Env/Human/Legs/Reset Leg State")]
        public void ResetLegStates()
        {
            m_HumanController.Controllers.legsController.ClearAnimations();
        }

        #endregion

        #region Indefinite Keyed Behaviours

        /// <summary>
        /// Keyed arm state. It is added before any earlier state for the same key is removed, and
        /// the new handle then replaces the old one in the map.
        /// </summary>
        [RSAction("human:legacy-update-arm-state-with-key", Name = "Env/Human/Arms/Set Arm State With Key")]
        public void SetArmsWithKey(
            [RSParameter("State")] ArmAnimationKey inArmKey,
            [RSParameter("Key")] RSEntity inHandleKey)
        {
            var armsPriority = m_HumanController.config.priorities.rulescriptArms;

            m_HumanController.Controllers.armsController.AddTemporaryState(inArmKey, out var handle, armsPriority);
            if (m_KeyedArmsHandles.TryGetValue(inHandleKey.Id, out var armhandle))
            {
                m_HumanController.Controllers.armsController.RemoveState(armhandle);
            }

            m_KeyedArmsHandles[inHandleKey.Id] = handle;
        }

        /// <summary>
        /// Like SetArmsWithKey, but a delayed routine on this component also removes the new state
        /// after inDuration. The map entry for the key is left as it is when that happens.
        /// </summary>
        [RSAction("human:legacy-update-arm-state-with-key-timed", Name = "Env/Human/Arms/Set Arm Timed State With Key")]
        public void SetArmsWithKeyTimed(
            [RSParameter("State")] ArmAnimationKey inArmKey,
            [RSParameter("Key")] RSEntity inHandleKey,
            [RSParameter("Duration")] float inDuration)
        {
            var armsPriority = m_HumanController.config.priorities.rulescriptArms;
            m_HumanController.Controllers.armsController.AddTemporaryState(inArmKey, out var handle, armsPriority);
            // The lambda captures this call's handle, so the delay removes this state even if the
            // key has since been given a newer one.
            Routine.Start(this,
                Routine.Delay(() => m_HumanController.Controllers.armsController.RemoveState(handle), inDuration));

            if (m_KeyedArmsHandles.TryGetValue(inHandleKey.Id, out var armhandle))
            {
                m_HumanController.Controllers.armsController.RemoveState(armhandle);
            }

            m_KeyedArmsHandles[inHandleKey.Id] = handle;
        }

        /// <summary>
        /// Keyed leg state with the same add-then-replace order as the arm version.
        /// </summary>
        [RSAction("human:legacy-update-leg-state-with-key", Name = "Env/Human/Legs/Set Leg State With Key")]
        public void SetLegsWithKey(
            [RSParameter("State")] LegAnimationKey inLegKey,
            [RSParameter("Key")] RSEntity inHandleKey)
        {
            m_HumanController.Controllers.legsController.AddTemporaryState(inLegKey, out var handle,
                m_HumanController.config.priorities.rulescriptLegs);

            if (m_KeyedLegsHandles.TryGetValue(inHandleKey.Id, out var legsHandle))
            {
                m_HumanController.Controllers.legsController.RemoveState(legsHandle);
            }

            m_KeyedLegsHandles[inHandleKey.Id] = handle;
        }

        /// <summary>
        /// Removes everything held under one key entity: the leg, arm and gaze states from their
        /// controllers, and the face through its release action. Dictionary.Remove on a missing id
        /// does nothing, so a key with no states, or with states on only some channels, needs no
        /// special handling.
        /// </summary>
        [RSAction("human:remove-key", Name = "Env/Human/Remove States With Key")]
        public void RemoveStatesWithKey(
            RSEntity inHandleKey)
        {
            RSEntityId entityKey = inHandleKey.Id;

            if (m_KeyedLegsHandles.TryGetValue(entityKey, out var legsHandle))
            {
                m_HumanController.Controllers.legsController.RemoveState(legsHandle);
            }

            m_KeyedLegsHandles.Remove(entityKey);

            if (m_KeyedArmsHandles.TryGetValue(entityKey, out var armsHandle))
            {
                m_HumanController.Controllers.armsController.RemoveState(armsHandle);
            }

            m_KeyedArmsHandles.Remove(entityKey);

            if (m_KeyedGazeHandles.TryGetValue(entityKey, out var gazeHandle))
            {
                m_HumanController.Controllers.gazeController.RemoveState(gazeHandle);
            }

            m_KeyedGazeHandles.Remove(entityKey);

            if (m_KeyedFaceHandles.TryGetValue(entityKey, out var faceRelease))
            {
                faceRelease();
            }

            m_KeyedFaceHandles.Remove(entityKey);
        }

        #endregion

        #region Non Animation Methods

        /// <summary>
        /// Delegates to the controller's Knockout. No state is kept here.
        /// </summary>
        [RSAction("human:legacy-knock-out", Name = "Env/Human/Knock Out")]
        public void KnockOut()
        {
            m_HumanController.Knockout();
        }

        #endregion

        #region Set Reaction Methods

        /// <summary>
        /// Only logs a warning that the action is legacy. It does not change how the human reacts.
        /// </summary>
        [RSAction("human:legacy-set-intrigue-react", Name = "Env/Human/Reactions/Set Intrigue Reaction")]
        public void SetIntriguedReaction([RSParameter("Get Intrigued?")] bool inbGetIntrigued)
        {
            Debug.LogWarning(
                $"[{GetType()}] Useing legacy action (SetIntriguedReaction). Instead disable the reaction on the human.");
        }

        /// <summary>
        /// Inverts the script's flag: reacting to the robot means the gaze controller does not
        /// ignore it.
        /// </summary>
        [RSAction("human:legacy-set-robot-react", Name = "Env/Human/Reactions/Set Robot Reaction")]
        public void SetRobotReaction([RSParameter("React To Robot?")] bool inDoReact)
        {
            m_HumanController.Controllers.gazeController.SetIgnoreRobot(!inDoReact);
        }


        [RSAction("human:test-list", Name = "Env/Human/Test/List Argument")]
        public void ListArgument([RSParameter("Args?")] int inArgs)
        {
            return;
        }

        /// <summary>
        /// Ignored entirely while the human is in shutdown mode or unconscious. Otherwise, true
        /// starts walking and false stops it.
        /// </summary>
        [RSAction("human:legacy-set-is-pathing", Name = "Env/Human/Set Pathing")]
        public void SetPathing([RSParameter("Currently Pathing?")] bool inbPathing)
        {
            if (!m_HumanController.isInShutdownMode && !m_HumanController.isUnconscious)
            {
                if (inbPathing)
                {
                    m_HumanController.StartWalking();
                }
                else
                {
                    m_HumanController.StopWalking();
                }
            }
        }

        /// <summary>
        /// True puts the human to sleep and false wakes it. Unlike SetPathing, this is not blocked
        /// by shutdown mode or unconsciousness.
        /// </summary>
        [RSAction("human:legacy-set-is-limp", Name = "Env/Human/Set Limp")]
        public void SetLimp([RSParameter("Currently Limp?")] bool inbLimp)
        {
            if (inbLimp)
            {
                m_HumanController.GoToSleep();
            }
            else
            {
                m_HumanController.StopSleeping();
            }
        }

        /// <summary>
        /// Passes the ignore flag through, so the controller can force shutdown even where it is
        /// otherwise disallowed.
        /// </summary>
        [RSAction("human:legacy-force-shutdown-mode", Name = "Env/Human/Force Shutdown Mode")]
        public void ForceShutdownMode([RSParameter("Ignore Disallow?")] bool inIgnore)
        {
            m_HumanController.ForceShutdownMode(inIgnore);
        }

        #region Reaction Methods

        /// <summary>
        /// Turns one override reaction on or off by index. The range of valid indices is defined by
        /// the controller.
        /// </summary>
        [RSAction("human:set override reaction enabled", Name = "Env/Human/Set Override Reaction Enabled")]
        public void SetOverrideReactionEnabled(
            [RSParameter("Enabled")] bool inEnabled,
            [RSParameter("Override Index")] int inIndex)
        {
            m_HumanController.SetReactionEnabled(inEnabled, inIndex);
        }

        #endregion

        #region Mood Methods

        /// <summary>
        /// Sets the mood value directly through the mood controller's handler. The value is passed
        /// on as given, without clamping.
        /// </summary>
        [RSAction("human:legacy-set-mood-treshold", Name = "Env/Human/Set Mood Value")]
        public void SetMoodThreshold([RSParameter("New Value")] float inAmount)
        {
            m_HumanController.Controllers.moodController.handler.setMood(inAmount);
        }

        #endregion

        #region Holding Methods

        /// <summary>
        /// Gives an item to one of the hands. It attaches a HumanHoldableItem component to the item
        /// if it has none and validates it before handing it over.
        /// </summary>
        [RSAction("human:legacy-set-hold-item", Name = "Env/Human/Hands and Holding/Activate and Hold Item")]
        public void HoldItem([RSParameter("Item")] RSEntity inItem,
            [RSParameter("Hand")] HandArgument inSide)
        {
            HumanHand hand = null;

            switch (inSide)
            {
                case HandArgument.Left:
                    hand = m_HumanController.IOBehaviours.body.hands.left;
                    break;
                case HandArgument.Right:
                    hand = m_HumanController.IOBehaviours.body.hands.right;
                    break;
                case HandArgument.Infer:
                    // Inference starts from the item's parent and walks up the hierarchy. It stops
                    // at the first ancestor that is a hand transform, or at the root.
                    Transform t = inItem.transform.parent;

                    var rightHand = m_HumanController.IOBehaviours.body.hands.right.transform;
                    var leftHand = m_HumanController.IOBehaviours.body.hands.left.transform;

                    while (hand == null && t != null)
                    {
                        if (t == rightHand)
                        {
                            hand = m_HumanController.IOBehaviours.body.hands.right;
                        }

                        if (t == leftHand)
                        {
                            hand = m_HumanController.IOBehaviours.body.hands.left;
                        }

                        t = t.parent;
                    }

                    break;
            }

            // Used when inference finds no hand. The nearer hand by world distance is chosen: with
            // dl 0.3 and dr 0.5 the left hand is used, and a tie goes to the right hand.
            if (hand == null)
            {
                var dl = Vector3.Distance(
                    m_HumanController.IOBehaviours.body.hands.left.transform.position,
                    inItem.transform.position
                );
                var dr = Vector3.Distance(
                    m_HumanController.IOBehaviours.body.hands.right.transform.position,
                    inItem.transform.position
                );

                hand = dl < dr ? m_HumanController.IOBehaviours.body.hands.left : m_HumanController.IOBehaviours.body.hands.right;
            }

            if (hand != null)
            {
                // Reuses an existing holdable component, so calling this again on the same item
                // does not stack components.
                var holdableItem = inItem.GetComponent<HumanHoldableItem>();
                if (holdableItem == null)
                {
                    holdableItem = inItem.gameObject.AddComponent<HumanHoldableItem>();
                }
                holdableItem.Validate();
                hand.HoldItem(holdableItem);
            }
        }

        #endregion

        #endregion
    }
}
