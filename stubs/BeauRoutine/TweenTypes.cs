// Replacement of BeauRoutine's small tween types (Axis, ColorUpdate, AngleMode, Wave, TweenSettings), written from how Lorbetor calls it.
using System;
using UnityEngine;

namespace BeauRoutine
{
	/// <summary>
	/// Which axes of a vector a tween or helper touches.
	/// </summary>
	[Flags]
	public enum Axis
	{
		X = 0x01,
		Y = 0x02,
		Z = 0x04,
		XY = X | Y,
		XYZ = X | Y | Z
	}

	/// <summary>
	/// Whether a color tween changes the alpha too.
	/// </summary>
	public enum ColorUpdate
	{
		PreserveAlpha,
		FullColor
	}

	/// <summary>
	/// How rotation tweens go between angles.
	/// </summary>
	public enum AngleMode
	{
		/// <summary>The shortest way round.</summary>
		Shortest,

		/// <summary>The full difference between the angles, so 0 to 360 is a whole turn.</summary>
		Rotate
	}

	/// <summary>
	/// A wave that a tween's percentage is run through.
	/// </summary>
	public struct Wave
	{
		public enum Function
		{
			/// <summary>Out to 1 and back to 0, smoothly, each cycle.</summary>
			SmoothPing,

			/// <summary>Out to 1, back through 0 to -1 and back to 0, smoothly, each cycle.</summary>
			SmoothPingPong
		}

		public Function Type;
		public float Frequency;

		public Wave(Function inType, float inFrequency)
		{
			Type = inType;
			Frequency = inFrequency;
		}

		/// <summary>
		/// Evaluates the wave at the given percentage of the tween (Frequency cycles over the tween).
		/// </summary>
		public float Evaluate(float inPercent)
		{
			float x = inPercent * Frequency;
			switch (Type)
			{
				case Function.SmoothPingPong:
					return Mathf.Sin(x * 2 * Mathf.PI);
				default:
					return (1 - Mathf.Cos(x * 2 * Mathf.PI)) / 2;
			}
		}
	}

	/// <summary>
	/// Duration and easing of a tween, as set in the inspector.
	/// </summary>
	[Serializable]
	public struct TweenSettings
	{
		public float Time;
		public Curve Curve;

		public TweenSettings(float inTime, Curve inCurve = Curve.Linear)
		{
			Time = inTime;
			Curve = inCurve;
		}
	}
}
