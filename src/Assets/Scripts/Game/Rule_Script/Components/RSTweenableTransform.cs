/*
 * Lets rule scripts move, rotate and scale an entity's transform, either at once or over time.
 * Each channel owns one Routine handle. A tween action replaces whatever that handle held, and a
 * set, reset or stop action stops it, so at most one tween runs per channel. Position and rotation
 * are written through UpdatePosition and UpdateRotation, which use the cached Rigidbody when there
 * is one and the transform otherwise. Scale always writes localScale. Tween actions return the
 * routine's wait enumerator when asked to wait, and null otherwise so the script continues at
 * once.
 */
using System.Collections;
using BeauRoutine;
using BeauUtil;
using RuleScript;
using RuleScript.Runtime;
using UnityEngine;

namespace Lorbetor.Scripting
{
    [DisallowMultipleComponent, AddComponentMenu("Scripting/Environment/RS Tweenable Transform")]
    [RSComponent("tweenable-transform")]
    public sealed class RSTweenableTransform : RSComponent
    {
        /// <summary>
        /// Filled by CacheRefs and hidden in the inspector. When present, position and rotation go
        /// through MovePosition and MoveRotation instead of direct transform writes.
        /// </summary>
        [SerializeField, HideInEditor] private Rigidbody m_Rigidbody = null;

        private Routine m_PositionTween;
        private Routine m_RotationTween;
        private Routine m_ScaleTween;

        /// <summary>
        /// Callback for position tweens and for SetPosition. The value is a world-space position in
        /// both branches.
        /// </summary>
        private void UpdatePosition(Vector3 inPosition)
        {
            if (m_Rigidbody)
            {
                m_Rigidbody.MovePosition(inPosition);
            }
            else
            {
                Entity.CachedTransform.position = inPosition;
            }
        }

        /// <summary>
        /// Takes Euler angles in degrees, matching the vector interpolation used by rotation
        /// tweens. It converts them to a quaternion only on the Rigidbody path.
        /// </summary>
        private void UpdateRotation(Vector3 inRotation)
        {
            if (m_Rigidbody)
            {
                m_Rigidbody.MoveRotation(Quaternion.Euler(inRotation));
            }
            else
            {
                Entity.CachedTransform.eulerAngles = inRotation;
            }
        }

        private void UpdateScale(Vector3 inScale)
        {
            Entity.CachedTransform.localScale = inScale;
        }

        #region Lifecycle

        public override void OnInitialized()
        {
            base.OnInitialized();
        }

        public override void StartExecuting()
        {
            base.StartExecuting();
        }

        /// <summary>
        /// Tweens are stopped before the base call so that no routine keeps writing to the
        /// transform after execution ends.
        /// </summary>
        public override void StopExecuting()
        {
            StopAllTweens();
            base.StopExecuting();
        }

        public override void OnDestroyed()
        {
            base.OnDestroyed();
        }

        protected override void CacheRefs()
        {
            base.CacheRefs();

            // Looks up the Rigidbody for m_Rigidbody. Without one, position and rotation fall back
            // to direct transform writes.
            RSUtils.CacheComponentRef(this, ref m_Rigidbody);
        }

        #endregion // Lifecycle

        #region General

        [RSQuery("tweenable-transform:is-tweening-position", Name = "Transform/Tweens/Is Tweening Position", Description = "Returns if the tweenable transform is tweening position")]
        public bool IsTweeningPosition()
        {
            // Relies on the Routine handle's conversion to bool, which tells whether the handle
            // still refers to a live routine.
            return m_PositionTween;
        }

        [RSQuery("tweenable-transform:is-tweening-scale", Name = "Transform/Tweens/Is Tweening Scale", Description = "Returns if the tweenable transform is tweening scale")]
        public bool IsTweeningScale()
        {
            return m_ScaleTween;
        }

        [RSQuery("tweenable-transform:is-tweening-rotation", Name = "Transform/Tweens/Is Tweening Rotation", Description = "Returns if the tweenable transform is tweening rotation")]
        public bool IsTweeningRotation()
        {
            return m_RotationTween;
        }

