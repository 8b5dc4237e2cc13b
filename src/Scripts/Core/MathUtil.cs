/*
 * Pure helpers that snap a value to a step, turn an angle into a unit vector and evaluate a cubic
 * Bezier curve.
 */
using UnityEngine;

namespace Lorbetor
{
	/// <summary>
	/// Small maths helpers.
	/// </summary>
	static public class MathUtil
	{
		/// <summary>
		/// Rounds the value to the nearest multiple of the step (the value itself if the step is 0).
		/// </summary>
		static public float RoundToNearest(float inValue, float inStep)
		{
			if (inStep == 0)
				return inValue;
			// 7.3 with step 2 gives Round(3.65) = 4, so 8. Mathf.Round sends halves to the even
			// number, so 5 with step 2 gives 2.5, rounded to 2, so 4.
			return Mathf.Round(inValue / inStep) * inStep;
		}

		/// <summary>
		/// Unit vector at the given angle in degrees from the x axis, counter-clockwise.
		/// </summary>
		static public Vector2 DegreeToVector2(float inDegrees)
		{
			float radians = inDegrees * Mathf.Deg2Rad;
			return new Vector2(Mathf.Cos(radians), Mathf.Sin(radians));
		}

		/// <summary>
		/// Unit vector in the xy plane at the given angle in radians from the x axis.
		/// </summary>
		static public Vector3 RadianToVector3(float inRadians)
		{
			return new Vector3(Mathf.Cos(inRadians), Mathf.Sin(inRadians), 0);
		}

		/// <summary>
		/// Point at t (0 to 1) on the cubic Bezier curve from p0 to p3 with control points p1 and p2.
		/// </summary>
		static public Vector3 EvaluateBezier(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
		{
			float u = 1 - t;
			// The four Bernstein weights sum to 1: t = 0 gives p0, t = 1 gives p3, and t = 0.5
			// weights the points 1/8, 3/8, 3/8 and 1/8.
			return (u * u * u) * p0 + (3 * u * u * t) * p1 + (3 * u * t * t) * p2 + (t * t * t) * p3;
		}
	}
}
