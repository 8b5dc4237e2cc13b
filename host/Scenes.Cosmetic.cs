/*
 * Wires the main menu's scenery and the level's cameras, labels and dust onto a scene hierarchy
 * that already exists. Each method takes the root it hangs new children under, plus the UI
 * components whose children it searches, inactive ones included, so those components must be built
 * first. BuildLevelCameras walks the colliders under a child named Level and splits them by
 * whether they carry a Rigidbody. BuildLevelDust only adds the vacuum behaviour to a new particle
 * system.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace Lorbetor.Host
{
	static public partial class Scenes
	{
		/// <summary>
		/// The main menu's scenery: the campaign camera that slides in and zooms on a hovered campaign, the cardboard boxes
		/// with the volume below them that puts a fallen box back, the sign that faces the player and pulses, the challenge
		/// list that keeps its scroll position, and the challenges button's animator.
		/// </summary>
		static public void BuildMenuScenery(GameObject inRoot, global::MainMenuUI inMenu, ChallengesUI inChallenges)
		{
			GameObject scenery = Child(inRoot, "Scenery");
			CampaignCam cam = scenery.AddComponent<CampaignCam>();
			// GetComponentInChildren with true includes inactive objects, so the menu's camera is
			// found even while its panel is hidden; the first camera in hierarchy order wins.
			StandIn.Set(cam, "m_Cam", inMenu.GetComponentInChildren<Camera>(true));
			StandIn.Set(cam, "m_TitleText", Child<Text>(scenery, "CampaignTitle"));
			StandIn.Set(cam, "m_ClickText", Child<Text>(scenery, "CampaignClick"));
			// This same scroll rect is fetched again below for PersistentScrollValue, so the
			// campaign camera and the kept scroll position act on one list.
			StandIn.Set(cam, "m_ScrollRect", inChallenges.GetComponentInChildren<ScrollRect>(true));
			// Only the first CampaignItemUI found gets the hover component, and the chained
			// .gameObject throws if the challenges UI has none.
			CampaignCamHover hover = inChallenges.GetComponentInChildren<CampaignItemUI>(true).gameObject.AddComponent<CampaignCamHover>();
			StandIn.Set(hover, "m_CampaignCam", cam);
			StandIn.Set(hover, "m_RobotsScreen", inChallenges.GetComponentInChildren<ChallengePopupUI>(true).gameObject);

			for (int i = 0; i < 3; i++)
			{
				GameObject box = Child(scenery, "CardboardBox" + i);
				// The three boxes are 1.5 apart and centred on x = 0: i = 0, 1, 2 gives x = -1.5,
				// 0, 1.5, each one unit up and four ahead.
				box.transform.position = new Vector3(i * 1.5f - 1.5f, 1, 4);
				box.AddComponent<BoxCollider>();
				box.AddComponent<Rigidbody>();
				// The collider and body are already on the box when CardboardBoxMainMenu is added
				// after them.
				box.AddComponent<CardboardBoxMainMenu>();
			}
			BoxCollider resetter = Child<BoxCollider>(scenery, "BoxResetter");
			resetter.transform.position = new Vector3(0, -20, 0);
			// The 100 by 2 by 100 volume sits twenty units under the boxes and is wide enough to
			// catch one that falls off the sides; as a trigger it reports the box entering instead
			// of stopping it.
			resetter.size = new Vector3(100, 2, 100);
			resetter.isTrigger = true;
			resetter.gameObject.AddComponent<BoxResetterMainMenu>();

			LookAtPlayer sign = Child<LookAtPlayer>(scenery, "Sign");
			sign.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader) null);
			sign.gameObject.AddComponent<PulsingSeethru>();

			// the challenge list keeps its scroll position between visits
			ScrollRect scroll = inChallenges.GetComponentInChildren<ScrollRect>(true);
			// Horizontal dragging is turned off, so only the vertical position moves and is kept.
			scroll.horizontal = false;
			scroll.verticalScrollbar = Menu.UI<Scrollbar>(scroll.transform, "Scrollbar");
			PersistentScrollValue keep = scroll.gameObject.AddComponent<PersistentScrollValue>();
			StandIn.Set(keep, "m_ScrollRect", scroll);
			// The kept value lives in a separate FloatRef asset created with val = 1, not on the
			// component itself.
			StandIn.Set(keep, "m_ScrollValue", StandIn.CreateAsset<FloatRef>((f) => f.val = 1));

			// The challenges button is a private instance field of MainMenuUI, so it is read by
			// reflection; if the field's name changes, GetField returns null and the GetValue call
			// throws.
			Button challengesButton = (Button) typeof(global::MainMenuUI).GetField("m_ChallengeButton", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(inMenu);
			LorbetorButtonAnimator animator = challengesButton.gameObject.AddComponent<LorbetorButtonAnimator>();
			// In Unity a GameObject holds at most one Graphic, so AddComponent<Image> returns null
			// if the button's object already has one.
			StandIn.Set(animator, "m_Background", challengesButton.gameObject.AddComponent<Image>());
		}

		/// <summary>
		/// The level's cameras and labels: the snapshot camera (a robot part entering its volume in live mode takes its picture,
		/// and the results scroll the level's pictures), the level camera, the screenshot camera, the film director and the
		/// follow camera that follow the robot live, the labels over the level's volumes and bodies, facing the player, and the
		/// bodies' collision sounds (the level's bodies live through live mode).
		/// </summary>
		static public void BuildLevelCameras(GameObject inRoot, DesktopUI inUI)
		{
			// The level-camera volume is a 20 by 10 by 20 trigger under a LevelCamManager; its
			// camera sits 5 up and 10 back from the volume's centre, in local space.
			BoxCollider volume = Child<BoxCollider>(Child<LevelCamManager>(inRoot, "LevelCams").gameObject, "LevelCam");
			volume.size = new Vector3(20, 10, 20);
			volume.isTrigger = true;
			Camera camera = Child<Camera>(volume.gameObject, "Camera");
			camera.transform.localPosition = new Vector3(0, 5, -10);
			LevelCamTrigger trigger = volume.gameObject.AddComponent<LevelCamTrigger>();
			StandIn.Set(trigger, "m_Camera", camera);
			StandIn.Set(trigger, "m_Collider", volume);

			GridLayoutGroup grid = Menu.UI<GridLayoutGroup>(Menu.UI(inUI.resultsUI.transform, "Snapshots"), "Content");
			// Three snapshot images are made under the results' grid, and both the grid and the
			// images go to ResultsImageScroll.
			RawImage[] images = Menu.Many<RawImage>(grid.transform, "Snapshot", 3);
			ResultsImageScroll scroll = grid.gameObject.AddComponent<ResultsImageScroll>();
			StandIn.Set(scroll, "m_LayoutGroup", grid);
			StandIn.Set(scroll, "m_Images", images);

			GameObject cameras = Child(inRoot, "Cameras");
			LorbetorCam levelCam = Child<LorbetorCam>(cameras, "LevelCamera");
			// The level camera's render camera is set through its public renderCam field to a
			// Camera added on the same object.
			levelCam.renderCam = levelCam.gameObject.AddComponent<Camera>();
			ChallengeScreenShotBehaviour screenshot = Child<ChallengeScreenShotBehaviour>(cameras, "ScreenshotCamera");
			StandIn.Set(screenshot, "m_Camera", screenshot.gameObject.AddComponent<Camera>());
			FilmDirector film = Child<FilmDirector>(cameras, "FilmDirector");
			film.gameObject.AddComponent<PlayableDirector>();
			film.focusRobot = Child(film.gameObject, "Focus").transform;
			film.debugHandle = Child(film.gameObject, "DebugHandle");
			Child<FollowObject>(cameras, "FollowCamera").lockAxis = FollowObject.LockAxis.Y;

			Transform level = inRoot.transform.Find("Level");
			// Transform.Find returns null when the root has no child named Level; the empty array
			// then makes the loop do nothing instead of throwing.
			foreach (Collider collider in level != null ? level.GetComponentsInChildren<Collider>() : new Collider[0])
			{
				// GetComponent looks only on the collider's own object, so a collider whose
				// Rigidbody sits on a parent is treated as having no body and gets a plain
				// Billboard.
				Rigidbody body = collider.GetComponent<Rigidbody>();
				if (body == null)
					Child<Billboard>(collider.gameObject, "Label");
				else
				{
					// A collider with a body gets a velocity-offset label, a collision sound and
					// the live-mode exemption, and all three are pointed at that same body.
					StandIn.Set(Child<BillboardWithVelocityOffset>(collider.gameObject, "Label"), "m_Rigidbody", body);
					StandIn.Set(collider.gameObject.AddComponent<CollisionSound>(), "m_Rigidbody", body);
					StandIn.Set(collider.gameObject.AddComponent<ExemptLiveRigidbody>(), "m_Rigidbody", body);
				}
			}
			// A single arbiter goes under the root for the whole level, not one per collider.
			Child<CollisionSoundArbiter>(inRoot, "CollisionSounds");
		}

		/// <summary>The level's dust: particles that a live vacuum's colliders pull in.</summary>
		static public void BuildLevelDust(GameObject inRoot)
		{
			Child<ParticleSystem>(inRoot, "Dust").gameObject.AddComponent<VacuumableParticles>();
		}
	}
}
