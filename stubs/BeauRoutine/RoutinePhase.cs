// Replacement of BeauRoutine's RoutinePhase, written from how Lorbetor calls it.
namespace BeauRoutine
{
	/// <summary>
	/// When in the frame a routine is run.
	/// </summary>
	public enum RoutinePhase
	{
		/// <summary>In the frame's Update, with scaled time.</summary>
		Update,

		/// <summary>In the frame's LateUpdate, with scaled time.</summary>
		LateUpdate,

		/// <summary>In each fixed step, with the fixed time step.</summary>
		FixedUpdate,

		/// <summary>Only when ticked with Routine.ManualUpdate.</summary>
		Manual,

		/// <summary>In the frame's Update, after the Update phase, with scaled time.</summary>
		CustomUpdate,

		/// <summary>In the frame's Update, with unscaled time.</summary>
		RealtimeUpdate
	}
}
