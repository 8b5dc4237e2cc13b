/*
 * Builds the main menu scene entirely in code. Menu.UI makes each RectTransform child, components
 * are added to it, their fields are filled by name with StandIn.Set, and button clicks are bound
 * as persistent listeners. BuildMainMenu calls the panel builders, which only create objects and
 * leave them at default places. LayOut runs last and finds those objects again by path, so a name
 * changed in a builder must change in LayOut too. WirePause takes a flag for use in a level, where
 * the pause menu gains return buttons beside its pause buttons and a tutorial reset.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Lorbetor.Host
{
	static public partial class Scenes
	{
		/// <summary>
		/// The main menu: its manager, the main menu panel (challenges, options, credits, quit), the challenges panel
		/// (campaigns, their challenge cards, the challenge popup), the options (pause menu), the credits, the scene list and the version label.
		/// </summary>
		static private void BuildMainMenu(Scene scene)
		{
			// The root carries the menu's controllers, while the canvas is a separate scene root
			// holding the panels.
			GameObject root = new GameObject("MainMenu");
			root.AddComponent<PreloadController>();
			root.AddComponent<DebugCommandParser>();
			MainMenuManager manager = root.AddComponent<MainMenuManager>();

			Scenes.BuildEventSystem();
			RectTransform canvas = Menu.Canvas("Canvas");
			// drawn in this order: the scene list under the screens, the options and their questions over all
			global::MainMenuUI mainMenu = Menu.BuildMainMenuPanel(canvas);
			MenuExtras.BuildSceneList(canvas);
			ChallengesUI challenges = Menu.BuildChallengesPanel(canvas);
			GameObject credits = Menu.BuildCredits(canvas);
			ConfirmPanel confirm = Menu.BuildOptions(canvas);
			// Needs the confirm panel that BuildOptions just returned, so it must come after it.
			MenuExtras.BuildQuit(mainMenu.transform, confirm);
			BuildVersionLabel(canvas.gameObject);

			// Menu.UI creates a new CreditsButton under the panel here rather than looking one up.
			Button creditsButton = Menu.UI<Button>(mainMenu.transform, "CreditsButton");
			// A click calls credits.SetActive(true), and the credits' own back button calls
			// SetActive(false).
			StandIn.AddPersistentListener(creditsButton.onClick, credits.SetActive, true);
			Button sandboxButton = Menu.UI<Button>(mainMenu.transform, "SandboxButton");
			// The trigger lives on the button's own object, and its LoadSandbox is the click
			// handler.
			StandIn.AddPersistentListener(sandboxButton.onClick, sandboxButton.gameObject.AddComponent<LoadSandboxTrigger>().LoadSandbox);
			BuildPlatformSwitch(mainMenu.gameObject, PlatformMode.VR, PlatformMode.Desktop);

			StandIn.Set(Scenes.Child<MainMenuMusic>(root, "Music"), "m_MenuMusic", Beaudio.AudioEventID.mus_main_menu);
			// the menu's room is a playspace that its rule table sets live, which starts the music
			root.AddComponent<Playspace>();
			BuildRuleScriptSystem(new GameObject("RuleScript"), root, "c4a81e27-6f3d-4b92-a0e5-9d17b3c62f08");
			ScriptEntity("MainMenuRoom", "MainMenu/MainMenu");
			// The manager reaches the two panels through these fields.
			StandIn.Set(manager, "m_MainMenuUI", mainMenu);
			StandIn.Set(manager, "m_DesktopChallengesUI", challenges);
			BuildMenuScenery(root, mainMenu, challenges);
			// Runs last because it finds every object by its path under the canvas, so all panels
			// must already exist.
			Menu.LayOut(canvas);
		}
	}

	/// <summary>The main menu's objects, as its scene holds them.</summary>
	static internal class Menu
	{
		/// <summary>
		/// Always creates a fresh child with the given name and adds T to it. Calling it twice with
		/// one name gives two siblings of that name, and a Find by that name reaches only one of
		/// them.
		/// </summary>
		static public T UI<T>(Transform parent, string name) where T : Component
		{
			return UI(parent, name).gameObject.AddComponent<T>();
		}

		/// <summary>
		/// The RectTransform passed to the constructor makes the object a UI element. SetParent
		/// with false keeps its local position and scale rather than its world ones. With a null
		/// parent the object stays at the scene root.
		/// </summary>
		static public RectTransform UI(Transform parent, string name)
		{
			GameObject go = new GameObject(name, typeof(RectTransform));
			if (parent != null)
				go.transform.SetParent(parent, false);
			return (RectTransform) go.transform;
		}

		static public RectTransform Canvas(string name)
		{
			// The canvas object is made at the scene root and then handed to ScreenCanvas.
			return Scenes.ScreenCanvas(UI(null, name).gameObject);
		}

		/// <summary>
		/// Where the main menu's pieces sit on the screen: its buttons down the middle, the platform switch at the top right;
		/// the challenges screen over a backdrop, its cards in a grid right of the campaigns (a group's unlock groups one under another, each its icon left of its title; a repair item's thumbnail left of its texts), its popups in the middle; the options' settings
		/// in columns, the key bindings on the right; the confirm panel in the middle; the credits over a backdrop; the scene list along the bottom.
		/// </summary>
		static public void LayOut(RectTransform canvas)
		{
			// Anchors are normalized points of the parent: middle is its centre, topLeft its top
			// left corner, and bottom the middle of its bottom edge.
			Vector2 middle = new Vector2(0.5f, 0.5f), topLeft = new Vector2(0, 1), bottom = new Vector2(0.5f, 0);
			Vector2 button = new Vector2(360, 64);
			Transform main = Scenes.Fill(canvas.Find("MainMenuUI"));
			// The buttons step 80 down from 160: Challenges at 160, Sandbox at 80, Options at 0,
			// Credits at -80 and Quit at -160.
			Scenes.Line(main, middle, new Vector2(0, 160), new Vector2(0, -80), button, "ChallengesButton", "SandboxButton", "OptionsButton", "CreditsButton", "QuitButton");
			// A step of 160 puts the two texts at 160 and 0, on the Challenges and Options
			// buttons.
			Scenes.Line(main, middle, new Vector2(0, 160), new Vector2(0, -160), button, "ChallengesText", "OptionsText");
			PlatformSwitch(main, new Vector2(1, 1), new Vector2(-220, -60));

			Transform challenges = Scenes.Fill(canvas.Find("ChallengesUI"));
			Scenes.Backdrop(challenges);
			Scenes.Place(challenges.Find("BackButton"), topLeft, new Vector2(140, -60), new Vector2(240, 64));
			Scenes.Place(challenges.Find("CurrentBits"), new Vector2(1, 1), new Vector2(-160, -60), new Vector2(280, 64));
			Scenes.Place(challenges.Find("ChallengeSelect"), new Vector2(0.5f, 1), new Vector2(0, -60), new Vector2(800, 64));
			// The campaign column is 300 wide and centred 170 from the left, so it spans 20 to
			// 320.
			Scenes.Place(challenges.Find("Campaigns"), new Vector2(0, 0.5f), new Vector2(170, 0), new Vector2(300, 800));
			Scenes.Grid(Scenes.Fill(challenges.Find("Campaigns/CampaignList")), new Vector2(280, 120), 10);
			RectTransform scroll = (RectTransform) challenges.Find("ChallengeScroll");
			// Stretched over the screen with its lower left offset (340, 80) and upper right
			// offset (-20, -120). Its left edge clears the campaign column, and its top clears the
			// row of buttons centred at -60.
			Scenes.Anchor(scroll, Vector2.zero, Vector2.one, new Vector2(340, 80), new Vector2(-20, -120));
			Scenes.Grid(Scenes.Fill(Scenes.Fill(scroll.Find("Viewport")).Find("Content")), new Vector2(380, 150), 12);
			Popup(challenges.Find("ChallengePopup"));
			Popup(challenges.Find("LorbetorRepairUI"));
			// The card templates sit under the challenges panel's PoolRoot, where
			// BuildChallengeSource made them.
			LayOutCard(challenges.Find("PoolRoot/ChallengeSelectItem"));
			LayOutCard(challenges.Find("PoolRoot/LorbetorRepairGroup"));
			// The repair group card has two completions. The second was renamed
			// ObjectiveCompletion1 so this path reaches it, while LayOutCard's plain
			// "ObjectiveCompletion" lays out the first.
			LayOutCompletion(Scenes.Place(challenges.Find("PoolRoot/LorbetorRepairGroup/ObjectiveCompletion1"), new Vector2(0.5f, 0), new Vector2(0, 60), new Vector2(360, 36)));
			// a challenge group's unlock groups one under another, each as wide as the group
			VerticalLayoutGroup unlocks = challenges.Find("PoolRoot/ChallengeGroup").gameObject.AddComponent<VerticalLayoutGroup>();
			unlocks.padding = new RectOffset(10, 10, 10, 10);
			unlocks.spacing = 4;
			Transform unlock = challenges.Find("PoolRoot/UnlockGroup");
			((RectTransform) unlock).sizeDelta = new Vector2(360, 64);
			// The icon, centred at 40, spans 8 to 72. The title, centred at 220 and 280 wide,
			// spans 80 to 360, right of the icon.
			Scenes.Place(unlock.Find("Icon"), new Vector2(0, 0.5f), new Vector2(40, 0), new Vector2(64, 64));
			Scenes.Place(unlock.Find("Title"), new Vector2(0, 0.5f), new Vector2(220, 0), new Vector2(280, 64));
			LayOutChallengePopup(challenges.Find("ChallengePopup"));
			// The repair list, 900 by 480, sits 40 above the centre, with its title placed at the
			// top of the popup.
			Transform repairs = Scenes.Place(challenges.Find("LorbetorRepairUI/Scroll"), middle, new Vector2(0, 40), new Vector2(900, 480));
			Scenes.Grid(Scenes.Fill(Scenes.Fill(repairs.Find("Viewport")).Find("Content")), new Vector2(880, 100), 8);
			Scenes.Place(challenges.Find("LorbetorRepairUI/Title"), new Vector2(0.5f, 1), new Vector2(0, -50), new Vector2(900, 60));
			Transform repairItem = challenges.Find("LorbetorRepairUI/PoolRoot/RepairSelectItem");
			// its thumbnail at its left, its title and description beside it, its completion at its right, its frame behind them
			Scenes.Fill(repairItem.Find("Picked"));
			// The thumbnail is 100 square and centred at 50, so it covers the item's first 100
			// units.
			Scenes.Place(repairItem.Find("Thumbnail"), new Vector2(0, 0.5f), new Vector2(50, 0), new Vector2(100, 100));
			// The title, centred at x 310 and 400 wide, spans 110 to 510, just right of the
			// thumbnail; the description sits 48 below it.
			Scenes.Line(repairItem, topLeft, new Vector2(310, -22), new Vector2(0, -48), new Vector2(400, 40), "Title", "Description");
			// The completion is centred 180 in from the right edge, which is half its 360 width,
			// so it ends at that edge.
			LayOutCompletion(Scenes.Place(repairItem.Find("ObjectiveCompletion"), new Vector2(1, 0.5f), new Vector2(-180, 0), new Vector2(360, 36)));

			LayOutPause(Scenes.Fill(canvas.Find("PauseMenu")));

			Transform credits = Scenes.Fill(canvas.Find("Credits"));
			Scenes.Backdrop(credits);
			Scenes.Place(credits.Find("BackButton"), topLeft, new Vector2(140, -60), new Vector2(240, 64));
			Scenes.Fill(Scenes.Fill(credits.Find("Scroll"), 120).Find("Viewport"));

			// The scene list is a 1900 by 80 strip whose centre is 44 above the bottom edge.
			Transform scenes = Scenes.Place(canvas.Find("SceneList"), bottom, new Vector2(0, 44), new Vector2(1900, 80));
			Scenes.Fill(scenes.Find("Content"));
			Scenes.PointerTargets(canvas);
		}

		/// <summary>A popup in the middle of the screen over a backdrop, drawn over the rest of its screen, its back and play buttons along its bottom.</summary>
		static private void Popup(Transform inPopup)
		{
			// Unity draws later siblings over earlier ones, so moving the popup last puts it over
			// the rest of its screen.
			inPopup.SetAsLastSibling();
			Scenes.Backdrop(inPopup);
			Scenes.Place(inPopup, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(1000, 720));
			// Back sits at x -160 and Play at +160, both 60 above the popup's bottom.
			Scenes.Line(inPopup, new Vector2(0.5f, 0), new Vector2(-160, 60), new Vector2(320, 0), new Vector2(280, 64), "BackButton", "PlayButton");
		}

		/// <summary>A challenge card's texts, each in a place of its own: its title at the top, its description under it, its completion along the bottom; its unlocked and locked looks over the whole card.</summary>
		static private void LayOutCard(Transform inCard)
		{
			Vector2 top = new Vector2(0.5f, 1);
			// Both looks fill the card, so whichever one is showing covers the whole card.
			Scenes.Fill(inCard.Find("Unlocked"));
			Scenes.Fill(inCard.Find("Locked"));
			// The title sits 22 below the top, and the description sits 48 lower, at 70.
			Scenes.Line(inCard, top, new Vector2(0, -22), new Vector2(0, -48), new Vector2(360, 40), "Title", "Description");
			// The completion is centred 22 above the bottom, along the card's lower edge.
			LayOutCompletion(Scenes.Place(inCard.Find("ObjectiveCompletion"), new Vector2(0.5f, 0), new Vector2(0, 22), new Vector2(360, 36)));
		}

		/// <summary>A completion's secret count at its left, its bits in a row in its middle, its high score at its right.</summary>
		static private void LayOutCompletion(Transform inCompletion)
		{
			Vector2 middle = new Vector2(0.5f, 0.5f);
			// The secret count sits at -130 and the high score at +130, 260 apart.
			Scenes.Line(inCompletion, middle, new Vector2(-130, 0), new Vector2(260, 0), new Vector2(90, 30), "SecretCounter", "HighScore");
			// Six 26-unit bits at 30-unit steps from -75 land at -75, -45, -15, 15, 45 and 75,
			// centred on the middle. The objective bits take the left three and the score bits the
			// right three.
			Scenes.Line(inCompletion, middle, new Vector2(-75, 0), new Vector2(30, 0), new Vector2(26, 26), "ObjectiveBit0", "ObjectiveBit1", "ObjectiveBit2", "ScoreBit0", "ScoreBit1", "ScoreBit2");
		}

		/// <summary>The challenge popup's texts down it: the title, the description, each objective beside its check mark, the budget and time, the completion, the preview under it.</summary>
		static private void LayOutChallengePopup(Transform inPopup)
		{
			Vector2 top = new Vector2(0.5f, 1);
			Scenes.Line(inPopup, top, new Vector2(0, -50), new Vector2(0, -70), new Vector2(900, 60), "Title", "Description");
			// The objective texts are centred at x 30 and 780 wide, so they span -360 to 420, on
			// rows at -210, -260 and -310.
			Scenes.Line(inPopup, top, new Vector2(30, -210), new Vector2(0, -50), new Vector2(780, 40), "ObjectiveText0", "ObjectiveText1", "ObjectiveText2");
			// The check marks sit at x -400 on the same rows, left of their texts.
			Scenes.Line(inPopup, top, new Vector2(-400, -210), new Vector2(0, -50), new Vector2(36, 36), "CheckMark0", "CheckMark1", "CheckMark2");
			// Budget sits at -150 and Time at +150, on one row 380 below the top.
			Scenes.Line(inPopup, top, new Vector2(-150, -380), new Vector2(300, 0), new Vector2(240, 44), "Budget", "Time");
			LayOutCompletion(Scenes.Place(inPopup.Find("ObjectiveCompletion"), top, new Vector2(0, -450), new Vector2(360, 36)));
			Scenes.Place(inPopup.Find("Preview"), top, new Vector2(0, -550), new Vector2(240, 135));
		}

		/// <summary>The platform switch's buttons side by side, from the given point.</summary>
		static public void PlatformSwitch(Transform inParent, Vector2 inAnchor, Vector2 inPosition)
		{
			// The switch is 400 by 80 at the given point, and its Buttons child fills it.
			Transform buttons = Scenes.Fill(Scenes.Place(inParent.Find("PlatformSwitch"), inAnchor, inPosition, new Vector2(400, 80)).Find("Buttons"));
			// Measured from the left edge, VR is centred at 100 and Desktop at 300, each 180 wide.
			Scenes.Line(buttons, new Vector2(0, 0.5f), new Vector2(100, 0), new Vector2(200, 0), new Vector2(180, 64), "VRButton", "DesktopButton");
		}

		/// <summary>
		/// The pause menu's panels over the screen, each over a backdrop: its buttons down the middle; the options' back button at the top left, its
		/// resets beside it, the settings in columns and the key bindings on the right (two rows of bindings side by side); the
		/// confirm panel in the middle, its timer in its middle.
		/// </summary>
		static public void LayOutPause(Transform inPause)
		{
			// row is a settings row's size and down is the step between rows; all the columns
			// below share both.
			Vector2 topLeft = new Vector2(0, 1), row = new Vector2(320, 50), down = new Vector2(0, -60);
			Transform holder = Scenes.Fill(inPause.Find("Holder"));
			Scenes.Backdrop(holder);
			Transform buttons = Scenes.Fill(holder.Find("PauseButtons"));
			// When Fill gives no pause buttons, nothing after this is laid out, including the
			// options and the confirm panel.
			if (buttons == null)
				return;
			// Resume sits at 120, Options at 40 and the ReturnTo button at -40.
			Scenes.Line(buttons, new Vector2(0.5f, 0.5f), new Vector2(0, 120), new Vector2(0, -80), new Vector2(360, 64), "ResumeButton", "OptionsButton", "ReturnToButton");
			// A zero step puts both names at -40, so the return text lies on the ReturnTo button.
			Scenes.Line(buttons, new Vector2(0.5f, 0.5f), new Vector2(0, -40), Vector2.zero, new Vector2(360, 64), "ReturnToText", "ReturnTo");
			// In a level, WirePause looks up ReturnToButton and ReturnTo directly under the
			// holder; those are placed 120 below its centre.
			Scenes.Line(holder, new Vector2(0.5f, 0.5f), new Vector2(0, -120), Vector2.zero, new Vector2(360, 64), "ReturnToButton", "ReturnTo");
			Transform options = Scenes.Fill(holder.Find("Options"));
			// Along the top, Back sits at x 140, the sandbox reset at 420 and the tutorial reset
			// at 700.
			Scenes.Line(options, topLeft, new Vector2(140, -60), new Vector2(280, 0), new Vector2(240, 64), "BackButton", "ResetSandbox", "ResetTutorial");
			Column(options.Find("Audio"), new Vector2(200, -160), row, down, "Sound", "Music", "Reset");
			// Each volume slider fills its row.
			foreach (string slider in new string[] { "Audio/Sound/Slider", "Audio/Music/Slider" })
				Scenes.Fill(options.Find(slider));
			// Audio's three rows end 170 below its top of -160, at -330, so Gameplay starts lower,
			// at -400, in the same column.
			Column(options.Find("Gameplay"), new Vector2(200, -400), row, down, "Language", "RestartNeeded", "ResetHUD", "Reset");
			// The columns sit 360 apart (200, 560, 920), which leaves 40 between rows that are 320
			// wide.
			Column(options.Find("View"), new Vector2(560, -160), row, down, "ShowBoundsToggle", "ShowRodXRaysToggle", "ShowTooltipGuidesToggle", "CommandTipsToggle", "GuideLinesToggle");
			Column(options.Find("Video"), new Vector2(920, -160), row, down, "ResolutionDropdown", "FullScreenModeDropdown", "VSyncDropdown", "ShadowsDropdown", "AmbientOcclusionDropdown", "AntialiasingDropdown", "ProfileDropdown", "FrameRateDropdown", "Reset");
			// The bindings panel, 800 by 880, is anchored at the top right and centred 420 in from
			// it.
			Transform keys = Scenes.Place(options.Find("KeyBindings"), new Vector2(1, 1), new Vector2(-420, -540), new Vector2(800, 880));
			Scenes.Place(keys.Find("Reset"), new Vector2(0.5f, 1), new Vector2(0, -30), row);
			// The list fills the panel except its top 70, where the reset button sits.
			Scenes.Anchor((RectTransform) keys.Find("List"), Vector2.zero, Vector2.one, Vector2.zero, new Vector2(0, -70));
			Transform confirm = Scenes.Place(inPause.Find("ConfirmPanel"), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(640, 300));
			Scenes.Backdrop(confirm);
			Scenes.Place(confirm.Find("Title"), new Vector2(0.5f, 1), new Vector2(0, -60), new Vector2(600, 80));
			Scenes.Place(confirm.Find("Timer"), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(200, 50));
			// Cancel sits at -150 and Confirm at +150, both 60 above the panel's bottom.
			Scenes.Line(confirm, new Vector2(0.5f, 0), new Vector2(-150, 60), new Vector2(300, 0), new Vector2(260, 64), "Cancel", "Confirm");
		}

		/// <summary>A settings panel as a column of rows from its top left corner.</summary>
		static private void Column(Transform inPanel, Vector2 inTop, Vector2 inRow, Vector2 inStep, params string[] inNames)
		{
			// If the options have no panel of that name, nothing is placed.
			if (inPanel == null)
				return;
			// The panel is one row in size, with its top edge at inTop. For example, Audio with
			// top (200, -160) and a 320 by 50 row is centred at (200, -185).
			Scenes.Place(inPanel, new Vector2(0, 1), inTop + new Vector2(0, -inRow.y * 0.5f), inRow);
			// The rows hang from the panel's top centre, the first at -25 and each next one a step
			// lower. With a step of -60 they sit at -25, -85 and -145, running below the panel's
			// own bounds.
			Scenes.Line(inPanel, new Vector2(0.5f, 1), new Vector2(0, -inRow.y * 0.5f), inStep, inRow, inNames);
		}

		/// <summary>A component of a type that only the game's assembly sees.</summary>
		static public Component Add(GameObject go, string typeName)
		{
			// The type is looked up in the assembly that holds SceneLoader. With throwOnError set
			// to true, an unknown name throws instead of returning null.
			return go.AddComponent(typeof(SceneLoader).Assembly.GetType(typeName, true));
		}

		static public T[] Many<T>(Transform parent, string name, int count) where T : Component
		{
			// Children are named from name0 up to name(count-1), and a count of zero gives an
			// empty array.
			T[] items = new T[count];
			for (int i = 0; i < count; i++)
				items[i] = UI<T>(parent, name + i);
			return items;
		}

		static public global::MainMenuUI BuildMainMenuPanel(Transform canvas)
		{
			RectTransform panel = UI(canvas, "MainMenuUI");
			panel.gameObject.SetActive(false);
			// The welcome popup is a sibling of the panel on the canvas. Its one Animator is
			// shared by its WelcomePopupUI and by the panel's MainMenuUIAnim.
			Animator welcome = UI<Animator>(canvas, "WelcomePopup");
			welcome.gameObject.AddComponent<WelcomePopupUI>().popupAnimator = welcome;

			MainMenuUIAnim anim = panel.gameObject.AddComponent<MainMenuUIAnim>();
			anim.popupAnimator = welcome;
			// These texts are created so that LayOut can place them at their buttons; no field
			// here refers to them.
			UI<Text>(panel, "ChallengesText");
			UI<Text>(panel, "OptionsText");

			global::MainMenuUI menu = panel.gameObject.AddComponent<global::MainMenuUI>();
			StandIn.Set(menu, "m_Anim", anim);
			StandIn.Set(menu, "m_ChallengeButton", UI<Button>(panel, "ChallengesButton"));
			StandIn.Set(menu, "m_OptionsButton", UI<Button>(panel, "OptionsButton"));
			StandIn.Set(menu, "m_Camera", UI<Camera>(panel, "MenuCamera"));
			return menu;
		}

		static public ChallengesUI BuildChallengesPanel(Transform canvas)
		{
			RectTransform panel = UI(canvas, "ChallengesUI");
			panel.gameObject.SetActive(false);

			ScrollRect scroll = UI<ScrollRect>(panel, "ChallengeScroll");
			// The viewport is a child of the scroll, and the content is the ItemView's own object
			// inside it, so the view's items are what scrolls.
			scroll.viewport = UI(scroll.transform, "Viewport");
			ItemView challengeView = UI<ItemView>(scroll.viewport, "Content");
			scroll.content = (RectTransform) challengeView.transform;

			ChallengesUIAnim anim = panel.gameObject.AddComponent<ChallengesUIAnim>();
			StandIn.Set(anim, "m_Scroll", scroll);

			ChallengesUI challenges = panel.gameObject.AddComponent<ChallengesUI>();
			StandIn.Set(challenges, "m_Anim", anim);
			StandIn.Set(challenges, "m_BackButton", UI<Button>(panel, "BackButton"));
			StandIn.Set(challenges, "m_CurrentBitsText", UI<TextMeshProUGUI>(panel, "CurrentBits"));
			GameObject repair = MenuExtras.BuildRepairPopup(panel);
			StandIn.Set(challenges, "LorbetorRepairUI", repair);

			Transform poolRoot = UI(panel, "PoolRoot");
			GameObject popup = BuildChallengePopup(panel);
			// Builds the card templates under poolRoot, which lets the next line find
			// LorbetorRepairGroup there. Swapping the two lines makes that Find give null and
			// GetComponent throw.
			ChallengeSelectSource source = BuildChallengeSource(panel, challengeView, scroll, poolRoot, popup);
			MenuExtras.WireRepairGroupCard(poolRoot.Find("LorbetorRepairGroup").GetComponent<LorbetorRepairSelectionGroup>(), repair);
			BuildCampaigns(panel, source);
			return challenges;
		}

		static private void BuildCampaigns(Transform panel, ChallengeSelectSource source)
		{
			RectTransform campaigns = UI(panel, "Campaigns");
			Transform poolRoot = UI(campaigns, "PoolRoot");
			ItemView view = UI<ItemView>(campaigns, "CampaignList");
			SelectionToggleGroup toggles = campaigns.gameObject.AddComponent<SelectionToggleGroup>();
			// The toggle group starts with an empty toggle array.
			StandIn.Set(toggles, "m_Toggles", new Toggle[0]);

			// The campaign item template lives under the campaign list's own pool root, not under
			// the panel's.
			RectTransform template = UI(poolRoot, "CampaignItem");
			CampaignItemUI item = template.gameObject.AddComponent<CampaignItemUI>();
			StandIn.Set(item, "m_Logo", UI<Image>(template, "Logo"));
			StandIn.Set(item, "m_SelectCampaign", template.gameObject.AddComponent<Toggle>());

			CampaignSourceUI campaignSource = campaigns.gameObject.AddComponent<CampaignSourceUI>();
			StandIn.Set(campaignSource, "m_PoolRoot", poolRoot);
			StandIn.Set(campaignSource, "m_ProgressionConfig", Resources.Load<ProgressionConfig>("Progression/ProgressionConfig"));
			StandIn.Set(campaignSource, "m_CampaignItem", item);
			StandIn.Set(campaignSource, "m_ChallengeSource", source);
			StandIn.Set(campaignSource, "m_ItemView", view);
			StandIn.Set(campaignSource, "m_ToggleGroup", toggles);
		}

		static private ChallengeSelectSource BuildChallengeSource(Transform panel, ItemView view, ScrollRect scroll, Transform poolRoot, GameObject popup)
		{
			RectTransform go = UI(panel, "ChallengeSelect");
			ChallengeSelectSource source = go.gameObject.AddComponent<ChallengeSelectSource>();
			StandIn.Set(source, "m_TitleText", UI<TextMeshProUGUI>(go, "Title"));
			StandIn.Set(source, "m_ItemView", view);
			StandIn.Set(source, "m_ScrollView", scroll);
			StandIn.Set(source, "m_PoolRoot", poolRoot);

			// Both objective icons are templates under the pool root, and each gets its own pool
			// asset from CreateAsset.
			ChallengeUIObjective_Anim requiredIcon = BitIcon(poolRoot, "RequiredObjectiveIcon");
			ChallengeUIObjective_Anim secretIcon = BitIcon(poolRoot, "SecretObjectiveIcon");
			StandIn.Set(source, "m_RequiredObjectiveIconTemplate", requiredIcon);
			StandIn.Set(source, "m_SecretObjectiveIconTemplate", secretIcon);
			StandIn.Set(source, "m_RequiredObjectiveIconPool", StandIn.CreateAsset<ObjectiveIconPoolSO>(null));
			StandIn.Set(source, "m_SecretObjectiveIconPool", StandIn.CreateAsset<ObjectiveIconPoolSO>(null));

			// The challenge card is given the popup so that its button can show it.
			StandIn.Set(source, "m_ChallengeSelectItem", ChallengeCard(poolRoot, scroll, popup));
			StandIn.Set(source, "m_LorbetorRepairGroupItem", RepairGroupCard(poolRoot, scroll));

			// The divider's complete and incomplete looks are two children, and both start active.
			RectTransform bits = UI(poolRoot, "BitsDivider");
			ChallengeUIBitsDivider_Anim bitsDivider = bits.gameObject.AddComponent<ChallengeUIBitsDivider_Anim>();
			StandIn.Set(bitsDivider, "m_RequiredBitsText", UI<TextMeshProUGUI>(bits, "RequiredBits"));
			StandIn.Set(bitsDivider, "m_CompleteRoot", UI(bits, "Complete").gameObject);
			StandIn.Set(bitsDivider, "m_IncompleteRoot", UI(bits, "Incomplete").gameObject);
			StandIn.Set(source, "m_UIBitsDivider", bitsDivider);
			StandIn.Set(source, "m_UITitleDivider", UI<ChallengeUITitleDivider_Anim>(poolRoot, "TitleDivider"));
			// ChallengeGroupUI is added by type name through Add, from the game's assembly.
			StandIn.Set(source, "m_ChallengeGroupScript", Add(UI(poolRoot, "ChallengeGroup").gameObject, "Lorbetor.ChallengeGroupUI"));

			RectTransform unlock = UI(poolRoot, "UnlockGroup");
			InventoryGroupUI unlockGroup = unlock.gameObject.AddComponent<InventoryGroupUI>();
			StandIn.Set(unlockGroup, "m_GroupTitle", UI<TextMeshProUGUI>(unlock, "Title"));
			StandIn.Set(unlockGroup, "m_GroupIcon", UI<Image>(unlock, "Icon"));
			// The group's lock animation adds its own Locked and Unlocked children to the group.
			StandIn.Set(unlockGroup, "m_Anim", LockAnim<ChallengeUIGoup_Anim>(unlock));
			StandIn.Set(source, "m_UnlockGroupTemplate", unlockGroup);

			RectTransform newPopup = UI(panel, "NewChallengesPopup");
			ChallengesNewUIAnim newAnim = newPopup.gameObject.AddComponent<ChallengesNewUIAnim>();
			// A single bullet text forms the template list.
			StandIn.Set(newAnim, "m_BulletTemplates", new System.Collections.Generic.List<TMP_Text>() { UI<TextMeshProUGUI>(newPopup, "Bullet") });
			StandIn.Set(source, "m_NewChallengePopUp", newAnim);
			return source;
		}

		static public ChallengeUIObjective_Anim BitIcon(Transform parent, string name)
		{
			RectTransform icon = UI(parent, name);
			ChallengeUIObjective_Anim anim = icon.gameObject.AddComponent<ChallengeUIObjective_Anim>();
			// empty until the game fills it
			GameObject filled = UI(icon, "Filled").gameObject;
			// The Filled child starts hidden, while Empty stays active.
			filled.SetActive(false);
			StandIn.Set(anim, "m_FilledRoot", filled);
			StandIn.Set(anim, "m_EmptyRoot", UI(icon, "Empty").gameObject);
			return anim;
		}

		static private T LockAnim<T>(Transform parent) where T : ChallengeUILockAnim
		{
			// The animation goes on the parent itself and gets two new active children, Locked and
			// Unlocked. Callers that need one of these looks afterwards find it by that name.
			T anim = parent.gameObject.AddComponent<T>();
			StandIn.Set(anim, "m_LockedRoot", UI(parent, "Locked").gameObject);
			StandIn.Set(anim, "m_UnlockedRoot", UI(parent, "Unlocked").gameObject);
			return anim;
		}

		/// <summary>A challenge's objective bits, high score and secret count; the first <paramref name="shownBits"/> objective bits shown, the others as the game enables them.</summary>
		static public ObjectiveCompletionUI Completion(Transform parent, int shownBits = 3)
		{
			RectTransform go = UI(parent, "ObjectiveCompletion");
			ObjectiveCompletionUI completion = go.gameObject.AddComponent<ObjectiveCompletionUI>();
			// There are always three objective bits and three score bits. With shownBits at 3 all
			// objective bits start active, and with 0, as the repair group passes, all start
			// hidden; the score bits always start active.
			ChallengeUIObjective_Anim[] bits = new ChallengeUIObjective_Anim[3];
			ChallengeUIObjective_Anim[] scoreBits = new ChallengeUIObjective_Anim[3];
			for (int i = 0; i < 3; i++)
			{
				bits[i] = BitIcon(go, "ObjectiveBit" + i);
				bits[i].gameObject.SetActive(i < shownBits);
				scoreBits[i] = BitIcon(go, "ScoreBit" + i);
			}
			StandIn.Set(completion, "m_ObjectiveBits", bits);
			StandIn.Set(completion, "m_ScoreBits", scoreBits);
			StandIn.Set(completion, "m_SecretCounter", UI<TextMeshProUGUI>(go, "SecretCounter"));
			StandIn.Set(completion, "m_HighScoreText", UI<TextMeshProUGUI>(go, "HighScore"));
			return completion;
		}

		/// <summary>
		/// The challenge card: its button opens the challenge popup (wired in the scene), then tells it the challenge.
		/// The button is the card's unlocked look: a locked card shows its lock instead, and can't be selected.
		/// </summary>
		static private Component ChallengeCard(Transform poolRoot, ScrollRect scroll, GameObject popup)
		{
			RectTransform card = UI(poolRoot, "ChallengeSelectItem");
			// The item's type is named by a string and added through Add, and its fields are then
			// set on the returned Component.
			Component item = Add(card.gameObject, "Lorbetor.ChallengeSelectItem");
			ChallengeUIItem_Anim anim = LockAnim<ChallengeUIItem_Anim>(card);
			// LockAnim above made the Unlocked child, so this Find must follow it. The button goes
			// on that look, so it is hidden whenever the look is hidden.
			Button select = card.Find("Unlocked").gameObject.AddComponent<Button>();
			// A click shows the popup with SetActive(true), and the popup's back button hides it
			// again.
			StandIn.AddPersistentListener(select.onClick, popup.SetActive, true);
			StandIn.Set(item, "m_SelectButton", select);
			StandIn.Set(item, "m_TitleText", UI<TextMeshProUGUI>(card, "Title"));
			StandIn.Set(item, "m_DescriptionText", UI<TextMeshProUGUI>(card, "Description"));
			StandIn.Set(item, "m_FeaturedPartImage", UI<Image>(card, "FeaturedPart"));
			StandIn.Set(item, "m_FeaturedPartBackground", UI<Image>(card, "FeaturedPartBackground"));
			StandIn.Set(item, "m_CampaignImage", UI<Image>(card, "CampaignLogo"));
			StandIn.Set(item, "m_ThumbnailImage", UI<Image>(card, "Thumbnail"));
			StandIn.Set(item, "m_ThumbnailBackground", UI<Image>(card, "ThumbnailBackground"));
			StandIn.Set(item, "m_ObjectiveCompletion", Completion(card));
			StandIn.Set(item, "m_ChallengeAnim", anim);
			StandIn.Set(item, "m_ScrollRect", scroll);
			// The unavailable overlay starts hidden.
			RectTransform unavailable = UI(card, "Unavailable");
			unavailable.gameObject.SetActive(false);
			StandIn.Set(item, "m_UnavailableOverlay", unavailable);
			return item;
		}

		static private LorbetorRepairSelectionGroup RepairGroupCard(Transform poolRoot, ScrollRect scroll)
		{
			RectTransform card = UI(poolRoot, "LorbetorRepairGroup");
			LorbetorRepairSelectionGroup group = card.gameObject.AddComponent<LorbetorRepairSelectionGroup>();
			StandIn.Set(group, "m_ScrollRect", scroll);
			StandIn.Set(group, "m_TitleTextLoc", UI<TextMeshProUGUI>(card, "Title"));
			StandIn.Set(group, "m_SelectButton", card.gameObject.AddComponent<Button>());
			StandIn.Set(group, "m_ChallengeAnim", LockAnim<ChallengeUIItem_Anim>(card));
			// a completion for each of the group's challenges (MainCampaign's repair group lists two), its bit shown as LoadUI enables it
			ObjectiveCompletionUI first = Completion(card, 0), second = Completion(card, 0);
			// Both completions were made as "ObjectiveCompletion", and the rename lets LayOut
			// reach the second one by name.
			second.name = "ObjectiveCompletion1";
			StandIn.Set(group, "m_ObjectiveCompletion", new ObjectiveCompletionUI[] { first, second });
			return group;
		}

		/// <summary>The challenge popup, shown by a card's button (wired on the card template) and hidden by its back button.</summary>
		static private GameObject BuildChallengePopup(Transform panel)
		{
			RectTransform go = UI(panel, "ChallengePopup");
			// Hidden until a card's button shows it.
			go.gameObject.SetActive(false);
			ChallengePopupUI popup = go.gameObject.AddComponent<ChallengePopupUI>();
			StandIn.Set(popup, "m_TitleText", UI<TextMeshProUGUI>(go, "Title"));
			StandIn.Set(popup, "m_DescriptionText", UI<TextMeshProUGUI>(go, "Description"));
			// The thumbnail object serves as both the image and its root.
			RectTransform thumbnail = UI(go, "Thumbnail");
			StandIn.Set(popup, "m_ThumbnailImage", thumbnail.gameObject.AddComponent<Image>());
			StandIn.Set(popup, "m_ThumbnailRoot", thumbnail.gameObject);
			StandIn.Set(popup, "m_PreviewImage", UI<RawImage>(go, "Preview"));
			RectTransform featured = UI(go, "FeaturedPart");
			StandIn.Set(popup, "m_FeaturedPartImage", featured.gameObject.AddComponent<Image>());
			StandIn.Set(popup, "m_FeaturedPartRoot", featured.gameObject);
			StandIn.Set(popup, "m_FeaturedPartText", UI<TextMeshProUGUI>(featured, "Name"));
			StandIn.Set(popup, "m_PlayButton", UI<Button>(go, "PlayButton"));
			Button back = UI<Button>(go, "BackButton");
			// The back button hides the popup's own object.
			StandIn.AddPersistentListener(back.onClick, go.gameObject.SetActive, false);
			StandIn.Set(popup, "m_BackButton", back);
			StandIn.Set(popup, "m_CampaignImage", UI<Image>(go, "CampaignLogo"));
			StandIn.Set(popup, "m_ObjectiveCompletion", Completion(go));
			// The names CheckMark0 to CheckMark2 and ObjectiveText0 to ObjectiveText2 are the ones
			// LayOutChallengePopup places.
			StandIn.Set(popup, "m_ObjectiveCheckMarks", Many<Image>(go, "CheckMark", 3));
			StandIn.Set(popup, "m_ObjectiveDescr", Many<TextMeshProUGUI>(go, "ObjectiveText", 3));
			StandIn.Set(popup, "m_BudgetDisplay", UI<TextMeshProUGUI>(go, "Budget"));
			StandIn.Set(popup, "m_TimeDisplay", UI<TextMeshProUGUI>(go, "Time"));
			return go.gameObject;
		}

		/// <summary>The options, opened from the main menu: the pause menu showing its options panel. Gives its confirm panel.</summary>
		static public ConfirmPanel BuildOptions(Transform canvas)
		{
			RectTransform go = UI(canvas, "PauseMenu");
			PauseMenuUI pause = go.gameObject.AddComponent<PauseMenuUI>();
			RectTransform holder = UI(go, "Holder");
			StandIn.Set(pause, "m_Holder", holder.gameObject);
			StandIn.Set(pause, "m_CanvasGroup", holder.gameObject.AddComponent<CanvasGroup>());
			// The main menu has no playspace for the pause menu to pause.
			StandIn.Set(pause, "m_PausePlayspace", false);
			// Must follow the m_Holder assignment above, because WirePause reads the holder back
			// from the component.
			Transform pauseButtons = WirePause(pause, false);
			StandIn.Set(pause, "m_ReturnToButton", UI<Button>(pauseButtons, "ReturnToButton"));
			StandIn.Set(pause, "m_ReturnToText", UI<TextMeshProUGUI>(pauseButtons, "ReturnToText"));
			// WirePause made ConfirmPanel as a direct child of the pause menu, so this Find gets
			// it.
			return go.Find("ConfirmPanel").GetComponent<ConfirmPanel>();
		}

		/// <summary>
		/// The pause menu's panels as the editor wires them: resume, the options panel (the settings, the key bindings, the progress resets) and its back button,
		/// the return-to texts. In a level, the options panel gives the confirm panel that the resets ask through while it is shown, and it can also reset the tutorials.
		/// </summary>
		static public Transform WirePause(PauseMenuUI pause, bool inbInLevel)
		{
			// Reads the holder back from PauseMenuUI's private field. If the field was never set,
			// the cast gives null and .transform throws, so callers must set m_Holder first.
			Transform holder = ((GameObject) typeof(PauseMenuUI).GetField("m_Holder", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(pause)).transform;
			RectTransform pauseButtons = UI(holder, "PauseButtons");
			RectTransform options = UI(holder, "Options");
			options.gameObject.SetActive(false);
			// in a level, the return button and its text lie beside the pause buttons, and hide with them
			GameObject[] optionsDisable = inbInLevel ? new GameObject[] { pauseButtons.gameObject, holder.Find("ReturnToButton").gameObject, holder.Find("ReturnTo").gameObject } : new GameObject[] { pauseButtons.gameObject };
			// In a level the holder must already contain ReturnToButton and ReturnTo; otherwise
			// Find gives null and .gameObject throws.
			StandIn.Set(pause, "m_OptionsDisable", optionsDisable);
			StandIn.Set(pause, "m_OptionsEnable", new GameObject[] { options.gameObject });
			StandIn.Set(pause, "m_ReturnToMenuString", new I2.Loc.LocalizedString("pause/return_to_menu"));
			StandIn.Set(pause, "m_ReturnToChallengeString", new I2.Loc.LocalizedString("pause/return_to_challenges"));

			Button resume = UI<Button>(pauseButtons, "ResumeButton");
			// Resume closes the pause menu, Options calls SetOptionsPanel(true), and the options'
			// back button calls ReturnFromOptions.
			StandIn.AddPersistentListener(resume.onClick, pause.Close);
			Button optionsButton = UI<Button>(pauseButtons, "OptionsButton");
			StandIn.AddPersistentListener(optionsButton.onClick, pause.SetOptionsPanel, true);
			Button optionsBack = UI<Button>(options, "BackButton");
			StandIn.AddPersistentListener(optionsBack.onClick, pause.ReturnFromOptions);

			ResetSandboxSecrets resetSandbox = UI<ResetSandboxSecrets>(options, "ResetSandbox");
			StandIn.Set(resetSandbox, "m_Message", new I2.Loc.LocalizedString("options/reset_sandbox"));
			// The sandbox reset is given a single scene id, the sandbox's.
			StandIn.Set(resetSandbox, "m_SandboxSceneGuids", new string[] { Challenge.SandboxSceneId });
			StandIn.AddPersistentListener(resetSandbox.gameObject.AddComponent<Button>().onClick, resetSandbox.ShowResetConfirmation);
			// Only a level gets the tutorial reset, so in the main menu LayOutPause finds no
			// ResetTutorial.
			if (inbInLevel)
			{
				ResetTutorial resetTutorial = UI<ResetTutorial>(options, "ResetTutorial");
				StandIn.Set(resetTutorial, "m_Message", new I2.Loc.LocalizedString("options/reset_tutorial"));
				StandIn.AddPersistentListener(resetTutorial.gameObject.AddComponent<Button>().onClick, resetTutorial.ShowResetConfirmation);
			}

			MenuExtras.BuildSettings(options);

			// The confirm panel is made under the pause menu itself, beside the holder rather than
			// inside it.
			ConfirmPanel confirm = UI<ConfirmPanel>(pause.transform, "ConfirmPanel");
			StandIn.Set(confirm, "m_ConfirmButton", UI<Button>(confirm.transform, "Confirm"));
			StandIn.Set(confirm, "m_CancelButton", UI<Button>(confirm.transform, "Cancel"));
			StandIn.Set(confirm, "m_TitleText", UI<TextMeshProUGUI>(confirm.transform, "Title"));
			StandIn.Set(confirm, "m_TimerText", UI<TextMeshProUGUI>(confirm.transform, "Timer"));
			// in the main menu, the menu's own getter gives this panel (MenuExtras.BuildQuit); in a level, it also gives the screen's paint theme panel, which its enabling would clear
			if (inbInLevel)
			{
				// GetComponentInChildren with true also searches inactive children, so a hidden
				// paint theme panel is still found. The pause menu must have a parent at this
				// point.
				ConfirmPanelGetter getter = options.gameObject.AddComponent<ConfirmPanelGetter>();
				StandIn.Set(getter, "m_Panel", confirm);
				StandIn.Set(getter, "m_PaintThemePanel", pause.transform.parent.GetComponentInChildren<PaintThemeConfirmationPanel>(true));
			}
			// Returns the pause buttons so the caller can add its return button and text to them.
			return pauseButtons;
		}

		/// <summary>The credits panel, hidden until the main menu's credits button shows it; its list loads while the scene preloads, then scrolls.</summary>
		static public GameObject BuildCredits(Transform canvas)
		{
			RectTransform go = UI(canvas, "Credits");
			// Hidden until the main menu's credits button shows it.
			go.gameObject.SetActive(false);
			ScrollRect scroll = UI<ScrollRect>(go, "Scroll");
			scroll.viewport = UI(scroll.transform, "Viewport");
			RectTransform content = UI(scroll.viewport, "Content");
			scroll.content = content;

			RectTransform templates = UI(go, "Templates");
			// Hidden, so the templates under it never show on screen.
			templates.gameObject.SetActive(false);
			CreditsLoader loader = go.gameObject.AddComponent<CreditsLoader>();
			StandIn.Set(loader, "m_Root", content);
			StandIn.Set(loader, "m_ExtraLargeHeaderTemplate", UI<TextMeshProUGUI>(templates, "Header1"));
			StandIn.Set(loader, "m_LargeHeaderTemplate", UI<TextMeshProUGUI>(templates, "Header2"));
			StandIn.Set(loader, "m_HeaderTemplate", UI<TextMeshProUGUI>(templates, "Header3"));
			StandIn.Set(loader, "m_ContributorTemplate", UI<TextMeshProUGUI>(templates, "Contributor"));
			RectTransform section = UI(templates, "ColumnSection");
			RectTransform row = UI(section, "Row");
			// The row template starts inactive inside its section and holds three columns, Column0
			// to Column2.
			row.gameObject.SetActive(false);
			CreditColumnRow rowTemplate = row.gameObject.AddComponent<CreditColumnRow>();
			StandIn.Set(rowTemplate, "row", new System.Collections.Generic.List<TextMeshProUGUI>(Many<TextMeshProUGUI>(row, "Column", 3)));
			StandIn.Set(loader, "m_ColumnSectionTemplate", section.gameObject);
			StandIn.Set(loader, "m_lorbetorLogo", UI<Image>(content, "Logo").gameObject);
			Button back = UI<Button>(go, "BackButton");
			// The back button hides the credits panel.
			StandIn.AddPersistentListener(back.onClick, go.gameObject.SetActive, false);
			StandIn.Set(loader, "m_BackBtn", back);
			StandIn.Set(loader, "m_Credits", Resources.Load<CreditList>("UI/Credits"));

			// AutoScroll moves the same content that the ScrollRect holds, with a scroll speed of
			// 40.
			AutoScroll autoScroll = go.gameObject.AddComponent<AutoScroll>();
			StandIn.Set(autoScroll, "m_Content", content);
			StandIn.Set(autoScroll, "m_ScrollRect", scroll);
			StandIn.Set(autoScroll, "m_ScrollSpeed", 40f);
			return go.gameObject;
		}
	}
}
