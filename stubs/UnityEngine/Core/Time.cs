// Stand-in of Unity's Time, advanced by the stand-in frame loop with a fixed step, for running Lorbetor off the engine.
namespace UnityEngine
{
	public static partial class Time
	{
		static private float s_DeltaTime, s_UnscaledDeltaTime, s_Time, s_UnscaledTime, s_FixedTime, s_FixedUnscaledTime;
		static private bool s_InFixed;

		public static float timeScale { get; set; } = 1;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float maximumDeltaTime { get; set; } = 1f / 3;
		public static int frameCount { get; private set; }
		public static int renderedFrameCount { get { return frameCount; } }
		public static bool inFixedTimeStep { get { return s_InFixed; } }

		public static float deltaTime { get { return s_InFixed ? fixedDeltaTime : s_DeltaTime; } }
		public static float unscaledDeltaTime { get { return s_InFixed ? fixedUnscaledDeltaTime : s_UnscaledDeltaTime; } }
		/// <summary>
		/// Returns the last frame's scaled step as it is, unlike Unity, which smooths deltaTime
		/// over several frames.
		/// </summary>
		public static float smoothDeltaTime { get { return s_DeltaTime; } }
		public static float fixedUnscaledDeltaTime { get { return timeScale > 0 ? fixedDeltaTime / timeScale : fixedDeltaTime; } }
		public static float time { get { return s_InFixed ? s_FixedTime : s_Time; } }
		public static float unscaledTime { get { return s_UnscaledTime; } }
		public static float fixedTime { get { return s_FixedTime; } }
		public static float fixedUnscaledTime { get { return s_FixedUnscaledTime; } }
		/// <summary>
		/// Sums the frame times passed to Advance instead of reading a real clock, unlike Unity,
		/// where this is wall-clock time.
		/// </summary>
		public static float realtimeSinceStartup { get { return s_UnscaledTime; } }
		public static double realtimeSinceStartupAsDouble { get { return s_UnscaledTime; } }
		public static float timeSinceLevelLoad { get { return s_Time; } }
		public static double timeAsDouble { get { return time; } }

		internal static void Advance(float frameTime)
		{
			frameCount++;
			s_UnscaledDeltaTime = frameTime;
			s_DeltaTime = Mathf.Min(frameTime, maximumDeltaTime) * timeScale;
			s_UnscaledTime += frameTime;
			s_Time += s_DeltaTime;
		}

		internal static void BeginFixed()
		{
			s_InFixed = true;
			s_FixedTime += fixedDeltaTime;
			s_FixedUnscaledTime += fixedUnscaledDeltaTime;
		}

		internal static void EndFixed() { s_InFixed = false; }

		internal static void Clear()
		{
			s_DeltaTime = s_UnscaledDeltaTime = s_Time = s_UnscaledTime = s_FixedTime = s_FixedUnscaledTime = 0;
			s_InFixed = false;
			frameCount = 0;
			timeScale = 1;
		}
	}
}
