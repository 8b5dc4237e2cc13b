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
		public void RobotSavedInTheBrowserShowsItsPreviewFramedByThePreviewCamera()
		{
			PartsUI ui = InventoryRun.LoadSandbox(GameRun.NewDataRoot());
			Part block = InventoryRun.PlacePart(ui, "Block");
			RobotSaveLoadUI browser = BuildRun.OpenRobotBrowser();
			BuildRun.SaveAs(browser, "Rover");
			FileItem item = BuildRun.Select(browser, "Rover");

			// the preview scene, loaded by the sandbox's preloader, holds the camera that rendered the saved robot
			Scene scene = SceneManager.GetSceneByPath(Singleton<PreviewRenderer>.I.scenePath);
			Assert.True(scene.isLoaded);
			PreviewCamera preview = Object.FindObjectOfType<PreviewCamera>();
			Assert.Equal(scene, preview.gameObject.scene);
			Camera camera = preview.GetComponentInChildren<Camera>(true);
			Bounds bounds = RobotUtil.CalculateBounds(block.robot.parts, camera.transform);
			float distance = camera.transform.localPosition.magnitude;
			Assert.True(distance > bounds.extents.magnitude, "the camera stands back to fit the robot in frame");
			Assert.Equal(RobotMetadata.PreviewCameraRotation * Vector3.back * distance, camera.transform.localPosition);

			// the browser shows the saved preview of the selected robot
			RawImage image = ChallengeRun.Field<RawImage>(browser, "m_PreviewImage");
			Assert.NotNull(item.preview);
			Assert.Same(item.preview, image.texture);
			Assert.True(image.gameObject.activeInHierarchy);
		}
	}
}
