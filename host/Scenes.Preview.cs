using Lorbetor.Preview.Internal;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Lorbetor.Host
{
	static public partial class Scenes
	{
		/// <summary>The robot preview scene, loaded beside the playing scene by the preview renderer: its preview camera with its highlight and lights.</summary>
		static public void BuildPreview(Scene scene)
		{
			GameObject root = new GameObject("PreviewCamera");
			PreviewCamera preview = root.AddComponent<PreviewCamera>();
			Camera camera = Child<Camera>(root, "Camera");
			StandIn.Set(preview, "m_Camera", camera);
			StandIn.Set(preview, "m_Highlight", camera.gameObject.AddComponent<CameraHighlight>());
			StandIn.Set(preview, "m_Lights", new[] { Child<Light>(root, "KeyLight"), Child<Light>(root, "FillLight") });
		}
	}
}
