/*
 * Checks the game's screens as a player would meet them, at their real screen positions. Raycasts
 * from the event system confirm that each clickable control is what a click at its middle reaches.
 * Screen boxes of graphics, cut to their scroll views, confirm that texts stay on the screen and
 * clear of each other and of what is drawn over them. Each check collects every failure before one
 * assert, so a single run lists them all. The facts open the menus, workshop, tutorial, results
 * and tooltip in order, and call the checks at each state.
 */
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
			// Thirty frames first, so the layout groups have placed every rect before any screen
			// point is read.
			StandIn.Step(30);
			List<RaycastResult> hits = new List<RaycastResult>();
			List<string> missed = new List<string>();
			foreach (Selectable control in inRoot.GetComponentsInChildren<Selectable>())
			{
				Graphic graphic = control.GetComponent<Graphic>();
				if (!control.IsInteractable() || graphic == null || !graphic.raycastTarget)
					continue;
				Vector2 at = BuildRun.ScreenPoint(control);
				// RaycastAll clears the list and refills it sorted with the topmost hit first, so
				// the one list can be reused for every control.
				EventSystem.current.RaycastAll(new PointerEventData(EventSystem.current) { position = at }, hits);
				// IsChildOf is true for the transform itself. A hit on the control or on one of
				// its children, such as a button's label, counts as reaching it.
				if (!new Rect(0, 0, Screen.width, Screen.height).Contains(at) || hits.Count == 0 || !hits[0].gameObject.transform.IsChildOf(control.transform))
					missed.Add(Path(control.transform) + " at " + at + " under " + (hits.Count > 0 ? Path(hits[0].gameObject.transform) : "nothing"));
			}
			Assert.True(missed.Count == 0, string.Join("\n", missed));
		}

		/// <summary>A rect's box on the screen, cut to the views of the scroll rects that hold it.</summary>
		static internal Rect ScreenBox(Component inRect)
		{
			Rect box = Unclipped(inRect);
			// GetComponentsInParent also returns a scroll rect on the rect itself. Each scroll
			// rect's viewport, or the scroll rect when it has none, narrows the box. For example,
			// x 100..300 in a view of 0..200 becomes 100..200.
			foreach (ScrollRect scroll in inRect.GetComponentsInParent<ScrollRect>())
			{
				Rect view = Unclipped(scroll.viewport != null ? (Component) scroll.viewport : scroll);
				box = Box(Mathf.Max(box.xMin, view.xMin), Mathf.Max(box.yMin, view.yMin), Mathf.Min(box.xMax, view.xMax), Mathf.Min(box.yMax, view.yMax));
			}
			return box;
		}

		static private Rect Unclipped(Component inRect)
		{
			Rect rect = ((RectTransform) inRect.transform).rect;
			// Both corners are mapped to the screen, and min and max are taken again because the
			// mapped corners may come out swapped.
			Vector2 min = BuildRun.ScreenPoint(inRect, rect.min), max = BuildRun.ScreenPoint(inRect, rect.max);
			return Box(Mathf.Min(min.x, max.x), Mathf.Min(min.y, max.y), Mathf.Max(min.x, max.x), Mathf.Max(min.y, max.y));
		}

		static private Rect Box(float inXMin, float inYMin, float inXMax, float inYMax)
		{
			// Extents are clamped at zero, so a box cut wholly out of its view has zero width or
			// height, not a negative one. For example, xMin 250 with xMax 200 gives width 0.
			return new Rect(inXMin, inYMin, Mathf.Max(0, inXMax - inXMin), Mathf.Max(0, inYMax - inYMin));
		}

		static private bool Meet(Rect inA, Rect inB)
		{
			// Two boxes meet only when they overlap by more than one pixel on both axes. Edges
			// that touch, or an overlap of 0.5 from rounding, do not count.
			return Mathf.Min(inA.xMax, inB.xMax) - Mathf.Max(inA.xMin, inB.xMin) > 1 && Mathf.Min(inA.yMax, inB.yMax) - Mathf.Max(inA.yMin, inB.yMin) > 1;
		}

		static private bool Holds(Rect inOuter, Rect inInner)
		{
			// The inner box may stick out up to one pixel on each side and still count as held.
			return inInner.xMin >= inOuter.xMin - 1 && inInner.yMin >= inOuter.yMin - 1 && inInner.xMax <= inOuter.xMax + 1 && inInner.yMax <= inOuter.yMax + 1;
		}

		/// <summary>
		/// Every shown text under the root is seen, its box on the screen; no two (neither inside the other) have boxes that
		/// meet, and no shown image drawn after a text (later under the root, not inside it) meets its box; nor does any of the
		/// given images or controls around them, drawn under them, unless it holds the text or the text lies on a panel over it (a shown image that holds the text, not it).
		/// </summary>
		static internal void AssertTextsApart(Component inRoot, params Component[] inAround)
		{
			Rect screen = new Rect(0, 0, Screen.width, Screen.height);
			// Only graphics that would show are kept: active and enabled, not fully transparent,
			// and for texts not blank. Hierarchy order is kept, which is the order they are drawn
			// in.
			List<Graphic> drawn = inRoot.GetComponentsInChildren<Graphic>().Where((g) => g.transform is RectTransform && g.isActiveAndEnabled && g.color.a > 0 && (!(g is TMPro.TMP_Text text) || !string.IsNullOrWhiteSpace(text.text))).ToList();
			// Boxes are indexed in step with drawn.
			List<Rect> boxes = drawn.Select((g) => ScreenBox(g)).ToList();
			List<string> stacked = new List<string>();
			foreach (TMPro.TMP_Text text in inRoot.GetComponentsInChildren<TMPro.TMP_Text>().Where((t) => !string.IsNullOrWhiteSpace(t.text) && t.color.a <= 0))
				stacked.Add(Path(text.transform) + " is transparent");
			for (int i = 0; i < drawn.Count; i++)
			{
				// Only texts are checked, and only those whose box is more than a pixel each way.
				// A text scrolled out of its view is skipped.
				if (!(drawn[i] is TMPro.TMP_Text) || boxes[i].width <= 1 || boxes[i].height <= 1)
					continue;
				if (boxes[i].xMin < screen.xMin - 1 || boxes[i].yMin < screen.yMin - 1 || boxes[i].xMax > screen.xMax + 1 || boxes[i].yMax > screen.yMax + 1)
					stacked.Add(Path(drawn[i].transform) + " off the screen at " + boxes[i]);
				// Only graphics after the text are compared, so each pair of texts is checked
				// once. A background drawn before its text never fails, while an image drawn later
				// and over it does. The text's own children are left out.
				for (int j = i + 1; j < drawn.Count; j++)
					if (!drawn[j].transform.IsChildOf(drawn[i].transform) && Meet(boxes[i], boxes[j]))
						stacked.Add(Path(drawn[i].transform) + (drawn[j] is TMPro.TMP_Text ? " on " : " under ") + Path(drawn[j].transform));
				// A given component counts only when it is active, does not contain the text, and
				// its box meets the text's.
				foreach (Component around in inAround.Where((a) => a.gameObject.activeInHierarchy && !drawn[i].transform.IsChildOf(a.transform) && Meet(boxes[i], ScreenBox(a))))
					if (!drawn[i].GetComponentsInParent<Graphic>().Any((p) => p != drawn[i] && p.isActiveAndEnabled && p.color.a > 0 && !around.transform.IsChildOf(p.transform) && Holds(ScreenBox(p), boxes[i])))
						stacked.Add(Path(drawn[i].transform) + " on " + Path(around.transform));
			}
			Assert.True(stacked.Count == 0, string.Join("\n", stacked));
		}

		[Fact]
		public void MainMenuOptionsChallengesAndCreditsControlsAreEachTopmost()
		{
			Boot();
			// The main menu's parent is checked, so controls beside the menu must also be
			// reachable.
			AssertReachable(Object.FindObjectOfType<global::MainMenuUI>().transform.parent);
			OptionsRun.OpenFromMainMenu();
			AssertReachable(Object.FindObjectOfType<PauseMenuUI>());
			OpenChallenges();
			AssertReachable(Object.FindObjectOfType<ChallengesUI>());
			// the cards' and the popup's texts each in a place of their own
			AssertTextsApart(Object.FindObjectOfType<ChallengesUI>());
			// a click on a card's title opens its popup, whose texts lie clear of its preview and its buttons
			Click(Card(FirstDelivery).transform.Find("Title"));
			ChallengePopupUI popup = Object.FindObjectOfType<ChallengePopupUI>();
			Assert.NotNull(popup);
			AssertReachable(popup);
			// The preview and the two buttons are passed in so the popup's texts are also checked
			// against them.
			AssertTextsApart(popup, Field<RawImage>(popup, "m_PreviewImage"), Field<Button>(popup, "m_BackButton"), Field<Button>(popup, "m_PlayButton"));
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
			TutorialUI tutorial = ui.tutorialUI;
			// Waits up to sixty frames for the tutorial's holder to show before anything is
			// checked.
			GameRun.StepUntil(() => Field<GameObject>(tutorial, "m_Holder").activeSelf, 60);
			AssertReachable(ui);
			// each tutorial step's and the objectives' texts each in a place of their own, and after the last step the tips that its toggle shows
			AssertTextsApart(ui);
			GameRun.StepUntil(() => Field<TMPro.TextMeshProUGUI>(tutorial, "m_Title").text == "Tools", 300);
			AssertTextsApart(ui);
			GameRun.StepUntil(() => Object.FindObjectOfType<MessageObjective>().isListening, 60);
			Press(KeyCode.Alpha2);
			GameRun.StepUntil(() => Field<TMPro.TextMeshProUGUI>(tutorial, "m_Title").text == "Ready", 300);
			StandIn.Step(30);
			AssertTextsApart(ui);
			GameRun.StepUntil(() => Session() is ChallengeSession, 300);
			AssertReachable(ui);
			AssertTextsApart(ui);
			Click(Field<BadgedToggleItem>(tutorial, "m_Toggle").selectable);
			AssertReachable(ui);
			AssertTextsApart(ui);
			Click(Field<Button>(tutorial, "m_SkipButton"));
			Press(KeyCode.Escape);
			AssertReachable(ui.pauseUI);
			AssertTextsApart(ui.pauseUI);
			Press(KeyCode.Escape);
			GoLive();
			// the secret found: its counter and its row
			Enter("Gift", "Package");
			AssertTextsApart(ui);
			Enter("Goal", "Package");
			AssertReachable(ui);
			ShowResults();
			AssertReachable(ui.resultsUI);
			// the objectives', game modes' and score meter's texts each in a place of their own as the meter passes each threshold, and the tag window's categories and tags on its panel over the robot's view
			ResultsScoreMeter meter = Field<ResultsScoreMeter>(ui.resultsUI, "m_ScoreMeter");
			for (int i = 1; i <= 3; i++)
			{
				// Each threshold is read from the meter's own label, and the loop then waits until
				// the shown total reaches it. Twenty more frames let the texts settle before the
				// check.
				int threshold = int.Parse(Field<TMPro.TMP_Text>(meter, "m_ThresholdText" + i).text);
				GameRun.StepUntil(() => int.Parse(Field<TMPro.TMP_Text>(meter, "m_TotalText").text) >= threshold, 600);
				StandIn.Step(20);
				AssertTextsApart(ui.resultsUI);
			}
			Click(BuildRun.Find<Button>(ui.resultsUI, "ChangeTagsButton"));
			Assert.True(Field<GameObject>(ui.resultsUI.GetComponentInChildren<ResultsRobotInfoUI>(), "m_TagWindow").activeSelf);
			// The robot view is passed in, so the tag window's texts may lie over it only on a
			// panel of their own.
			AssertTextsApart(ui.resultsUI, ui.resultsUI.transform.Find("RobotView"));
		}

		[Fact]
		public void PartButtonDraggedFromItsOwnPlaceGivesItsPart()
		{
			PartsUI ui = InventoryRun.LoadSandbox();
			DesktopCamera view = PlayerManager.desktopPlayer.cameraController;
			// The drop point is three units right of the camera's focal point, projected to the
			// screen.
			Part part = BuildRun.DragFromInventory(ui.GetComponentsInChildren<PartButton>()[1], view.camera.WorldToScreenPoint(view.focalPoint + view.camera.transform.right * 3));
			Assert.Equal("Beam", part.metadata.id);
		}

		[Fact]
		public void AButtonsOpenTooltipLetsThePressThroughToIt()
		{
			PartsUI ui = InventoryRun.LoadSandbox();
			PartButton button = ui.GetComponentsInChildren<PartButton>()[1];
			TooltipUI tooltip = PlayerManager.desktopPlayer.UI.GetComponentInChildren<TooltipUI>(true);
			// Putting the mouse on the button is the hover that opens the tooltip, waited for up
			// to 120 frames.
			Input.mousePosition = BuildRun.ScreenPoint(button);
			GameRun.StepUntil(() => tooltip.isOpen, 120);
			StandIn.Step(30);

			// the tooltip's corner lies over the button: a drag from there still takes the part, and the tooltip stays open meanwhile;
			// the tooltip's texts each in a place of their own
			AssertTextsApart(tooltip);
			// The tooltip holder's local origin, on the screen.
			Vector2 over = BuildRun.ScreenPoint(tooltip.transform.Find("Holder"), Vector2.zero);
			// The offset from the button's screen point is tested against the button's own rect,
			// to show that the tooltip's corner lies over it.
			Assert.True(((RectTransform) button.transform).rect.Contains(over - BuildRun.ScreenPoint(button)));
			Assert.True(tooltip.isOpen);
			DesktopCamera view = PlayerManager.desktopPlayer.cameraController;
			BuildRun.DragMouse(over, view.camera.WorldToScreenPoint(view.focalPoint + view.camera.transform.right * 3));
			// Single fails unless exactly one part was put on a robot by the drag.
			Part part = Object.FindObjectsOfType<Part>().Single((p) => p.robot != null);
			Assert.Equal("Beam", part.metadata.id);
		}
	}
}
