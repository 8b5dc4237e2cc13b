/*
 * Builds the objects that present a robot apart from the playing scene: a preview camera with its
 * highlight and two lights, and turntables whose box is sized from their rectangle. Each built
 * component has its references filled by field name.
 */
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
			// The highlight below is added to this camera's own object, so the camera must exist
			// before the preview's fields are filled.
			Camera camera = Child<Camera>(root, "Camera");
			StandIn.Set(preview, "m_Camera", camera);
			StandIn.Set(preview, "m_Highlight", camera.gameObject.AddComponent<CameraHighlight>());
			// The lights are handed over as one array, key light first and fill light second.
			StandIn.Set(preview, "m_Lights", new[] { Child<Light>(root, "KeyLight"), Child<Light>(root, "FillLight") });
		}

		/// <summary>A robot turntable over its rectangle: the mount that turns the robot, and the box (the rectangle, as deep as it is wide) that the robot is scaled to fit.</summary>
		static public Turntable BuildTurntable(Transform inParent, string inName)
		{
			Turntable turntable = Menu.UI<Turntable>(inParent, inName);
			Vector2 size = ((RectTransform) turntable.transform).sizeDelta;
			StandIn.Set(turntable, "m_Mount", Menu.UI(turntable.transform, "Mount"));
			BoxCollider box = turntable.gameObject.AddComponent<BoxCollider>();
			// The box is as deep as it is wide, so a 400 by 300 rectangle gives a 400 by 300 by
			// 400 box.
			box.size = new Vector3(size.x, size.y, size.x);
			StandIn.Set(turntable, "m_BoxCollider", box);
			return turntable;
		}
	}
}
