// Replacement of BeauRoutine's MonoBehaviour shortcuts for routines, written from how Lorbetor calls it.
using System;
using UnityEngine;

namespace BeauRoutine
{
	/// <summary>
	/// Starting routines hosted on a MonoBehaviour.
	/// </summary>
	static public class RoutineExtensions
	{
		/// <summary>
		/// Calls the action in the host's next routine tick.
		/// </summary>
		static public Routine StartCall(this MonoBehaviour inHost, Action inAction)
		{
			return Routine.StartCall(inHost, inAction);
		}
	}
}
