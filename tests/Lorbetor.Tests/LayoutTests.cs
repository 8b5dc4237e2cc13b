using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Lorbetor.Tests.ChallengeRun;

namespace Lorbetor.Tests
{
	/// <summary>
	/// The screens laid out as the editor would: every control that a player clicks is the topmost thing under the mouse at its
	/// own middle, on the screen; the lists of the UI laid out by their layout groups give each item a place of its own.
	/// </summary>
	public class LayoutTests
	{
		/// <summary>
		/// Every active, interactable control under the root that the pointer can find (its graphic a raycast target) lies on
		/// the screen, topmost at its middle (a child of it may be hit).
		/// </summary>
		static private void AssertReachable(Component inRoot)
		{
			StandIn.Step(30);
			List<RaycastResult> hits = new List<RaycastResult>();
			List<string> missed = new List<string>();
			foreach (Selectable control in inRoot.GetComponentsInChildren<Selectable>())
			{
				Graphic graphic = control.GetComponent<Graphic>();
				if (!control.IsInteractable() || graphic == null || !graphic.raycastTarget)
					continue;
				Vector2 at = BuildRun.ScreenPoint(control);
				EventSystem.current.RaycastAll(new PointerEventData(EventSystem.current) { position = at }, hits);
				if (!new Rect(0, 0, Screen.width, Screen.height).Contains(at) || hits.Count == 0 || !hits[0].gameObject.transform.IsChildOf(control.transform))
					missed.Add(Path(control.transform) + " at " + at + " under " + (hits.Count > 0 ? Path(hits[0].gameObject.transform) : "nothing"));
			}
			Assert.True(missed.Count == 0, string.Join("\n", missed));
		}

		/// <summary>
		/// No two shown texts under the root (neither inside the other) are drawn on one spot: their middles lie apart; nor is a
		/// text drawn under a later sibling's shown image on its spot.
		/// </summary>
		static internal void AssertTextsApart(Component inRoot)
		{
			List<TMPro.TMP_Text> texts = inRoot.GetComponentsInChildren<TMPro.TMP_Text>().Where((t) => !string.IsNullOrWhiteSpace(t.text)).ToList();
			List<Vector2> middles = texts.Select((t) => BuildRun.ScreenPoint(t)).ToList();
			List<string> stacked = new List<string>();
			for (int i = 0; i < texts.Count; i++)
			{
				for (int j = i + 1; j < texts.Count; j++)
					if (!texts[i].transform.IsChildOf(texts[j].transform) && !texts[j].transform.IsChildOf(texts[i].transform)
						&& (middles[i] - middles[j]).magnitude < 12)
						stacked.Add(Path(texts[i].transform) + " on " + Path(texts[j].transform));
				Transform parent = texts[i].transform.parent;
				for (int k = texts[i].transform.GetSiblingIndex() + 1; k < parent.childCount; k++)
				{
					Graphic over = parent.GetChild(k).GetComponent<Graphic>();
					if (over != null && !(over is TMPro.TMP_Text) && over.isActiveAndEnabled && over.color.a > 0 && (BuildRun.ScreenPoint(over) - middles[i]).magnitude < 12)
						stacked.Add(Path(texts[i].transform) + " under " + over.name);
				}
			}
			Assert.True(stacked.Count == 0, string.Join("\n", stacked));
		}

		[Fact]
		public void MainMenuOptionsChallengesAndCreditsControlsAreEachTopmost()
		{
			Boot();
			AssertReachable(Object.FindObjectOfType<global::MainMenuUI>().transform.parent);
			OptionsRun.OpenFromMainMenu();
			AssertReachable(Object.FindObjectOfType<PauseMenuUI>());
			OpenChallenges();
			AssertReachable(Object.FindObjectOfType<ChallengesUI>());
			// the cards' and the popup's texts each in a place of their own
			AssertTextsApart(Object.FindObjectOfType<ChallengesUI>());
			ChallengePopupUI popup = OpenPopup(FirstDelivery);
			AssertReachable(popup);
			AssertTextsApart(popup);
			Click(Field<Button>(popup, "m_BackButton"));
			Click(Card("Lorbetor Repair").GetComponentInChildren<Button>());
			AssertTextsApart(Object.FindObjectOfType<LorbetorRepairPopUpUI>());
		}

