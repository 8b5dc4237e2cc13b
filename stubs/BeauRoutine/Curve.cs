// Replacement of BeauRoutine's Curve easing functions, written from how Lorbetor calls it.
using UnityEngine;

namespace BeauRoutine
{
	/// <summary>
	/// Easing functions for tweens.
	/// </summary>
	public enum Curve
	{
		Linear = 0,
		Smooth,
		Smoother,
		QuadIn,
		QuadOut,
		QuadInOut,
		CubeIn,
		CubeOut,
		BackIn,
		BackOut,
		SineIn,
		ExpoOut
	}

	/// <summary>
	/// Evaluates the easing functions.
	/// </summary>
	static internal class CurveUtil
	{
		private const float BackC1 = 1.70158f;
		private const float BackC3 = BackC1 + 1;

		/// <summary>
		/// Eases a percentage from 0 to 1.
		/// </summary>
		static public float Evaluate(Curve inCurve, float t)
		{
			switch (inCurve)
			{
				case Curve.Smooth:
					return t * t * (3 - 2 * t);
				case Curve.Smoother:
					return t * t * t * (t * (6 * t - 15) + 10);
				case Curve.QuadIn:
					return t * t;
				case Curve.QuadOut:
					return t * (2 - t);
				case Curve.QuadInOut:
					return t < 0.5f ? 2 * t * t : 1 - (2 - 2 * t) * (2 - 2 * t) / 2;
				case Curve.CubeIn:
					return t * t * t;
				case Curve.CubeOut:
				{
					float u = 1 - t;
					return 1 - u * u * u;
				}
				case Curve.BackIn:
					return BackC3 * t * t * t - BackC1 * t * t;
				case Curve.BackOut:
				{
					float u = t - 1;
					return 1 + BackC3 * u * u * u + BackC1 * u * u;
				}
				case Curve.SineIn:
					return 1 - Mathf.Cos(t * Mathf.PI / 2);
				case Curve.ExpoOut:
					return t >= 1 ? 1 : 1 - Mathf.Pow(2, -10 * t);
				default:
					return t;
			}
		}
	}
}
