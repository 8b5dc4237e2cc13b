/*
 * Builds the robots' scripting UI in code. AddScripting fills the robot manager's prompt texts,
 * then adds the console with the toggle that opens it, the script preview and the port assignment
 * beside the manager. Each builder makes its children through UI and wires components' fields by
 * name with StandIn.Set. It hooks callbacks with persistent listeners, then lays the children out
 * with Place, Line, Anchor and Fill. Layout comes after all children exist, because it looks them
 * up by name with Find. The name panel, the three-button panel and the script hub control each
 * have their own builder, which returns its root component to the caller.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor.Host
{
	/// <summary>
	/// What a scene with robots holds for their scripts: the script console, the confirm panels that scripts ask
	/// through (a name for a new script, trusting a script), the microcontroller's properties control (its script and
	/// its ports), the port assignment manager and the script preview; the texts of the robot manager's prompt.
	/// </summary>
	static public partial class Scenes
	{
		/// <summary>Adds the robots' scripting objects to the scene's UI, and the texts of the robot manager's prompt.</summary>
		static public void AddScripting(GameObject inUI, RobotManager inManager)
		{
			// The four prompt texts are localization keys under scripts/, which I2 resolves in the
			// player's language.
			StandIn.Set(inManager, "m_DangerousScriptWarning", new LocalizedString("scripts/untrusted_warning"));
			StandIn.Set(inManager, "m_DoTrustString", new LocalizedString("scripts/trust"));
			StandIn.Set(inManager, "m_InspectScriptString", new LocalizedString("scripts/inspect"));
			StandIn.Set(inManager, "m_CancelString", new LocalizedString("scripts/cancel"));

			// the console's toggle opens and closes it, and an error turns it on when the console pauses on errors
			ConsoleUI console = BuildConsole(inUI);
			// The toggle is made under inUI rather than inside the console, so it stays on screen
			// while the console is inactive.
			Toggle opener = UI<Toggle>(inUI.transform, "ConsoleToggle");
			// Each change of the toggle sets the console's object active or inactive to match;
			// this listener is added at runtime, not persistently.
			opener.onValueChanged.AddListener(console.gameObject.SetActive);
			// The console keeps the toggle as well, which by the comment above it turns on when
			// the console pauses on an error.
			StandIn.Set(console, "m_Toggle", opener);
			BuildScriptPreview(inUI);
			// the port assignment beside the robot manager, awake for the tablet's ports as for the screen's
			Child<PortAssignmentManager>(inManager.gameObject, "PortAssignment");
		}

		/// <summary>
		/// The script console: the scripts' output and errors, a line at a time (its selection copied by its right-click menu), a
		/// line to type their input, and its labelled options: pause on error (its header's button resumes), show prints, show
		/// errors, clear on play.
		/// </summary>
		static private ConsoleUI BuildConsole(GameObject inParent)
		{
			ConsoleUI console = UI<ConsoleUI>(inParent.transform, "Console");
			GameObject go = console.gameObject;
			// The output is an input field rather than a plain text, so its lines can be selected
			// and copied.
			TMP_InputField output = UI<TMP_InputField>(go.transform, "Text");
			StandIn.Set(console, "m_Text", output);
			// the output is selected and copied, never typed into; it keeps the lines of the scripts' output
			output.readOnly = true;
			StandIn.Set(output, "m_MultiLine", true);
			// Select and deselect on the output reach the console through persistent listeners.
			StandIn.AddPersistentListener(output.onSelect, console.OnSelect);
			StandIn.AddPersistentListener(output.onDeselect, console.OnDeselect);
			TMP_InputField input = UI<TMP_InputField>(go.transform, "Input");
			StandIn.Set(console, "m_InputText", input);
			// as the game's other text fields, the line keeps typed letters from the hot keys while it is edited
			StandIn.Set(input.gameObject.AddComponent<KeyboardField>(), "m_InputFieldTMP", input);
			StandIn.Set(console, "m_ScrollRect", UI<ScrollRectWithOutClickAndDrag>(go.transform, "Scroll"));
			StandIn.Set(console, "m_ErrorCounter", UI<TextMeshProUGUI>(go.transform, "ErrorCounter"));
			StandIn.Set(console, "m_ErrorIcon", UI<RectTransform>(go.transform, "ErrorIcon").gameObject);
			GameObject menu = UI<RectTransform>(go.transform, "RightClickMenu").gameObject;
			// The menu starts hidden; the console keeps a reference to it.
			menu.SetActive(false);
			StandIn.Set(console, "m_RightClickMenu", menu);
			RightClickCopy copy = UI<RightClickCopy>(menu.transform, "Copy");
			// The Image gives the Copy entry a graphic that UI raycasts can hit.
			copy.gameObject.AddComponent<Image>();
			Fill(UI<TextMeshProUGUI>(copy.transform, "Label").transform).gameObject.AddComponent<Localize>().Term = "context/copy";
			StandIn.Set(console, "m_RightClickCopy", copy);
			GameObject pause = UI<RectTransform>(go.transform, "PauseHeader").gameObject;
			// The header starts hidden, and its Resume button calls UnPause.
			pause.SetActive(false);
			StandIn.Set(console, "m_PauseHeader", pause);
			StandIn.AddPersistentListener(UI<Button>(pause.transform, "Resume").onClick, console.UnPause);
			// each option wired to its method (all on but pause on error, as the console starts), labelled in the player's language,
			// its lit frame behind its label showing it on
			string[] options = { "Pause", "Prints", "Errors", "ClearOnPlay" };
			// sets matches options index for index, so the toggle for options[i] calls sets[i];
			// adding an option means adding to both arrays.
			UnityEngine.Events.UnityAction<bool>[] sets = { console.SetPauseOnError, console.SetShowPrint, console.SetShowError, console.SetClearOnPlay };
			for (int i = 0; i < options.Length; i++)
			{
				Toggle toggle = UI<Toggle>(go.transform, options[i]);
				// Pause (i 0) starts off and the other three start on; isOn is set before the
				// listener is added, so building never calls the console's setters.
				toggle.isOn = i > 0;
				StandIn.AddPersistentListener<bool>(toggle.onValueChanged, sets[i]);
				// Unity's Toggle shows its graphic only while on, so Lit is what marks an option
				// on.
				toggle.graphic = UI<Image>(toggle.transform, "Lit");
				Fill(toggle.graphic.transform);
				// The term is console/ plus the option's name, for example console/ClearOnPlay.
				Fill(UI<TextMeshProUGUI>(toggle.transform, "Label").transform).gameObject.AddComponent<Localize>().Term = "console/" + options[i];
			}
			// the copy menu, opened at the pointer, over the options
			menu.transform.SetAsLastSibling();
			// the output over the console, the input line below it, the error count above it and the options in a row under that, the pause header at the right
			Anchor((RectTransform) go.transform.Find("Scroll"), Vector2.zero, Vector2.one, new Vector2(0, 44), new Vector2(0, -84));
			Anchor((RectTransform) go.transform.Find("Text"), Vector2.zero, Vector2.one, new Vector2(0, 44), new Vector2(0, -84));
			Anchor((RectTransform) go.transform.Find("Input"), Vector2.zero, new Vector2(1, 0), Vector2.zero, new Vector2(0, 40));
			Line(go.transform, new Vector2(0, 1), new Vector2(30, -20), new Vector2(44, 0), new Vector2(40, 36), "ErrorIcon", "ErrorCounter");
			// The options start 52 in and step 96 apart at 92 wide, so ClearOnPlay starts at 52 +
			// 3 × 96 = 340.
			Line(go.transform, new Vector2(0, 1), new Vector2(52, -62), new Vector2(96, 0), new Vector2(92, 36), "Pause", "Prints", "Errors", "ClearOnPlay");
			Place(pause.transform, new Vector2(1, 1), new Vector2(-66, -20), new Vector2(120, 36));
			Place(pause.transform.Find("Resume"), new Vector2(1, 0.5f), new Vector2(-30, 0), new Vector2(56, 32));
			return console;
		}

		/// <summary>The panel asking for a name (a new script's), with its text field.</summary>
		static private NameConfirmationPanel NamePanel(GameObject inParent)
		{
			// Title, Field, Yes and No are made here and handed to the panel; Dialog then places
			// No and Yes.
			NameConfirmationPanel panel = UI<NameConfirmationPanel>(inParent.transform, "Name");
			StandIn.Set(panel, "m_TitleText", UI<TextMeshProUGUI>(panel.gameObject.transform, "Title"));
			StandIn.Set(panel, "m_InputField", UI<TMP_InputField>(panel.gameObject.transform, "Field"));
			StandIn.Set(panel, "m_ConfirmButton", UI<Button>(panel.gameObject.transform, "Yes"));
			StandIn.Set(panel, "m_CancelButton", UI<Button>(panel.gameObject.transform, "No"));
			Place(panel.transform.Find("Field"), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(500, 44));
			Dialog(panel.transform, "No", "Yes");
			return panel;
		}

		/// <summary>The panel with three choices (trust an untrusted script, inspect it or cancel; copy or move a script).</summary>
		static private ThreeButtonConfirmationPanel ThreeButtonPanel(GameObject inParent)
		{
			ThreeButtonConfirmationPanel panel = UI<ThreeButtonConfirmationPanel>(inParent.transform, "ThreeButtons");
			StandIn.Set(panel, "m_TitleText", UI<TextMeshProUGUI>(panel.gameObject.transform, "Title"));
			// Field names are built from each button's name, so Confirm gives m_ConfirmButton and
			// m_ConfirmText; these names must match the panel's fields exactly.
			foreach (string button in new string[] { "Confirm", "Other", "Cancel" })
			{
				Button b = UI<Button>(panel.gameObject.transform, button);
				StandIn.Set(panel, "m_" + button + "Button", b);
				StandIn.Set(panel, "m_" + button + "Text", UI<TextMeshProUGUI>(b.gameObject.transform, "Text"));
			}
			// Dialog gets the buttons in the order Cancel, Other, Confirm.
			Dialog(panel.transform, "Cancel", "Other", "Confirm");
			return panel;
		}

		/// <summary>
		/// The properties tab's control (its template) of a microcontroller: the script it runs (new from the template, load,
		/// open the folder, clear) and its ports, four to a page.
		/// </summary>
		static private PropertyScriptHub BuildScriptHubControl(GameObject inParent)
		{
			PropertyScriptHub control = UI<PropertyScriptHub>(inParent.transform, "ScriptHubControl");
			GameObject go = control.gameObject;
			StandIn.Set(control, "m_Label", UI<TextMeshProUGUI>(go.transform, "Label"));
			StandIn.Set(control, "m_LayoutElement", go.AddComponent<LayoutElement>());

			ScriptAssignmentUI script = UI<ScriptAssignmentUI>(go.transform, "Script");
			StandIn.Set(script, "m_NewTemplateButton", UI<Button>(script.gameObject.transform, "NewTemplate"));
			StandIn.Set(script, "m_LoadFileButton", UI<Button>(script.gameObject.transform, "LoadFile"));
			StandIn.Set(script, "m_OpenScriptFolderButton", UI<Button>(script.gameObject.transform, "OpenFolder"));
			RectTransform file = UI<RectTransform>(script.gameObject.transform, "File");
			StandIn.Set(script, "m_FileNameParent", file);
			StandIn.Set(script, "m_FileNameText", UI<TextMeshProUGUI>(file.gameObject.transform, "Name"));
			StandIn.Set(script, "m_FileNameCancel", UI<Button>(file.gameObject.transform, "Clear"));
			// These are localization keys under scripts/ for the naming prompt, the default name
			// and the script's messages.
			StandIn.Set(script, "m_ChooseNameText", new LocalizedString("scripts/choose_name"));
			StandIn.Set(script, "m_StartingTemplateName", new LocalizedString("scripts/new_script_name"));
			StandIn.Set(script, "m_OverrideConfirmString", new LocalizedString("scripts/replace_script"));
			StandIn.Set(script, "m_NoEmptyNameString", new LocalizedString("scripts/no_empty_name"));
			StandIn.Set(script, "m_NoPeriodsString", new LocalizedString("scripts/no_periods"));
			StandIn.Set(control, "m_ScriptUI", script);

			PortAssignmentUI ports = UI<PortAssignmentUI>(go.transform, "Ports");
			// Four fields show eight ports, so the ports fill two pages of four, reached through
			// PrevPage and NextPage.
			PortFieldUI[] fields = new PortFieldUI[4];
			for (int i = 0; i < fields.Length; i++)
				fields[i] = PortField(ports.gameObject, "Port" + i);
			StandIn.Set(ports, "m_Fields", fields);
			StandIn.Set(ports, "m_PortCount", 8);
			StandIn.Set(ports, "m_PrevPageButton", UI<Button>(ports.gameObject.transform, "PrevPage"));
			StandIn.Set(ports, "m_NextPageButton", UI<Button>(ports.gameObject.transform, "NextPage"));
			StandIn.Set(ports, "m_PageLabel", UI<TextMeshProUGUI>(ports.gameObject.transform, "Page"));
			StandIn.Set(control, "m_PortUI", ports);
			// the script's buttons in a row under the label, its file's name after them; the ports' rows below, their page buttons under them
			Vector2 left = new Vector2(0, 0.5f);
			// Place returns the placed transform, and the script's buttons are then lined up
			// inside it as a row.
			Transform row = Place(script.transform, new Vector2(0.5f, 1), new Vector2(0, -55), new Vector2(360, 40));
			Line(row, left, new Vector2(42, 0), new Vector2(88, 0), new Vector2(84, 36), "NewTemplate", "LoadFile", "OpenFolder", "File");
			Place(file.Find("Clear"), new Vector2(1, 0.5f), new Vector2(-14, 0), new Vector2(28, 28));
			// Name fills the file box less 28 on the right, the width of the Clear button, which
			// sits 14 in from that edge.
			Anchor((RectTransform) file.Find("Name"), Vector2.zero, Vector2.one, Vector2.zero, new Vector2(-28, 0));
			// The port block is 230 high and sits 115, half its height, up from its bottom anchor.
			Transform portRows = Place(ports.transform, new Vector2(0.5f, 0), new Vector2(0, 115), new Vector2(360, 230));
			// Rows step 48 down from −24 and each is 44 high, so Port3 sits at −24 − 3 × 48 =
			// −168.
			Line(portRows, new Vector2(0.5f, 1), new Vector2(0, -24), new Vector2(0, -48), new Vector2(360, 44), "Port0", "Port1", "Port2", "Port3");
			Line(portRows, Vector2.zero, new Vector2(40, 18), Vector2.zero, new Vector2(70, 30), "PrevPage");
			Line(portRows, new Vector2(1, 0), new Vector2(-40, 18), Vector2.zero, new Vector2(70, 30), "NextPage");
			Line(portRows, new Vector2(0.5f, 0), new Vector2(0, 18), Vector2.zero, new Vector2(100, 30), "Page");
			return control;
		}

		/// <summary>One port's row: its number, the part linked to it, a button to pick a part and one to clear it.</summary>
		static private PortFieldUI PortField(GameObject inParent, string inName)
		{
			PortFieldUI field = UI<PortFieldUI>(inParent.transform, inName);
			GameObject go = field.gameObject;
			StandIn.Set(field, "m_ControllableTitle", UI<TextMeshProUGUI>(go.transform, "Controllable"));
			StandIn.Set(field, "m_AssignButton", UI<HandCapturingButton>(go.transform, "Assign"));
			StandIn.Set(field, "m_ClearButton", UI<Button>(go.transform, "Clear"));
			StandIn.Set(field, "m_AssigningCover", UI<RectTransform>(go.transform, "AssigningCover"));
			RectTransform numberCover = UI<RectTransform>(go.transform, "PortNumberCover");
			StandIn.Set(field, "m_PortNumberCover", numberCover);
			StandIn.Set(field, "m_PortNumberCoverText", UI<TextMeshProUGUI>(numberCover.gameObject.transform, "Number"));
			StandIn.Set(field, "m_PortLabel", UI<TextMeshProUGUI>(go.transform, "PortLabel"));
			StandIn.Set(field, "m_PortNumber", UI<TextMeshProUGUI>(go.transform, "PortNumber"));
			// The row's one tooltip sits on the row object itself.
			StandIn.Set(field, "m_Tooltips", new Tooltip[] { go.AddComponent<Tooltip>() });
			StandIn.Set(field, "m_ControllableCover", UI<RectTransform>(go.transform, "ControllableCover"));
			Line(go.transform, new Vector2(1, 0.5f), new Vector2(-128, 0), new Vector2(86, 0), new Vector2(80, 40), "Assign", "Clear");
			// "Port" and its number at the left, once linked the number's cover beside them, the linked part's name after it
			Vector2 left = new Vector2(0, 0.5f);
			Place(go.transform.Find("PortLabel"), left, new Vector2(24, 0), new Vector2(40, 40));
			Place(go.transform.Find("PortNumber"), left, new Vector2(58, 0), new Vector2(24, 40));
			// The number's cover is moved last among the row's children, so it draws over any
			// sibling it meets.
			Place(numberCover, left, new Vector2(86, 0), new Vector2(28, 40)).SetAsLastSibling();
			Fill(numberCover.Find("Number"));
			// A zero step puts ControllableCover right on Controllable, 146 from the left and 84
			// by 40; because the cover is made later, it draws over the name.
			Line(go.transform, left, new Vector2(146, 0), Vector2.zero, new Vector2(84, 40), "Controllable", "ControllableCover");
			// These are localization keys for the port's label, a missing part and the tooltip's
			// title and text.
			StandIn.Set(field, "m_PortLocKey", new LocalizedString("scripts/port"));
			StandIn.Set(field, "m_MissingRefKey", new LocalizedString("scripts/missing_part"));
			StandIn.Set(field, "m_TooltipTitle", new LocalizedString("scripts/port_title"));
			StandIn.Set(field, "m_TooltipDescr", new LocalizedString("scripts/port_description"));
			return field;
		}

		/// <summary>
		/// Makes the preview's root and its Panel, hands the panel and its two texts to the
		/// ScriptPreviewPanel, and returns it; AddScripting calls this for the scene's UI.
		/// </summary>
		static private ScriptPreviewPanel BuildScriptPreview(GameObject inParent)
		{
			ScriptPreviewPanel preview = UI<ScriptPreviewPanel>(inParent.transform, "ScriptPreview");
			GameObject panel = UI<RectTransform>(preview.gameObject.transform, "Panel").gameObject;
			StandIn.Set(preview, "m_Panel", panel);
			StandIn.Set(preview, "m_FileNameText", UI<TextMeshProUGUI>(panel.transform, "FileName"));
			StandIn.Set(preview, "m_ContentsText", UI<TextMeshProUGUI>(panel.transform, "Contents"));
			// the file's name at the panel's top, its contents under it
			Fill(panel.transform);
			Place(panel.transform.Find("FileName"), new Vector2(0.5f, 1), new Vector2(0, -20), new Vector2(380, 30));
			Place(panel.transform.Find("Contents"), new Vector2(0.5f, 1), new Vector2(0, -220), new Vector2(380, 350));
			return preview;
		}

	}
}