        [RSAction("tweenable-transform:stop-all-tweens", Name = "Transform/Tweens/Stop All Tweens", Description = "Stops all tweens on the transform")]
        public void StopAllTweens()
        {
            m_PositionTween.Stop();
            m_RotationTween.Stop();
            m_ScaleTween.Stop();
        }

        [RSAction("tweenable-transform:reset-all", Name = "Transform/Tweens/Reset All", Description = "Resets the transform's position, scale, and rotation to their initial value")]
        public void ResetAll()
        {
            StopAllTweens();
            // The reset actions restore local values from CachedTransformReset, whereas the
            // position and rotation tweens and Set actions work in world space. For a parented
            // entity these spaces differ.
            Entity.CachedTransformReset.Apply(Entity.CachedTransform, TransformProperties.AllLocal);
        }

        [RSAction("tweenable-transform:reset-position", Name = "Transform/Tweens/Position/Reset", Description = "Resets the transform's position to its initial value")]
        public void ResetPosition()
        {
            m_PositionTween.Stop();
            // Writes localPosition directly, bypassing the Rigidbody even when one is cached.
            Entity.CachedTransform.localPosition = Entity.CachedTransformReset.Position;
        }

        [RSAction("tweenable-transform:reset-rotation", Name = "Transform/Tweens/Rotation/Reset", Description = "Resets the transform's rotation to its initial value")]
        public void ResetRotation()
        {
            m_RotationTween.Stop();
            Entity.CachedTransform.localRotation = Entity.CachedTransformReset.Rotation;
        }

        [RSAction("tweenable-transform:reset-scale", Name = "Transform/Tweens/Scale/Reset", Description = "Resets the transform's scale to its initial value")]
        public void ResetScale()
        {
            m_ScaleTween.Stop();
            Entity.CachedTransform.localScale = Entity.CachedTransformReset.Scale;
        }

        #endregion // General

        #region Position

        [RSAction("tweenable-transform:tween-position", Name = "Transform/Tweens/Position/Tween To", Description = "Tweens the transform's position to the given position")]
        public IEnumerator TweenPosition([RSParameter("Target Position")] Vector3 inTarget, [RSParameter("Duration")] float inDuration = 1f, [RSParameter("Easing Function")] Curve inEase = default, [RSParameter("Wait To Complete")] bool inbWaitToComplete = true)
        {
            // A zero or negative duration jumps straight to the target and returns null, so the
            // script never waits.
            if (inDuration <= 0)
            {
                SetPosition(inTarget);
                return null;
            }

            // Starts from the current world position and replaces any running position tween. The
            // easing curve shapes progress, and SetPhase runs the updates in the entity's update
            // phase.
            m_PositionTween.Replace(this, Tween.Vector(Entity.CachedTransform.position, inTarget, UpdatePosition, inDuration).Ease(inEase)).SetPhase(Entity.UpdatePhase);
            if (inbWaitToComplete)
            {
                return m_PositionTween.Wait();
            }
            return null;
        }

        [RSAction("tweenable-transform:tween-position-to-entity", Name = "Transform/Tweens/Position/Tween To Entity", Description = "Tweens the transform's position to the position of the given entity")]
        public IEnumerator TweenPositionToEntity(IScriptContext inContext, [RSParameter("Target Entity", NotNull = true)] RSEntity inTarget, [RSParameter("Duration")] float inDuration = 1f, [RSParameter("Easing Function")] Curve inEase = default, [RSParameter("Wait To Complete")] bool inbWaitToComplete = true)
        {
            if (!inTarget)
            {
                // The logger call tolerates a missing context or logger. The action then does
                // nothing.
                inContext?.Logger?.Error("Missing entity target");
                return null;
            }
            // The target's position is sampled once here. The tween ends where the entity was at
            // call time, even if it moves afterwards.
            return TweenPosition(inTarget.CachedTransform.position, inDuration, inEase, inbWaitToComplete);
        }

        [RSAction("tweenable-transform:tween-position-offset", Name = "Transform/Tweens/Position/Tween To Offset", Description = "Tweens the transform's position to an offset from the current position")]
        public IEnumerator TweenPositionOffset([RSParameter("Offset")] Vector3 inOffset, [RSParameter("Duration")] float inDuration = 1f, [RSParameter("Easing Function")] Curve inEase = default, [RSParameter("Wait To Complete")] bool inbWaitToComplete = true)
        {
            return TweenPosition(Entity.CachedTransform.position + inOffset, inDuration, inEase, inbWaitToComplete);
        }

