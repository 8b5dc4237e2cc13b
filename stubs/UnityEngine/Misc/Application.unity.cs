// Stand-in of Unity's Application members outside the core, for running Lorbetor off the engine.
namespace UnityEngine
{
	public static partial class Application
	{
		/// <summary>Everything runs in play mode off the engine.</summary>
		public static bool IsPlaying(Object obj) { return true; }
	}
}
