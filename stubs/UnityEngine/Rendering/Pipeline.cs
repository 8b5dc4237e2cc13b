// Stand-in of Unity's UnityEngine.Rendering and URP settings for running Lorbetor off the engine: plain holders.
namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }

	public enum IndexFormat { UInt16 = 0, UInt32 = 1 }

	public enum LightProbeUsage { Off = 0, BlendProbes = 1, UseProxyVolume = 2, CustomProvided = 4 }

	public enum ReflectionProbeUsage { Off = 0, BlendProbes = 1, BlendProbesAndSkybox = 2, Simple = 3 }

	public class RenderPipelineAsset : ScriptableObject { }

	public static class GraphicsSettings
	{
		/// <summary>The project's pipeline: URP with its default settings.</summary>
		public static RenderPipelineAsset renderPipelineAsset { get; set; } = ScriptableObject.CreateInstance<Universal.UniversalRenderPipelineAsset>();
	}
}

namespace UnityEngine.Rendering.Universal
{
	public class UniversalRenderPipelineAsset : RenderPipelineAsset
	{
		public int msaaSampleCount { get; set; } = 1;
	}

	/// <summary>
	/// Holds none of the per-camera settings that URP's component carries.
	/// </summary>
	public sealed class UniversalAdditionalCameraData : MonoBehaviour { }
}
