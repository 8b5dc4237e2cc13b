/*
 * Holds one human's controllers so they can be reset or started together; null controllers are
 * skipped.
 */
namespace Lorbetor.Humans
{
	/// <summary>
	/// The controllers that animate one human.
	/// </summary>
	public struct HumanControllers
	{
		public HumanArmsController armsController;
		public HumanLegsController legsController;
		public HumanFaceController faceController;
		public HumanHeadController headController;
		public HumanMoodController moodController;
		public HumanGazeController gazeController;

		/// <summary>
		/// Leaving live mode: every controller goes back to its starting state.
		/// </summary>
		public void ExitLiveMode()
		{
			armsController?.HardReset();
			legsController?.HardReset();
			faceController?.HardReset();
			gazeController?.HardReset();
			moodController?.HardReset();
		}

		/// <summary>
		/// Entering live mode: the gaze finds its target and the mood starts ticking.
		/// </summary>
		public void Awaken()
		{
			// Gaze re-resolves its starting stare key, so it finds targets that only exist now,
			// such as a robot.
			gazeController?.Awaken();
			moodController?.Resume();
		}
	}
}