        [RSAction("tweenable-transform:tween-position-to-moving-entity", Name = "Transform/Tweens/Position/Tween To Moving Entity", Description = "Tweens the transform's position to the position of a moving entity")]
        public IEnumerator TweenPositionToMovingEntity(IScriptContext inContext, [RSParameter("Target Entity", NotNull = true)] RSEntity inTarget, [RSParameter("Duration")] float inDuration = 1f, [RSParameter("Easing Function")] Curve inEase = default, [RSParameter("Wait To Complete")] bool inbWaitToComplete = true)
        {
            if (!inTarget)
            {
                inContext?.Logger?.Error("Missing entity target");
                return null;
            }
            if (inDuration <= 0)
            {
                SetPosition(inTarget.CachedTransform.position);
                return null;
            }

            Vector3 startPos = Entity.CachedTransform.position;
            // The start is captured once, but the target is read on every update, so the end point
            // follows the entity. With start (0,0,0) and the target currently at (10,0,0), t = 0.5
            // places the transform at (5,0,0). LerpUnclamped lets easing curves that leave 0..1
            // overshoot instead of being cut off.
            m_PositionTween.Replace(this, Tween.ZeroToOne((t) => UpdatePosition(Vector3.LerpUnclamped(startPos, inTarget.CachedTransform.position, t)), inDuration).Ease(inEase)).SetPhase(Entity.UpdatePhase);
            if (inbWaitToComplete)
            {
                return m_PositionTween.Wait();
            }
            return null;
        }

        [RSAction("tweenable-transform:shake-position", Name = "Transform/Tweens/Position/Shake", Description = "Shakes the transform's position")]
        public IEnumerator ShakePosition([RSParameter("Shake Offset")] Vector3 inOffset, [RSParameter("Duration")] float inDuration = 1f, [RSParameter("Wait To Complete")] bool inbWaitToComplete = true)
        {
            if (inDuration <= 0)
            {
                // With no duration the shake is skipped entirely, though any running position
                // tween is still stopped.
                m_PositionTween.Stop();
                return null;
            }
            // Tweens between the current position and that position plus the offset. Instead of an
            // easing curve, a SmoothPing wave is applied, with inDuration * 3 as the wave
            // argument. The shake replaces any running position tween.
            m_PositionTween.Replace(this, Tween.Vector(Entity.CachedTransform.position, Entity.CachedTransform.position + inOffset, UpdatePosition, inDuration).Wave(Wave.Function.SmoothPing, inDuration * 3f)).SetPhase(Entity.UpdatePhase);
            if (inbWaitToComplete)
            {
                return m_PositionTween.Wait();
            }
            return null;
        }

        [RSAction("tweenable-transform:set-position", Name = "Transform/Tweens/Position/Set", Description = "Sets the transform's position directly and stops the current position tween")]
        public void SetPosition([RSParameter("Target Position")] Vector3 inTarget)
        {
            // Stopping first keeps a running tween from overwriting the new value on its next
            // update.
            m_PositionTween.Stop();
            UpdatePosition(inTarget);
        }

        [RSAction("tweenable-transform:offset-position", Name = "Transform/Tweens/Position/Offset", Description = "Offsets the transform's position from its current position and stops the current position tween")]
        public void OffsetPosition([RSParameter("Offset")] Vector3 inOffset)
        {
            SetPosition(Entity.CachedTransform.position + inOffset);
        }

        [RSAction("tweenable-transform:stop-position-tween", Name = "Transform/Tweens/Position/Stop Tween", Description = "Stops the current position tween")]
        public void StopPositionTween()
        {
            m_PositionTween.Stop();
        }

        #endregion // Position

        #region Scale

