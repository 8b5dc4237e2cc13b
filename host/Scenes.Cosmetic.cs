using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace Lorbetor.Host
{
	static public partial class Scenes
	{
		/// <summary>
		/// The main menu's scenery: the campaign camera that slides in and zooms on a hovered campaign, the cardboard boxes
		/// with the volume below them that puts a fallen box back, and the sign that faces the player.
		/// </summary>
		static public void BuildMenuScenery(GameObject inRoot, global::MainMenuUI inMenu, ChallengesUI inChallenges)
		{
			GameObject scenery = Child(inRoot, "Scenery");
			CampaignCam cam = scenery.AddComponent<CampaignCam>();
			StandIn.Set(cam, "m_Cam", inMenu.GetComponentInChildren<Camera>(true));
			StandIn.Set(cam, "m_TitleText", Child<Text>(scenery, "CampaignTitle"));
			StandIn.Set(cam, "m_ClickText", Child<Text>(scenery, "CampaignClick"));
			StandIn.Set(cam, "m_ScrollRect", inChallenges.GetComponentInChildren<ScrollRect>(true));
			CampaignCamHover hover = inChallenges.GetComponentInChildren<CampaignItemUI>(true).gameObject.AddComponent<CampaignCamHover>();
			StandIn.Set(hover, "m_CampaignCam", cam);
			StandIn.Set(hover, "m_RobotsScreen", inChallenges.GetComponentInChildren<ChallengePopupUI>(true).gameObject);

			for (int i = 0; i < 3; i++)
			{
				GameObject box = Child(scenery, "CardboardBox" + i);
				box.transform.position = new Vector3(i * 1.5f - 1.5f, 1, 4);
				box.AddComponent<BoxCollider>();
				box.AddComponent<Rigidbody>();
				box.AddComponent<CardboardBoxMainMenu>();
			}
			BoxCollider resetter = Child<BoxCollider>(scenery, "BoxResetter");
			resetter.transform.position = new Vector3(0, -20, 0);
			resetter.size = new Vector3(100, 2, 100);
			resetter.isTrigger = true;
			resetter.gameObject.AddComponent<BoxResetterMainMenu>();

			Child<LookAtPlayer>(scenery, "Sign");
		}

		/// <summary>
		/// The level's cameras and labels: the snapshot camera (a robot part entering its volume in live mode takes its picture,
		/// and the results scroll the level's pictures), the level camera, the screenshot camera, the film director and the
		/// follow camera that follow the robot live, and the labels over the level's volumes and bodies, facing the player.
		/// </summary>
		static public void BuildLevelCameras(GameObject inRoot, ResultsUI inResults)
		{
			BoxCollider volume = Child<BoxCollider>(Child<LevelCamManager>(inRoot, "LevelCams").gameObject, "LevelCam");
			volume.size = new Vector3(20, 10, 20);
			volume.isTrigger = true;
			Camera camera = Child<Camera>(volume.gameObject, "Camera");
			camera.transform.localPosition = new Vector3(0, 5, -10);
			LevelCamTrigger trigger = volume.gameObject.AddComponent<LevelCamTrigger>();
			StandIn.Set(trigger, "m_Camera", camera);
			StandIn.Set(trigger, "m_Collider", volume);

			GridLayoutGroup grid = Menu.UI<GridLayoutGroup>(Menu.UI(inResults.transform, "Snapshots"), "Content");
			RawImage[] images = Menu.Many<RawImage>(grid.transform, "Snapshot", 3);
			ResultsImageScroll scroll = grid.gameObject.AddComponent<ResultsImageScroll>();
			StandIn.Set(scroll, "m_LayoutGroup", grid);
			StandIn.Set(scroll, "m_Images", images);

			GameObject cameras = Child(inRoot, "Cameras");
			LorbetorCam levelCam = Child<LorbetorCam>(cameras, "LevelCamera");
			levelCam.renderCam = levelCam.gameObject.AddComponent<Camera>();
			ChallengeScreenShotBehaviour screenshot = Child<ChallengeScreenShotBehaviour>(cameras, "ScreenshotCamera");
			StandIn.Set(screenshot, "m_Camera", screenshot.gameObject.AddComponent<Camera>());
			FilmDirector film = Child<FilmDirector>(cameras, "FilmDirector");
			film.gameObject.AddComponent<PlayableDirector>();
			film.focusRobot = Child(film.gameObject, "Focus").transform;
			film.debugHandle = Child(film.gameObject, "DebugHandle");
			Child<FollowObject>(cameras, "FollowCamera").lockAxis = FollowObject.LockAxis.Y;

			Transform level = inRoot.transform.Find("Level");
			foreach (Collider collider in level != null ? level.GetComponentsInChildren<Collider>() : new Collider[0])
			{
				Rigidbody body = collider.GetComponent<Rigidbody>();
				if (body == null)
					Child<Billboard>(collider.gameObject, "Label");
				else
					StandIn.Set(Child<BillboardWithVelocityOffset>(collider.gameObject, "Label"), "m_Rigidbody", body);
			}
		}
	}
}
