/*
 * Checks the main menu's screens through clicks and key presses: the challenges screen with its
 * locked cards and popup, the build's scene list and the scene it loads, the version label, the
 * quit question, and the Lorbetor Repair group. The repair test plays one challenge from its popup
 * through intro, tutorial, reset and completion and back to the popup. The statically imported
 * ChallengeRun helpers open screens, find cards and buttons, and read private fields by name.
 */
using System.Linq;
using Lorbetor.Host;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Lorbetor.Tests.ChallengeRun;

namespace Lorbetor.Tests
{
	public class MenuTests
	{
		[Fact]
		public void ChallengesScreenShowsTheCampaignWithItsChallengesLockedByBits()
		{
			OpenChallenges();
			// the scene list's place behind the screen takes no click
			Click(Object.FindObjectOfType<SceneListUI>().items.First(b => b.label.text == "HumanPark_Cooked"));
			StandIn.Step(30);
			// After thirty frames loadingIndex is still -1, so no scene load began.
			Assert.Equal(-1, SceneLoader.I.loadingIndex);

			Assert.Equal("Robot Training", Field<TMP_Text>(Object.FindObjectOfType<ChallengeSelectSource>(), "m_TitleText").text);
			Assert.False(IsLocked(Card(FirstDelivery)));
			// With no bits earned, as the 0 count below shows, only the first challenge is open
			// and Collector's card is locked.
			Assert.True(IsLocked(Card(Collector)));
			Assert.Equal("0", Field<TMP_Text>(Object.FindObjectOfType<ChallengesUI>(), "m_CurrentBitsText").text);

			ChallengePopupUI popup = OpenPopup(FirstDelivery);
			Assert.True(popup.gameObject.activeInHierarchy);
			Assert.Equal(FirstDelivery, Field<TMP_Text>(popup, "m_TitleText").text);
			Assert.Equal("Deliver the package to the goal", Field<TMP_Text[]>(popup, "m_ObjectiveDescr")[0].text);
			Assert.True(Field<Button>(popup, "m_PlayButton").interactable);

			// on the first menu shown, Escape closes the popup, and a second one the challenges screen for the main menu
			Press(KeyCode.Escape);
			Assert.False(popup.gameObject.activeInHierarchy);
			Press(KeyCode.Escape);
			// A SandboxButton appearing anywhere marks the main menu as shown again.
			GameRun.StepUntil(() => Object.FindObjectsOfType<Button>().Any(b => b.name == "SandboxButton"));
		}

		[Fact]
		public void SceneListShowsTheBuildsScenesAndLoadsTheOneClicked()
		{
			Boot();
			SceneListUI list = Object.FindObjectOfType<SceneListUI>();
			// The list must hold exactly these scenes in exactly this order.
			Assert.Equal(new[] { "Splash", "Loader", "MainMenu", "FirstDelivery_Cooked", "Collector_Cooked", "Sandbox_Cooked", "Props_Cooked", "HumanPark_Cooked", "HumanStage_Cooked", "RuleScriptLevel" }, list.items.Select(b => b.label.text));

			Click(list.items.First(b => b.label.text == "Collector_Cooked"));
			// A challenge loaded this way starts in its intro or its tutorial, so either session
			// ends the wait.
			GameRun.StepUntil(() => Session() is IntroSession || Session() is TutorialSession);
			Assert.Equal("Assets/Scenes/Challenges/Collector_Cooked.unity", SceneManager.GetActiveScene().path);
			// The scene's ChallengeManager must hold the very Collector asset that Resources
			// loads.
			Assert.Same(Resources.Load<ChallengeMetadata>("Challenges/Collector"), Field<ChallengeMetadata>(Object.FindObjectOfType<ChallengeManager>(), "m_Metadata"));
		}

		[Fact]
		public void VersionLabelShowsTheShippedVersion()
		{
			Boot();
			Assert.Equal("1.0.0", Object.FindObjectOfType<VersionText>().GetComponent<TMP_Text>().text);
		}

