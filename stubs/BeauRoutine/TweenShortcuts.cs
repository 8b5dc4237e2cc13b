// Replacement of BeauRoutine's TweenShortcuts, written from how Lorbetor calls it.
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace BeauRoutine
{
	/// <summary>
	/// Tweens of Unity objects' properties, and waits on them.
	/// Targets are taken from the object when the tween begins.
	/// </summary>
	static public class TweenShortcuts
	{
		#region Transform

		/// <summary>
		/// Moves the transform's position on the given axes.
		/// </summary>
		static public Tween MoveTo(this Transform inTransform, Vector3 inTarget, float inTime, Axis inAxis = Axis.XYZ, Space inSpace = Space.World)
		{
			return new Tween(PositionData(inTransform, inTarget, inAxis, inSpace), inTime);
		}

		/// <summary>
		/// Moves the transform's position on the given axes to the one value.
		/// </summary>
		static public Tween MoveTo(this Transform inTransform, float inTarget, float inTime, Axis inAxis, Space inSpace = Space.World)
		{
			return new Tween(PositionData(inTransform, new Vector3(inTarget, inTarget, inTarget), inAxis, inSpace), inTime);
		}

		/// <summary>
		/// Moves the transform's position on the given axes to another transform's, following it if it moves.
		/// </summary>
		static public Tween MoveTo(this Transform inTransform, Transform inTarget, float inTime, Axis inAxis = Axis.XYZ, Space inSpace = Space.World)
		{
			if (inSpace == Space.Self)
			{
				return new Tween(new VectorPropertyData(() => inTransform.localPosition, (v) => inTransform.localPosition = v,
					() => inTransform.parent != null ? inTransform.parent.InverseTransformPoint(inTarget.position) : inTarget.position, inAxis), inTime);
			}
			return new Tween(new VectorPropertyData(() => inTransform.position, (v) => inTransform.position = v, () => inTarget.position, inAxis), inTime);
		}

		/// <summary>
		/// Moves the transform's position at the given speed (units per second).
		/// </summary>
		static public Tween MoveToWithSpeed(this Transform inTransform, Vector3 inTarget, float inSpeed, Axis inAxis = Axis.XYZ, Space inSpace = Space.World)
		{
			Vector3 current = inSpace == Space.Self ? inTransform.localPosition : inTransform.position;
			float distance = Vector3.Distance(current, AxisUtil.Apply(current, inTarget, inAxis));
			return new Tween(PositionData(inTransform, inTarget, inAxis, inSpace), inSpeed > 0 ? distance / inSpeed : 0);
		}

		static private ITweenData PositionData(Transform inTransform, Vector3 inTarget, Axis inAxis, Space inSpace)
		{
			if (inSpace == Space.Self)
				return new VectorPropertyData(() => inTransform.localPosition, (v) => inTransform.localPosition = v, inTarget, inAxis);
			return new VectorPropertyData(() => inTransform.position, (v) => inTransform.position = v, inTarget, inAxis);
		}

		/// <summary>
		/// Scales the transform's local scale on the given axes.
		/// </summary>
		static public Tween ScaleTo(this Transform inTransform, Vector3 inTarget, float inTime, Axis inAxis = Axis.XYZ)
		{
			return new Tween(ScaleData(inTransform, inTarget, inAxis), inTime);
		}

		/// <summary>
		/// Scales the transform's local scale on the given axes to the one value.
		/// </summary>
		static public Tween ScaleTo(this Transform inTransform, float inTarget, float inTime, Axis inAxis = Axis.XYZ)
		{
			return new Tween(ScaleData(inTransform, new Vector3(inTarget, inTarget, inTarget), inAxis), inTime);
		}

		static public Tween ScaleTo(this Transform inTransform, float inTarget, TweenSettings inSettings, Axis inAxis = Axis.XYZ)
		{
			return new Tween(ScaleData(inTransform, new Vector3(inTarget, inTarget, inTarget), inAxis), inSettings);
		}

		static private ITweenData ScaleData(Transform inTransform, Vector3 inTarget, Axis inAxis)
		{
			return new VectorPropertyData(() => inTransform.localScale, (v) => inTransform.localScale = v, inTarget, inAxis);
		}

		/// <summary>
		/// Rotates the transform's euler angles on the given axes to the angle.
		/// </summary>
		static public Tween RotateTo(this Transform inTransform, float inTarget, float inTime, Axis inAxis, Space inSpace = Space.World, AngleMode inMode = AngleMode.Shortest)
		{
			Vector3 target = new Vector3(inTarget, inTarget, inTarget);
			if (inSpace == Space.Self)
				return new Tween(new EulerPropertyData(() => inTransform.localEulerAngles, (v) => inTransform.localEulerAngles = v, target, inAxis, inMode), inTime);
			return new Tween(new EulerPropertyData(() => inTransform.eulerAngles, (v) => inTransform.eulerAngles = v, target, inAxis, inMode), inTime);
		}

		/// <summary>
		/// Rotates the transform's rotation to the given one.
		/// </summary>
		static public Tween RotateQuaternionTo(this Transform inTransform, Quaternion inTarget, float inTime, Space inSpace = Space.World)
		{
			if (inSpace == Space.Self)
				return new Tween(new QuaternionPropertyData(() => inTransform.localRotation, (q) => inTransform.localRotation = q, inTarget), inTime);
			return new Tween(new QuaternionPropertyData(() => inTransform.rotation, (q) => inTransform.rotation = q, inTarget), inTime);
		}

		/// <summary>
		/// Brings the transform's position, rotation and scale to the target's.
		/// </summary>
		static public Tween TransformTo(this Transform inTransform, Transform inTarget, float inTime)
		{
			return new Tween(new TransformToData(inTransform, inTarget), inTime);
		}

		#endregion // Transform

		#region RectTransform

		/// <summary>
		/// Moves the anchored position on the given axes.
		/// </summary>
		static public Tween AnchorPosTo(this RectTransform inTransform, Vector2 inTarget, float inTime, Axis inAxis = Axis.XY)
		{
			return new Tween(new VectorPropertyData(() => inTransform.anchoredPosition, (v) => inTransform.anchoredPosition = v, inTarget, inAxis), inTime);
		}

		#endregion // RectTransform

		#region Alpha and color

		static public Tween FadeTo(this CanvasGroup inGroup, float inAlpha, float inTime)
		{
			return new Tween(new FloatPropertyData(() => inGroup.alpha, (a) => inGroup.alpha = a, inAlpha), inTime);
		}

		static public Tween FadeTo(this CanvasGroup inGroup, float inAlpha, TweenSettings inSettings)
		{
			return new Tween(new FloatPropertyData(() => inGroup.alpha, (a) => inGroup.alpha = a, inAlpha), inSettings);
		}

		static public Tween FadeTo(this Graphic inGraphic, float inAlpha, float inTime)
		{
			return new Tween(new FloatPropertyData(() => inGraphic.color.a, (a) => inGraphic.SetAlpha(a), inAlpha), inTime);
		}

		static public Tween FadeTo(this SpriteRenderer inRenderer, float inAlpha, float inTime)
		{
			return new Tween(new FloatPropertyData(() => inRenderer.color.a, (a) => inRenderer.SetAlpha(a), inAlpha), inTime);
		}

		static public Tween FadeTo(this Material inMaterial, float inAlpha, float inTime)
		{
			return new Tween(new FloatPropertyData(() => inMaterial.color.a, (a) => {
				Color c = inMaterial.color;
				c.a = a;
				inMaterial.color = c;
			}, inAlpha), inTime);
		}

		static public Tween ColorTo(this Graphic inGraphic, Color inTarget, float inTime, ColorUpdate inUpdate = ColorUpdate.PreserveAlpha)
		{
			return new Tween(new ColorPropertyData(() => inGraphic.color, (c) => inGraphic.color = c, inTarget, inUpdate), inTime);
		}

		static public Tween ColorTo(this SpriteRenderer inRenderer, Color inTarget, float inTime, ColorUpdate inUpdate = ColorUpdate.PreserveAlpha)
		{
			return new Tween(new ColorPropertyData(() => inRenderer.color, (c) => inRenderer.color = c, inTarget, inUpdate), inTime);
		}

		#endregion // Alpha and color

		#region Audio and animation

		static public Tween VolumeTo(this AudioSource inSource, float inVolume, float inTime)
		{
			return new Tween(new FloatPropertyData(() => inSource.volume, (v) => inSource.volume = v, inVolume), inTime);
		}

		/// <summary>
		/// Waits (in a routine) while the audio source plays.
		/// </summary>
		static public IEnumerator WaitToComplete(this AudioSource inSource)
		{
			while (inSource != null && inSource.isPlaying)
				yield return null;
		}

		/// <summary>
		/// Waits (in a routine) until the animator's current state on the layer has played through and no transition is under way.
		/// </summary>
		static public IEnumerator WaitToCompleteAnimation(this Animator inAnimator, int inLayer = 0)
		{
			yield return null;
			while (inAnimator != null && (inAnimator.IsInTransition(inLayer) || inAnimator.GetCurrentAnimatorStateInfo(inLayer).normalizedTime < 1))
				yield return null;
		}

		#endregion // Audio and animation
	}
}
