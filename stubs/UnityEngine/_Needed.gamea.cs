// Stand-in of Unity's QualitySettings and ShadowQuality for running Lorbetor off the engine: the video settings are kept (members the gamea helper needed; for the lead to fold in).
namespace UnityEngine
{
	public enum ShadowQuality { Disable = 0, HardOnly = 1, All = 2 }

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
		public static int antiAliasing { get; set; } = 2;
		public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
	}
}