		[Fact]
		public void QuitAsksToConfirmAndEndsTheProgram()
		{
			Boot();
			Click(ButtonNamed("QuitButton"));
			StandIn.Step(30);
			Assert.Equal("Quit Lorbetor?", Field<TMP_Text>(ConfirmPanelGetter.current, "m_TitleText").text);
			Click(Field<Button>(ConfirmPanelGetter.current, "m_CancelButton"));
			StandIn.Step(30);
			// Cancel closes the question without a quit request, and the menu stays.
			Assert.False(StandIn.QuitRequested);
			Assert.True(Game.AtMainMenu());

			Click(ButtonNamed("QuitButton"));
			StandIn.Step(30);
			Click(Field<Button>(ConfirmPanelGetter.current, "m_ConfirmButton"));
			// After the confirm, the program's run ends with exit code 0 and the host logs the
			// quit.
			Assert.Equal(0, Program.Run());
			Assert.Contains(StandIn.Log, l => l.Value == "[Host] The game quit");
		}

		[Fact]
		public void RepairGroupOpensItsPopupListingItsChallenges()
		{
			OpenChallenges();
			LorbetorRepairSelectionGroup group = Object.FindObjectOfType<LorbetorRepairSelectionGroup>();
			Assert.Equal("Lorbetor Repair", Text(group, "Title"));

			Click(group.GetComponent<Button>());
			StandIn.Step(5);
			LorbetorRepairPopUpUI popup = Object.FindObjectOfType<LorbetorRepairPopUpUI>();
			Assert.Equal("Lorbetor Repair", Field<TMP_Text>(popup, "m_TitleText").text);
			LorbetorRepairSelectItem[] items = Object.FindObjectsOfType<LorbetorRepairSelectItem>();
			// This assert also fixes the order the steps below rely on: items[0] is the Delivery
			// Bot and items[1] the Bell Bot.
			Assert.Equal(new[] { "Repair the Delivery Bot", "Repair the Bell Bot" }, items.Select(i => Text(i, "Title")));
			// a header bit for each of them
			Assert.Equal(2, Field<ChallengeUIObjective_Anim[]>(popup, "m_HeaderBits").Count((b) => b.gameObject.activeSelf));
			// Play disabled while nothing is picked; a click on an item picks it (its frame lit) and enables Play,
			// a click on the other picks that one instead, and a second click on it unpicks it
			Button play = Field<Button>(popup, "m_PlayButton");
			Toggle item = items[0].GetComponent<Toggle>(), other = items[1].GetComponent<Toggle>();
			Assert.False(item.isOn || play.interactable);
			Click(item);
			// A picked item's frame graphic is at full alpha, an unpicked one's at zero.
			Assert.True(item.isOn && item.graphic.canvasRenderer.GetAlpha() == 1 && play.interactable);
			Click(other);
			Assert.True(other.isOn && !item.isOn && item.graphic.canvasRenderer.GetAlpha() == 0 && play.interactable);
			Click(other);
			// A second click on the picked item turns it off, and with nothing picked Play is no
			// longer interactable.
			Assert.False(other.isOn || other.graphic.canvasRenderer.GetAlpha() != 0 || play.interactable);

			Click(Field<Button>(Object.FindObjectOfType<LorbetorRepairSelectionSource>(), "m_BackButton"));
			Assert.False(popup.gameObject.activeSelf);
			// opened again, Escape closes it too
			Click(group.GetComponent<Button>());
			StandIn.Step(5);
			Press(KeyCode.Escape);
			Assert.False(popup.gameObject.activeSelf);
			// opened again, the item last picked plays its challenge
			Click(group.GetComponent<Button>());
			StandIn.Step(5);
			Click(other);
			// other is picked first, then item, so the pick that plays is the last one, the
			// Delivery Bot.
			Click(item);
			Click(play);
			// While the scene loads, the ChallengeManager may be missing or hold no metadata,
			// hence the null checks before the title is compared.
			GameRun.StepUntil(() => Object.FindObjectOfType<ChallengeManager>() != null && Field<ChallengeMetadata>(Object.FindObjectOfType<ChallengeManager>(), "m_Metadata")?.title == "Repair the Delivery Bot");
			// after its intro, skipped, the shipped Delivery Bot is the build robot, with its script beside it; its tutorial shows
			// Reset while the robot is mended
			GameRun.StepUntil(() => Session() is IntroSession);
			Press(KeyCode.Escape);
			Button reset = Field<Button>(PlayerManager.activePlayer.playerUI.objectivesUI, "m_ResetButton");
			GameRun.StepUntil(() => Session() is TutorialSession && reset.gameObject.activeSelf, 300);
			// Reads the build robot's part ids in part order; it gives null while there is no
			// build robot, which the wait below tolerates through its == true test.
			System.Func<string[]> parts = () => RobotManager.I.buildRobot?.parts.Select((p) => p.metadata.id).ToArray();
			Assert.Equal(new[] { "DCMotor", "Microcontroller" }, parts());
			string script = IOUtil.LorbetorRepairRobotsDirectory + "/deliver.py";
			// Both paths go through GetFullPath so that relative segments or separators don't make
			// the same file compare unequal; parts[1] is the Microcontroller.
			Assert.Equal(System.IO.Path.GetFullPath(script), System.IO.Path.GetFullPath(ScriptRig.ScriptPath(RobotManager.I.buildRobot.parts[1])));
			Assert.Contains("lorbetor.port(1)", System.IO.File.ReadAllText(script));
			// its microcontroller taken off and a beam added, Reset puts the robot back, and the tutorial starts again with
			// Reset shown
			BuildRun.Trash(RobotManager.I.buildRobot.parts[1]);
			BuildRun.Attach(RobotManager.I.buildRobot.parts[0], 4, "Beam", 1);
			Assert.Equal(new[] { "DCMotor", "Beam" }, parts());
			Click(reset);
			// Reset restores both parts and restarts the tutorial; the wait fails after 300 frames
			// if either never shows.
			GameRun.StepUntil(() => parts()?.SequenceEqual(new[] { "DCMotor", "Microcontroller" }) == true && reset.gameObject.activeSelf, 300);
			// one session runs: going live is answered once
			int live = 0;
			System.Action count = () => live++;
			// Counts Cmd_PlayLive messages on the root messenger while live is switched on and
			// then off; a count of one means going live sends it once and leaving live sends none.
			BeauCast.Messenger.Root.Register(MusicManager.Message.Cmd_PlayLive, count);
			ScriptRig.SetLive(true);
			ScriptRig.SetLive(false);
			// Deregistered before the assert, so a failed count leaves no handler behind for later
			// tests.
			BeauCast.Messenger.Root.Deregister(MusicManager.Message.Cmd_PlayLive, count);
			Assert.Equal(1, live);
			// Reset stays shown in the step that waits for the mend; a wheel on its shaft mends it: the tutorial ends, and Reset
			// with it
			GameRun.StepUntil(() => Object.FindObjectOfType<PlaceObjective>().isListening, 300);
			Assert.True(reset.gameObject.activeSelf);
			BuildRun.Attach(RobotManager.I.buildRobot.parts[0], 0, "Block", 1);
			GameRun.StepUntil(() => Session() is ChallengeSession, 300);
			Assert.False(reset.gameObject.activeSelf);
			// the challenge's main menu button goes back to the popup, titled with its group;
			// live, the level's bell rung, the Bell Bot's objective, not the Delivery Bot's: back in the popup, no item, bit on the
			// group's card or header bit is filled, the header bits' Filled part hidden, and each challenge's card shows its one bit
			GoLive();
			Enter("Bell", "Package");
			Click(ButtonNamed("MainMenuButton"));
			GameRun.StepUntil(() => Lorbetor.Host.Game.AtMainMenu() && Object.FindObjectOfType<LorbetorRepairPopUpUI>() != null);
			// Sixty frames let the popup's bits settle before they are read.
			StandIn.Step(60);
			popup = Object.FindObjectOfType<LorbetorRepairPopUpUI>();
			Assert.Equal("Lorbetor Repair", Field<TMP_Text>(popup, "m_TitleText").text);
			ChallengeUIObjective_Anim[] header = Field<ChallengeUIObjective_Anim[]>(popup, "m_HeaderBits");
			items = Object.FindObjectsOfType<LorbetorRepairSelectItem>();
			ObjectiveCompletionUI[] cardBits = Field<ObjectiveCompletionUI[]>(Object.FindObjectOfType<LorbetorRepairSelectionGroup>(), "m_ObjectiveCompletion");
			for (int i = 0; i < 2; i++)
			{
				Assert.False(header[i].IsFilled || header[i].transform.Find("Filled").gameObject.activeSelf || BitFilled(items[i].gameObject, 0));
				ChallengeUIObjective_Anim[] bits = Field<ChallengeUIObjective_Anim[]>(cardBits[i], "m_ObjectiveBits");
				// On each card only the first bit is shown and empty; the second and third are
				// hidden or filled.
				Assert.Equal(new[] { true, false, false }, bits.Select((b) => b.gameObject.activeSelf && !b.IsFilled));
			}
		}
	}
}
