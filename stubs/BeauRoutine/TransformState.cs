// Replacement of BeauRoutine's TransformState and TransformProperties, written from how Lorbetor calls it.
using System;
using UnityEngine;

namespace BeauRoutine
{
	/// <summary>
	/// Which parts of a transform state to apply.
	/// </summary>
	[Flags]
	public enum TransformProperties
	{
		Position = 0x01,
		Rotation = 0x02,
		Scale = 0x04,
		All = Position | Rotation | Scale,
		AllLocal = All
	}

	/// <summary>
	/// A saved position, rotation and scale of a transform, in the space it was taken in.
	/// </summary>
	public struct TransformState
	{
		public Vector3 Position;
		public Quaternion Rotation;
		public Vector3 Scale;
		public Space Space;

		/// <summary>
		/// The transform's local position, rotation and scale.
		/// </summary>
		static public TransformState LocalState(Transform inTransform)
		{
			TransformState state;
			state.Position = inTransform.localPosition;
			state.Rotation = inTransform.localRotation;
			state.Scale = inTransform.localScale;
			state.Space = Space.Self;
			return state;
		}

		/// <summary>
		/// Puts the saved properties back on a transform, in the space they were taken in (scale is always local).
		/// </summary>
		public void Apply(Transform inTransform, TransformProperties inProperties = TransformProperties.All)
		{
			if (Space == Space.Self)
			{
				if ((inProperties & TransformProperties.Position) != 0)
					inTransform.localPosition = Position;
				if ((inProperties & TransformProperties.Rotation) != 0)
					inTransform.localRotation = Rotation;
			}
			else
			{
				if ((inProperties & TransformProperties.Position) != 0)
					inTransform.position = Position;
				if ((inProperties & TransformProperties.Rotation) != 0)
					inTransform.rotation = Rotation;
			}
			if ((inProperties & TransformProperties.Scale) != 0)
				inTransform.localScale = Scale;
		}
	}
}