        [RSAction("tweenable-transform:tween-scale", Name = "Transform/Tweens/Scale/Tween To", Description = "Tweens the transform's scale to a different value")]
        public IEnumerator TweenScale([RSParameter("Target Scale")] Vector3 inTarget, [RSParameter("Duration")] float inDuration = 1f, [RSParameter("Easing Function")] Curve inEase = default, [RSParameter("Wait To Complete")] bool inbWaitToComplete = true)
        {
            if (inDuration <= 0)
            {
                SetScale(inTarget);
                return null;
            }
            // Scale tweens run in local space, starting from the current localScale.
            m_ScaleTween.Replace(this, Tween.Vector(Entity.CachedTransform.localScale, inTarget, UpdateScale, inDuration).Ease(inEase)).SetPhase(Entity.UpdatePhase);
            if (inbWaitToComplete)
            {
                return m_ScaleTween.Wait();
            }
            return null;
        }

        [RSAction("tweenable-transform:set-scale", Name = "Transform/Tweens/Scale/Set", Description = "Sets the transform's scale to a different value and stops the current scale tween")]
        public void SetScale([RSParameter("Target Scale")] Vector3 inTarget)
        {
            m_ScaleTween.Stop();
            // Same direct localScale write as UpdateScale, done after stopping the scale tween.
            Entity.CachedTransform.localScale = inTarget;
        }

        [RSAction("tweenable-transform:stop-scale-tween", Name = "Transform/Tweens/Scale/Stop Tween", Description = "Stops the current scale tween")]
        public void StopScaleTween()
        {
            m_ScaleTween.Stop();
        }

        #endregion // Scale

        #region Rotation

        [RSAction("tweenable-transform:tween-rotation", Name = "Transform/Tweens/Rotation/Tween To", Description = "Tweens the transform's rotation to another value")]
        public IEnumerator TweenRotation([RSParameter("Target Rotation")] Vector3 inTarget, [RSParameter("Duration")] float inDuration = 1f, [RSParameter("Easing Function")] Curve inEase = default, [RSParameter("Wait To Complete")] bool inbWaitToComplete = true)
        {
            if (inDuration <= 0)
            {
                SetRotation(inTarget);
                return null;
            }
            // Interpolates Euler angles axis by axis, not along the shortest arc. eulerAngles
            // reports each axis in 0..360, so going from y 350 to a target y of 10 sweeps 340
            // degrees down through 180.
            m_RotationTween.Replace(this, Tween.Vector(Entity.CachedTransform.eulerAngles, inTarget, UpdateRotation, inDuration).Ease(inEase)).SetPhase(Entity.UpdatePhase);
            if (inbWaitToComplete)
            {
                return m_RotationTween.Wait();
            }
            return null;
        }

        [RSAction("tweenable-transform:tween-rotation-offset", Name = "Transform/Tweens/Rotation/Tween To", Description = "Tweens the transform's rotation to an offset from the current rotation")]
        public IEnumerator TweenRotationOffset([RSParameter("Offset")] Vector3 inOffset, [RSParameter("Duration")] float inDuration = 1f, [RSParameter("Easing Function")] Curve inEase = default, [RSParameter("Wait To Complete")] bool inbWaitToComplete = true)
        {
            // Adding the offset to eulerAngles can give values past 360, which the tween
            // interpolates as given. An offset of (0,90,0) from y 300 tweens to y 390.
            return TweenRotation(Entity.CachedTransform.eulerAngles + inOffset, inDuration, inEase, inbWaitToComplete);
        }

        [RSAction("tweenable-transform:set-rotation", Name = "Transform/Tweens/Rotation/Set", Description = "Sets the transform's rotation and stops the current rotation tween")]
        public void SetRotation([RSParameter("Target Rotation")] Vector3 inTarget)
        {
            m_RotationTween.Stop();
            UpdateRotation(inTarget);
        }

        [RSAction("tweenable-transform:offset-rotation", Name = "Transform/Tweens/Rotation/Offset", Description = "Offsets the transform's rotation from its current value and stops the current rotation tween")]
        public void OffsetRotation([RSParameter("Offset")] Vector3 inOffset)
        {
            SetRotation(Entity.CachedTransform.eulerAngles + inOffset);
        }

        [RSAction("tweenable-transform:stop-rotation-tween", Name = "Transform/Tweens/Rotation/Stop Tween", Description = "Stops the current rotation tween")]
        public void StopRotationTween()
        {
            m_RotationTween.Stop();
        }

        #endregion // Rotation
    }
}
