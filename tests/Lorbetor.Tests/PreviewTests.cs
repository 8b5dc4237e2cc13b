/*
 * Saves robots in the browser and checks the preview pictures kept for them. The preview scene's
 * camera must stand back far enough to frame the robot at a set rotation. Two robots with
 * different looks must get different pictures. Pixels flattens a texture so its colours can be
 * searched.
 */
using System.Linq;
using BeauUtil;
using Lorbetor.Host;
using Lorbetor.Preview;
using Lorbetor.Preview.Internal;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Lorbetor.Tests
{
	public class PreviewTests
	{
		[Fact]
		public void RobotsSavedInTheBrowserShowWhatThePreviewCameraSawOfThem()
		{
			BuildRun.Workshop();
			Part block = BuildRun.Place("LightBlock", new Vector3(0, 1, 0), "light block");
			Part beam = BuildRun.Place("Beam", new Vector3(-1, 1, 3));
			BuildRun.Drag(beam, 1, block, 0);
			RobotSaveLoadUI browser = BuildRun.OpenRobotBrowser();
			BuildRun.SaveAs(browser, "Pair");

			// the preview scene, loaded by the sandbox's preloader, holds the camera that rendered the saved robot
			Scene scene = SceneManager.GetSceneByPath(Singleton<PreviewRenderer>.I.scenePath);
			Assert.True(scene.isLoaded);
			PreviewCamera preview = Object.FindObjectOfType<PreviewCamera>();
			Assert.Equal(scene, preview.gameObject.scene);
			Camera camera = preview.GetComponentInChildren<Camera>(true);
			// The bounds are taken in the camera's space, so their extents compare directly with
			// the camera's distance from its parent.
			Bounds bounds = RobotUtil.CalculateBounds(block.robot.parts, camera.transform);
			float distance = camera.transform.localPosition.magnitude;
			Assert.True(distance > bounds.extents.magnitude, "the camera stands back to fit the robot in frame");
			// The camera sits on the back axis turned by the preview rotation, at its own
			// distance. With no rotation and a distance of 5 it would be at (0, 0, -5).
			Assert.Equal(RobotMetadata.PreviewCameraRotation * Vector3.back * distance, camera.transform.localPosition);

			// the browser closed, the dragged beam, still selected, is trashed; the block is filled yellow with the paint tool
			ChallengeRun.Click(BuildRun.Find<Toggle>(PlayerManager.desktopPlayer.UI, "RobotBrowserToggle"));
			PlayerRun.Tap(KeyCode.Delete);
			Transform modes = InventoryRun.OpenPaintThemes().parent.Find("PaintModes");
			ChallengeRun.Click(modes.Find("VertexFill").GetComponent<Toggle>());
			InventoryRun.PickColor(modes.Find("Color"), Color.yellow);
			ChallengeRun.Click(PlayerManager.desktopPlayer.UI.GetComponentsInChildren<DesktopToolItem>().First((t) => t.toolType == DesktopTool.ToolType.Paint).selectable);
			StandIn.Step();
			PlayerRun.Point(PlayerManager.desktopPlayer, block.interactable);
			PlayerRun.Tap(KeyCode.Mouse0);
			// Only the block remains after the delete, so the painted save holds one part.
			Assert.Equal(new[] { block }, block.robot.parts);
			browser = BuildRun.OpenRobotBrowser();
			BuildRun.SaveAs(browser, "Painted");
			BuildRun.Click(browser, "Clear");

			// with the name field cleared the list holds both; each robot's preview, shown in the browser when it is selected, is its own picture: the painted block shows its paint
			Texture2D pair = (Texture2D) BuildRun.Select(browser, "Pair").preview;
			FileItem item = BuildRun.Select(browser, "Painted");
			Texture2D painted = (Texture2D) item.preview;
			RawImage image = ChallengeRun.Field<RawImage>(browser, "m_PreviewImage");
			Assert.Same(painted, image.texture);
			Assert.True(image.gameObject.activeInHierarchy);
			// Different encoded PNG bytes show the two pictures differ somewhere, without saying
			// where.
			Assert.NotEqual(pair.EncodeToPNG(), painted.EncodeToPNG());
			Assert.Contains(Color.yellow, Pixels(painted));
			Assert.Contains(Pixels(pair), (c) => c != Color.clear);
		}

		/// <summary>
		/// Reads pixels row by row from the bottom left, with index i at x = i % width and y = i /
		/// width. In a texture 4 pixels wide, i = 6 is (2, 1). GetPixel needs the texture to be
		/// readable.
		/// </summary>
		static private Color[] Pixels(Texture2D inTexture)
		{
			Color[] pixels = new Color[inTexture.width * inTexture.height];
			for (int i = 0; i < pixels.Length; i++)
				pixels[i] = inTexture.GetPixel(i % inTexture.width, i / inTexture.width);
			return pixels;
		}
	}
}