		[Fact]
		public void DesktopScreensTabsBarsAndBrowserControlsAreEachTopmost()
		{
			BuildRun.Workshop();
			DesktopUI ui = PlayerManager.desktopPlayer.UI;
			AssertReachable(ui);
			foreach (string tab in new[] { "PaintTab", "ConstructsTab", "PropertiesTab", "ControlsTab" })
			{
				InventoryRun.OpenTab(tab);
				AssertReachable(ui);
			}
			// the robot browser's panel covers the controls tab's
			InventoryRun.OpenTab("InventoryTab");
			BuildRun.OpenRobotBrowser();
			AssertReachable(ui);
		}

		[Fact]
		public void ChallengeTutorialHUDPauseAndResultsControlsAreEachTopmost()
		{
			OpenChallenges();
			Play<TutorialSession>(FirstDelivery);
			DesktopUI ui = PlayerManager.desktopPlayer.UI;
			GameRun.StepUntil(() => Field<GameObject>(ui.tutorialUI, "m_Holder").activeSelf, 60);
			AssertReachable(ui);
			// the tutorial step's and the objectives' texts each in a place of their own
			AssertTextsApart(ui);
			Click(Field<Button>(ui.tutorialUI, "m_SkipButton"));
			GameRun.StepUntil(() => Session() is ChallengeSession);
			AssertReachable(ui);
			Press(KeyCode.Escape);
			AssertReachable(ui.pauseUI);
			AssertTextsApart(ui.pauseUI);
			Press(KeyCode.Escape);
			GoLive();
			Enter("Goal", "Package");
			AssertReachable(ui);
			ShowResults();
			AssertReachable(ui.resultsUI);
			// the objectives', game modes' and score meter's texts each in a place of their own, and the tag window's categories and tags
			AssertTextsApart(ui.resultsUI);
			Click(BuildRun.Find<Button>(ui.resultsUI, "ChangeTagsButton"));
			Assert.True(ui.resultsUI.transform.Find("RobotInfo/TagWindow").gameObject.activeSelf);
			AssertTextsApart(ui.resultsUI);
		}

		[Fact]
		public void PartButtonDraggedFromItsOwnPlaceGivesItsPart()
		{
			PartsUI ui = InventoryRun.LoadSandbox();
			DesktopCamera view = PlayerManager.desktopPlayer.cameraController;
			Part part = BuildRun.DragFromInventory(ui.GetComponentsInChildren<PartButton>()[1], view.camera.WorldToScreenPoint(view.focalPoint + view.camera.transform.right * 3));
			Assert.Equal("Beam", part.metadata.id);
		}

		[Fact]
		public void AButtonsOpenTooltipLetsThePressThroughToIt()
		{
			PartsUI ui = InventoryRun.LoadSandbox();
			PartButton button = ui.GetComponentsInChildren<PartButton>()[1];
			TooltipUI tooltip = PlayerManager.desktopPlayer.UI.GetComponentInChildren<TooltipUI>(true);
			Input.mousePosition = BuildRun.ScreenPoint(button);
			GameRun.StepUntil(() => tooltip.isOpen, 120);
			StandIn.Step(30);

			// the tooltip's corner lies over the button: a drag from there still takes the part, and the tooltip stays open meanwhile;
			// the tooltip's texts each in a place of their own
			AssertTextsApart(tooltip);
			Vector2 over = BuildRun.ScreenPoint(tooltip.transform.Find("Holder"), Vector2.zero);
			Assert.True(((RectTransform) button.transform).rect.Contains(over - BuildRun.ScreenPoint(button)));
			Assert.True(tooltip.isOpen);
			DesktopCamera view = PlayerManager.desktopPlayer.cameraController;
			BuildRun.DragMouse(over, view.camera.WorldToScreenPoint(view.focalPoint + view.camera.transform.right * 3));
			Part part = Object.FindObjectsOfType<Part>().Single((p) => p.robot != null);
			Assert.Equal("Beam", part.metadata.id);
		}
	}
}
