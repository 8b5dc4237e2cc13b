/*
 * These helpers drive the parts inventory and the desktop screen the way a player does. The Load
 * methods boot into a sandbox, or into the first challenge's build phase, and return its PartsUI.
 * The other helpers click buttons and toggles, type into fields and move the mouse, and each one
 * steps afterwards so the UI has settled when it returns. WinFirstChallenge and LeaveSandbox chain
 * the challenge flow back to the challenges screen. A fresh data folder is made unless one is
 * passed in, so tests that reuse a folder see what an earlier load saved.
 */
using System.Collections.Generic;
using System.Linq;
using Lorbetor.Host;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Lorbetor.Tests
{
	/// <summary>
	/// Opens the sandbox from the main menu; and reads and drives the parts inventory as
	/// the player sees it.
	/// </summary>
	static public class InventoryRun
	{
		static public PartsUI LoadSandbox(string inDataRoot = null)
		{
			Game.Boot(inDataRoot ?? GameRun.NewDataRoot());
			GameRun.StepUntil(Game.AtMainMenu);
			// Settings are reset once the menu is up, so a reused data folder still starts the
			// build with default settings.
			GameSettings.ResetAll();
			BuildRun.Enter();
			return PlayerManager.activePlayer.playerUI.partsUI;
		}

		/// <summary>Plays the first challenge from the main menu on the given data folder, to its build phase (the inventory keeps its locks there).</summary>
		static public PartsUI LoadChallenge(string inDataRoot = null)
		{
			ChallengeRun.Restart(inDataRoot ?? GameRun.NewDataRoot());
			ChallengeRun.ShowChallenges();
			ChallengeRun.PlayToBuildPhase(ChallengeRun.FirstDelivery);
			return PlayerManager.activePlayer.playerUI.partsUI;
		}

		/// <summary>
		/// From the first challenge's build phase, wins it (its package pushed into the goal, the results closed) and goes back
		/// to the challenges screen: the bits it earned open the next group of challenges, and the screen unlocks the group's
		/// inventory (the cosmetics) as gifts.
		/// </summary>
		static public void WinFirstChallenge()
		{
			ChallengeRun.GoLive();
			ChallengeRun.Enter("Goal", "Package");
			ResultsUI results = ChallengeRun.ShowResults();
			ChallengeRun.Click(ChallengeRun.Field<Toggle>(results, "m_SaveOnContinue"));
			ChallengeRun.Click(ChallengeRun.Field<Button>(results, "m_DoneButton"));
			// This waits for the main menu and for the first delivery's card, then 120 more steps
			// before the caller goes on.
			GameRun.StepUntil(() => Game.AtMainMenu() && ChallengeRun.Card(ChallengeRun.FirstDelivery) != null);
			StandIn.Step(120);
		}

		/// <summary>From the sandbox back to the main menu through the pause menu, and on to the challenges screen.</summary>
		static public void LeaveSandbox()
		{
			ChallengeRun.ReturnFromPauseMenu();
			GameRun.StepUntil(Game.AtMainMenu);
			ChallengeRun.ShowChallenges();
		}

		/// <summary>Names of the part buttons on the page shown.</summary>
		static public List<string> Shown(PartsUI inUI)
		{
			// Inactive objects are not returned, so only the page shown is listed, in hierarchy
			// order, which is the order the asserts compare against.
			return inUI.GetComponentsInChildren<PartButton>().Select((b) => b.metadata.id).ToList();
		}

		static public PartButton Button(PartsUI inUI, string inId)
		{
			// First throws when no shown button has that id.
			return inUI.GetComponentsInChildren<PartButton>().First((b) => b.metadata.id == inId);
		}

		static public void SelectCategory(PartsUI inUI, string inName)
		{
			ChallengeRun.Click(inUI.GetComponentInChildren<CategoryListUI>().items.First((c) => c.databaseNode.data.displayName == inName).selectable);
			StandIn.Step();
		}

		static public TMP_InputField Field(Component inUI, string inName)
		{
			return inUI.GetComponentsInChildren<TMP_InputField>().First((f) => f.name == inName);
		}

		/// <summary>Types a value into a field and leaves it with Return, as the player edits the search or the filter's max cost or mass (Backspace clears it).</summary>
		static public void Edit(TMP_InputField inField, string inText)
		{
			// An empty text is sent as a single backspace, so Edit(field, "") clears the field.
			BuildRun.Type(inField, inText.Length > 0 ? inText : "\b");
			StandIn.Step();
		}
	
		/// <summary>A left click in the build view, where the mouse is if it is over the view, else in the view's middle: pressed for a frame, then let go.</summary>
		static public void Click()
		{
			DesktopViewport view = PlayerManager.desktopPlayer.UI.viewport;
			List<RaycastResult> hits = new List<RaycastResult>();
			EventSystem.current.RaycastAll(new PointerEventData(EventSystem.current) { position = Input.mousePosition }, hits);
			// The mouse is moved to the view's middle only when the topmost UI hit under it is not
			// the view. The step lets that move register before the press.
			if (hits.Count == 0 || hits[0].gameObject != view.gameObject)
			{
				Input.mousePosition = BuildRun.ScreenPoint(view);
				StandIn.Step();
			}
			PlayerRun.Tap(KeyCode.Mouse0);
			StandIn.Step(2);
		}
	
		/// <summary>Opens a tab of the desktop screen with its toggle on the top bar.</summary>
		static public void OpenTab(string inTab)
		{
			ChallengeRun.Click(BuildRun.Find<Toggle>(PlayerManager.desktopPlayer.UI, inTab));
			StandIn.Step(2);
		}

		/// <summary>Opens the paint tab from the top bar; returns its paint theme panel.</summary>
		static public Transform OpenPaintThemes()
		{
			OpenTab("PaintTab");
			return PlayerManager.desktopPlayer.UI.GetComponentInChildren<PaintTabUI>().transform.Find("Themes");
		}

		static public void Press(Transform inRoot, string inButton)
		{
			ChallengeRun.Click(inRoot.Find(inButton));
			StandIn.Step();
		}

		/// <summary>Picks a colour for a colour button: its toggle opens the palette, a swatch is clicked, the toggle closes it.</summary>
		static public void PickColor(Transform inColorButton, Color inColor)
		{
			UnityEngine.UI.Toggle toggle = inColorButton.GetComponent<UnityEngine.UI.Toggle>();
			ChallengeRun.Click(toggle);
			StandIn.Step();
			Transform palette = PlayerManager.desktopPlayer.UI.GetComponentInChildren<ColorPalettePickerUI>().transform;
			// Swatches are named by their RRGGBB hex, so Color.green looks for Colors/00FF00.
			Press(palette, "Colors/" + ColorUtility.ToHtmlStringRGB(inColor));
			ChallengeRun.Click(toggle);
			StandIn.Step();
		}

		/// <summary>Takes a part from the inventory and places it; returns the placed part.</summary>
		static public Part PlacePart(PartsUI inUI, string inId)
		{
			ChallengeRun.Click(Button(inUI, inId));
			StandIn.Step(2);
			// The part is read before the click, from the last robot's first part, since the
			// button's click makes the held robot that the view click then places.
			Part part = RobotManager.I.robots.Last().parts[0];
			Click();
			return part;
		}
	}
}
