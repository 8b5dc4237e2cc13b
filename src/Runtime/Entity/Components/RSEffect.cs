/*
 * Abstract base for effect components. Subclasses supply four hooks: reset, play, is-playing and
 * immediate kill. The base ties them to the entity lifecycle and to RuleScript actions.
 * Initialization resets the effect. Starting execution or enabling the object may auto-play it,
 * depending on m_AutoPlay. Stopping execution kills and resets it, and disabling kills it. The
 * Unity enable callbacks act only while m_IsExecuting is set. Waiting actions return an enumerator
 * that polls IsPlayingEffect once per step.
 */
using System.Collections;
using BeauUtil;
using RuleScript;
using UnityEngine;

namespace Lorbetor.Scripting
{
    [DisallowMultipleComponent]
    public abstract class RSEffect : RSComponent
    {
        /// <summary>
        /// Checked with &gt;=, so a mode plays at each point whose threshold it meets or passes in
        /// AutoPlayMode's value order.
        /// </summary>
        [SerializeField, Tooltip("If set, the effect will automatically play at a specific event"), AutoEnum]
        private AutoPlayMode m_AutoPlay = AutoPlayMode.None;

        protected abstract void ResetEffect();
        protected abstract void PlayEffect();
        protected abstract bool IsPlayingEffect();
        protected abstract void KillEffectImmediate();

        public override void OnInitialized()
        {
            base.OnInitialized();
            ResetEffect();
        }

        public override void StartExecuting()
        {
            base.StartExecuting();

            // The IsPlaying check keeps an effect that is already running from being restarted.
            if (m_AutoPlay >= AutoPlayMode.OnEntityExecute && !IsPlaying())
            {
                Play();
            }
        }

        public override void StopExecuting()
        {
            // Skipped when IsInvalid() reports true; otherwise the effect is killed before it is
            // reset. Base cleanup runs last, the reverse of StartExecuting.
            if (!IsInvalid())
            {
                StopImmediate();
                ResetEffect();
            }

            base.StopExecuting();
        }

        public override void OnDestroyed()
        {
            base.OnDestroyed();
        }

        protected override void CacheRefs()
        {
            base.CacheRefs();
        }

        #region Process

        protected virtual IEnumerator WaitEffect()
        {
            // Yields once per step until IsPlayingEffect turns false. An effect that is not
            // playing completes the wait at once.
            while (IsPlayingEffect())
            {
                yield return null;
            }
        }

        #endregion // Process

        // Controls

        protected virtual void KillEffect()
        {
            // By default the same as the immediate kill. Subclasses can override it so Stop lets
            // the effect wind down instead.
            KillEffectImmediate();
        }

        private void OnEnable()
        {
            // Unity can enable the object outside execution; this guard keeps auto-play from
            // starting before StartExecuting.
            if (!m_IsExecuting)
                return;

            if (m_AutoPlay >= AutoPlayMode.OnEnable && !IsPlaying())
            {
                Play();
            }
        }

        private void OnDisable()
        {
            if (!m_IsExecuting)
                return;

            StopImmediate();
        }

        #region Queries and Actions
        
        [RSQuery("effect:is-playing", Name = "Env/Effect/Is Playing", Description = "Returns if the effect is currently playing")]
        public bool IsPlaying()
        {
            return IsPlayingEffect();
        }
        
        [RSAction("effect:play", Name = "Env/Effect/Play", Description = "Plays the effect")]
        public void Play()
        {
            PlayEffect();
        }

        [RSAction("effect:play-and-wait", Name = "Env/Effect/Play and Wait", Description = "Plays the effect and waits for it to complete before continuing")]
        public IEnumerator PlayAndWait()
        {
            // The effect starts as soon as the action is called, even if the returned enumerator
            // is never run.
            PlayEffect();
            return WaitEffect();
        }

        [RSAction("effect:wait", Name = "Env/Effect/Wait", Description = "Waits for the effect to complete before continuing")]
        public IEnumerator Wait()
        {
            return WaitEffect();
        }

        [RSAction("effect:stop", Name = "Env/Effect/Stop", Description = "Stops playing the effect, letting the effect clean itself up over time")]
        public void Stop()
        {
            KillEffect();
        }

        [RSAction("effect:stop-immediate", Name = "Env/Effect/Stop Immediately", Description = "Stops playing the effect immediately, and cleans it up now")]
        public void StopImmediate()
        {
            KillEffectImmediate();
        }

        #endregion // Queries and Actions
    }
}
