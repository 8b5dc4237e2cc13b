/*
 * One test walks from the main menu into a level and through to its results. On the way it checks
 * the menu music, the scenery settling, the campaign camera hover, the debug tools and the
 * scrolling snapshots. The bare calls such as Field, Press, GoLive and Enter come in through the
 * static import of ChallengeRun. Field reads a private field by name. Dispose resets the game
 * settings, and xUnit calls it after each test, so keys such as F12 leave nothing behind.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Lorbetor.Tests.ChallengeRun;

namespace Lorbetor.Tests
{
	public class SceneryTests : System.IDisposable
	{
		public void Dispose()
		{
			GameSettings.ResetAll();
		}

		/// <summary>The main menu plays its music and its scenery settles, the results scroll the level's snapshots, the debug tools count and log.</summary>
		[Fact]
		public void MenuScenerySettlesResultsScrollSnapshotsAndDebugToolsShow()
		{
			OpenChallenges();
			Assert.True(Field<Beaudio.AudioHandle>(Object.FindObjectOfType<MainMenuMusic>(), "m_Music").IsPlaying());
			GameObject box = GameObject.Find("CardboardBox0");
			Vector3 start = box.transform.position;
			// The box is dropped to y -20 and within two frames is back at its start.
			box.transform.position = new Vector3(start.x, -20, start.z);
			StandIn.Step(2);
			Assert.Equal(start, box.transform.position);

			Camera camera = Field<Camera>(Object.FindObjectOfType<global::MainMenuUI>(true), "m_Camera");
			Vector3 rest = camera.transform.position;
			CampaignCamHover campaign = Object.FindObjectsOfType<CampaignCamHover>().First();
			// The mouse rests over a campaign for 60 frames, and the menu camera slides 1.3 along
			// its own forward.
			Input.mousePosition = BuildRun.ScreenPoint(campaign);
			StandIn.Step(60);
			Assert.True(Vector3.Distance(rest + camera.transform.forward * 1.3f, camera.transform.position) < 0.01f);
			// the campaign's title, then its hint, fade in once the camera has slid in
			Text hint = Field<Text>(Object.FindObjectOfType<CampaignCam>(), "m_ClickText");
			// The step limit is 60.
			GameRun.StepUntil(() => hint.color.a == 1, 60);

			PlayToBuildPhase(FirstDelivery);
			InventoryRun.PlacePart(PlayerManager.activePlayer.playerUI.partsUI, "Block");
			// Z undoes the placed block, and the undo shows up in the log text. F12 shows the
			// debug tools with the FPS counter, and the second F12 hides them again.
			Press(KeyCode.Z);
			Press(KeyCode.F12);
			StandIn.Step(30);
			Assert.StartsWith("FPS: ", Object.FindObjectOfType<FPSCounter>().tm.text);
			Assert.Contains(Object.FindObjectsOfType<TMPro.TMP_Text>(), t => t.name == "Text" && t.text.StartsWith("Undid Modify Build"));
			Press(KeyCode.F12);

			GoLive();
			Enter("Goal", "Package");
			ShowResults();
			ResultsImageScroll scroll = Object.FindObjectOfType<ResultsImageScroll>();
			RawImage snapshot = Field<RawImage[]>(scroll, "m_Images")[0];
			Assert.True(snapshot.enabled);
			// The first snapshot image shows the level camera trigger's render texture.
			Assert.Same(Object.FindObjectOfType<LevelCamTrigger>().renderTexture, snapshot.texture);
			float x = ((RectTransform) scroll.transform).anchoredPosition.x;
			StandIn.Step(10);
			// Over ten frames, the anchored x falls, so the strip scrolls toward negative x.
			Assert.True(((RectTransform) scroll.transform).anchoredPosition.x < x);
		}
	}
}
