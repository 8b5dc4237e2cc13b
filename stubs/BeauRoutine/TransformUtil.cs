// Replacement of BeauRoutine's Transform axis helpers, written from how Lorbetor calls it.
using UnityEngine;

namespace BeauRoutine
{
	/// <summary>
	/// Reads and writes a transform's position, rotation and scale on some axes.
	/// </summary>
	static public class TransformUtil
	{
		static public float GetPositionAxis(this Transform inTransform, Axis inAxis, Space inSpace = Space.World)
		{
			return AxisUtil.Get(inSpace == Space.Self ? inTransform.localPosition : inTransform.position, inAxis);
		}

		static public void SetPosition(this Transform inTransform, float inPosition, Axis inAxis, Space inSpace = Space.World)
		{
			if (inSpace == Space.Self)
				inTransform.localPosition = AxisUtil.Fill(inTransform.localPosition, inPosition, inAxis);
			else
				inTransform.position = AxisUtil.Fill(inTransform.position, inPosition, inAxis);
		}

		static public float GetRotationAxis(this Transform inTransform, Axis inAxis, Space inSpace = Space.World)
		{
			return AxisUtil.Get(inSpace == Space.Self ? inTransform.localEulerAngles : inTransform.eulerAngles, inAxis);
		}

		static public void SetRotation(this Transform inTransform, float inAngle, Axis inAxis, Space inSpace = Space.World)
		{
			if (inSpace == Space.Self)
				inTransform.localEulerAngles = AxisUtil.Fill(inTransform.localEulerAngles, inAngle, inAxis);
			else
				inTransform.eulerAngles = AxisUtil.Fill(inTransform.eulerAngles, inAngle, inAxis);
		}

		static public Vector3 GetScale(this Transform inTransform)
		{
			return inTransform.localScale;
		}

		static public float GetScaleAxis(this Transform inTransform, Axis inAxis)
		{
			return AxisUtil.Get(inTransform.localScale, inAxis);
		}

		static public void SetScale(this Transform inTransform, Vector3 inScale, Axis inAxis = Axis.XYZ)
		{
			inTransform.localScale = AxisUtil.Apply(inTransform.localScale, inScale, inAxis);
		}

		static public void SetScale(this Transform inTransform, float inScale, Axis inAxis = Axis.XYZ)
		{
			inTransform.localScale = AxisUtil.Fill(inTransform.localScale, inScale, inAxis);
		}
	}
}
