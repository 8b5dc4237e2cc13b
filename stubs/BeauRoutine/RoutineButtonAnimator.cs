// Replacement of BeauRoutine's RoutineButtonAnimator and RoutineButton.State, written from how Lorbetor calls it.
using System.Collections;
using UnityEngine;

namespace BeauRoutine.Extensions
{
	/// <summary>
	/// States of a routine-animated button.
	/// </summary>
	static public class RoutineButton
	{
		public enum State
		{
			Normal,
			Highlighted,
			Pressed,
			Selected,
			Disabled
		}
	}

	/// <summary>
	/// Animates a button between its states: instantly, or as a routine.
	/// </summary>
	public abstract class RoutineButtonAnimator : MonoBehaviour
	{
		public abstract void InstantTransitionTo(RoutineButton.State inState);

		public abstract IEnumerator TransitionTo(RoutineButton.State inState);
	}
}
