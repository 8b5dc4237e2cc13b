/*
 * Solves a two-bone chain in closed form. It takes the unit direction to the goal and a unit bend
 * direction perpendicular to it, toward the pole. It clamps the goal distance into what the bones
 * can span, then gets the upper bone's angle off the goal line from the law of cosines and turns
 * the goal direction by that angle toward the bend side.
 */
using UnityEngine;

namespace Lorbetor
{
	/// <summary>
	/// Two-bone inverse kinematics: where the upper bone of an arm points so that its end reaches a goal.
	/// </summary>
	static public class SimpleIK
	{
		/// <summary>
		/// Solves an arm whose root is at inRoot, with bones of the given lengths, reaching for inGoal and bending its
		/// middle joint towards inPole. outForward is the direction of the upper bone; outUp is the normal of the plane
		/// the arm bends in (the middle joint's hinge axis), perpendicular to both bones.
		/// A goal out of reach is clamped to the nearest reachable distance along the same direction.
		/// </summary>
		static public void Solve(Vector3 inRoot, float inUpperLength, float inLowerLength, Vector3 inGoal, Vector3 inPole, out Vector3 outForward, out Vector3 outUp)
		{
			Vector3 toGoal = inGoal - inRoot;
			float distance = toGoal.magnitude;
			// A goal on the root gives no direction, so forward is used to keep the rest defined.
			Vector3 direction = distance > Mathf.Epsilon ? toGoal / distance : Vector3.forward;

			// side of the goal line the middle joint bends to
			Vector3 toPole = inPole - inRoot;
			// Removes the pole's component along the goal line: direction (0,0,1) with toPole
			// (1,0,5) gives bend (1,0,0).
			Vector3 bend = toPole - Vector3.Dot(toPole, direction) * direction;
			if (bend.sqrMagnitude < 1e-8f)
			{
				// The pole lies on the goal line, so any perpendicular will do: it is taken from
				// up, or from right when the goal line is vertical.
				bend = Vector3.Cross(direction, Vector3.up);
				if (bend.sqrMagnitude < 1e-8f)
					bend = Vector3.Cross(direction, Vector3.right);
			}
			bend.Normalize();

			float minReach = Mathf.Abs(inUpperLength - inLowerLength);
			float maxReach = inUpperLength + inLowerLength;
			// Bones of 2 and 1 reach from 1 to 3: a goal at 5 is solved at 3, where cos comes to
			// (4 + 9 - 1) / 12 = 1 and the arm lies straight.
			distance = Mathf.Clamp(distance, minReach, maxReach);

			// law of cosines: angle between the upper bone and the goal line
			float cos = 1f;
			if (inUpperLength > Mathf.Epsilon && distance > Mathf.Epsilon)
			{
				// Bones of 1 and 1 at distance 1 give cos = (1 + 1 - 1) / 2 = 0.5, a 60 degree
				// tilt; the clamp absorbs rounding past ±1.
				cos = (inUpperLength * inUpperLength + distance * distance - inLowerLength * inLowerLength) / (2f * inUpperLength * distance);
				cos = Mathf.Clamp(cos, -1f, 1f);
			}
			// The root is non-negative, so the upper bone always leans toward the bend side.
			float sin = Mathf.Sqrt(1f - cos * cos);

			outForward = (direction * cos + bend * sin).normalized;
			outUp = Vector3.Cross(direction, bend).normalized;
		}
	}
}
