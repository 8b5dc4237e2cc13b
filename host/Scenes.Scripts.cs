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
			StandIn.Set(inManager, "m_DangerousScriptWarning", new LocalizedString("scripts/untrusted_warning"));
			StandIn.Set(inManager, "m_DoTrustString", new LocalizedString("scripts/trust"));
			StandIn.Set(inManager, "m_InspectScriptString", new LocalizedString("scripts/inspect"));
			StandIn.Set(inManager, "m_CancelString", new LocalizedString("scripts/cancel"));

			BuildConsole(inUI);
			BuildScriptHubControl(inUI);
			BuildScriptPreview(inUI);
			Child<PortAssignmentManager>(inUI, "PortAssignment");
		}

		/// <summary>The script console: the scripts' output and errors, and a line to type their input.</summary>
		static private ConsoleUI BuildConsole(GameObject inParent)
		{
			ConsoleUI console = RectChild<ConsoleUI>(inParent, "Console");
			GameObject go = console.gameObject;
			StandIn.Set(console, "m_Text", RectChild<TMP_InputField>(go, "Text"));
			StandIn.Set(console, "m_InputText", RectChild<TMP_InputField>(go, "Input"));
			StandIn.Set(console, "m_ScrollRect", RectChild<ScrollRectWithOutClickAndDrag>(go, "Scroll"));
			StandIn.Set(console, "m_ErrorCounter", RectChild<TextMeshProUGUI>(go, "ErrorCounter"));
			StandIn.Set(console, "m_ErrorIcon", RectChild<RectTransform>(go, "ErrorIcon").gameObject);
			GameObject menu = RectChild<RectTransform>(go, "RightClickMenu").gameObject;
			menu.SetActive(false);
			StandIn.Set(console, "m_RightClickMenu", menu);
			StandIn.Set(console, "m_RightClickCopy", RectChild<RightClickCopy>(menu, "Copy"));
			GameObject pause = RectChild<RectTransform>(go, "PauseHeader").gameObject;
			pause.SetActive(false);
			StandIn.Set(console, "m_PauseHeader", pause);
			StandIn.Set(console, "m_Toggle", RectChild<Toggle>(go, "Pause"));
			return console;
		}

		/// <summary>The panel asking for a name (a new script's), with its text field.</summary>
		static private NameConfirmationPanel NamePanel(GameObject inParent)
		{
			NameConfirmationPanel panel = RectChild<NameConfirmationPanel>(inParent, "Name");
			StandIn.Set(panel, "m_TitleText", RectChild<TextMeshProUGUI>(panel.gameObject, "Title"));
			StandIn.Set(panel, "m_InputField", RectChild<TMP_InputField>(panel.gameObject, "Field"));
			StandIn.Set(panel, "m_ConfirmButton", RectChild<Button>(panel.gameObject, "Yes"));
			StandIn.Set(panel, "m_CancelButton", RectChild<Button>(panel.gameObject, "No"));
			return panel;
		}

		/// <summary>The panel with three choices (trust an untrusted script, inspect it or cancel; copy or move a script).</summary>
		static private ThreeButtonConfirmationPanel ThreeButtonPanel(GameObject inParent)
		{
			ThreeButtonConfirmationPanel panel = RectChild<ThreeButtonConfirmationPanel>(inParent, "ThreeButtons");
			StandIn.Set(panel, "m_TitleText", RectChild<TextMeshProUGUI>(panel.gameObject, "Title"));
			foreach (string button in new string[] { "Confirm", "Other", "Cancel" })
			{
				Button b = RectChild<Button>(panel.gameObject, button);
				StandIn.Set(panel, "m_" + button + "Button", b);
				StandIn.Set(panel, "m_" + button + "Text", RectChild<TextMeshProUGUI>(b.gameObject, "Text"));
			}
			return panel;
		}

		/// <summary>
		/// The properties tab's control of a microcontroller: the script it runs (new from the template, load,
		/// open the folder, clear) and its ports, four to a page.
		/// </summary>
		static private PropertyScriptHub BuildScriptHubControl(GameObject inParent)
		{
			PropertyScriptHub control = RectChild<PropertyScriptHub>(inParent, "ScriptHubControl");
			GameObject go = control.gameObject;
			StandIn.Set(control, "m_Label", RectChild<TextMeshProUGUI>(go, "Label"));
			StandIn.Set(control, "m_LayoutElement", go.AddComponent<LayoutElement>());

			ScriptAssignmentUI script = RectChild<ScriptAssignmentUI>(go, "Script");
			StandIn.Set(script, "m_NewTemplateButton", RectChild<Button>(script.gameObject, "NewTemplate"));
			StandIn.Set(script, "m_LoadFileButton", RectChild<Button>(script.gameObject, "LoadFile"));
			StandIn.Set(script, "m_OpenScriptFolderButton", RectChild<Button>(script.gameObject, "OpenFolder"));
			RectTransform file = RectChild<RectTransform>(script.gameObject, "File");
			StandIn.Set(script, "m_FileNameParent", file);
			StandIn.Set(script, "m_FileNameText", RectChild<TextMeshProUGUI>(file.gameObject, "Name"));
			StandIn.Set(script, "m_FileNameCancel", RectChild<Button>(file.gameObject, "Clear"));
			StandIn.Set(script, "m_ChooseNameText", new LocalizedString("scripts/choose_name"));
			StandIn.Set(script, "m_StartingTemplateName", new LocalizedString("scripts/new_script_name"));
			StandIn.Set(script, "m_OverrideConfirmString", new LocalizedString("scripts/replace_script"));
			StandIn.Set(script, "m_NoEmptyNameString", new LocalizedString("scripts/no_empty_name"));
			StandIn.Set(script, "m_NoPeriodsString", new LocalizedString("scripts/no_periods"));
			StandIn.Set(control, "m_ScriptUI", script);

			PortAssignmentUI ports = RectChild<PortAssignmentUI>(go, "Ports");
			PortFieldUI[] fields = new PortFieldUI[4];
			for (int i = 0; i < fields.Length; i++)
				fields[i] = PortField(ports.gameObject, "Port" + i);
			StandIn.Set(ports, "m_Fields", fields);
			StandIn.Set(ports, "m_PortCount", 8);
			StandIn.Set(ports, "m_PrevPageButton", RectChild<Button>(ports.gameObject, "PrevPage"));
			StandIn.Set(ports, "m_NextPageButton", RectChild<Button>(ports.gameObject, "NextPage"));
			StandIn.Set(ports, "m_PageLabel", RectChild<TextMeshProUGUI>(ports.gameObject, "Page"));
			StandIn.Set(control, "m_PortUI", ports);
			return control;
		}

		/// <summary>One port's row: its number, the part linked to it, a button to pick a part and one to clear it.</summary>
		static private PortFieldUI PortField(GameObject inParent, string inName)
		{
			PortFieldUI field = RectChild<PortFieldUI>(inParent, inName);
			GameObject go = field.gameObject;
			StandIn.Set(field, "m_ControllableTitle", RectChild<TextMeshProUGUI>(go, "Controllable"));
			StandIn.Set(field, "m_AssignButton", RectChild<HandCapturingButton>(go, "Assign"));
			StandIn.Set(field, "m_ClearButton", RectChild<Button>(go, "Clear"));
			StandIn.Set(field, "m_AssigningCover", RectChild<RectTransform>(go, "AssigningCover"));
			RectTransform numberCover = RectChild<RectTransform>(go, "PortNumberCover");
			StandIn.Set(field, "m_PortNumberCover", numberCover);
			StandIn.Set(field, "m_PortNumberCoverText", RectChild<TextMeshProUGUI>(numberCover.gameObject, "Number"));
			StandIn.Set(field, "m_PortLabel", RectChild<TextMeshProUGUI>(go, "PortLabel"));
			StandIn.Set(field, "m_PortNumber", RectChild<TextMeshProUGUI>(go, "PortNumber"));
			StandIn.Set(field, "m_Tooltips", new Tooltip[] { go.AddComponent<Tooltip>() });
			StandIn.Set(field, "m_ControllableCover", RectChild<RectTransform>(go, "ControllableCover"));
			StandIn.Set(field, "m_PortLocKey", new LocalizedString("scripts/port"));
			StandIn.Set(field, "m_MissingRefKey", new LocalizedString("scripts/missing_part"));
			StandIn.Set(field, "m_TooltipTitle", new LocalizedString("scripts/port_title"));
			StandIn.Set(field, "m_TooltipDescr", new LocalizedString("scripts/port_description"));
			return field;
		}

		static private ScriptPreviewPanel BuildScriptPreview(GameObject inParent)
		{
			ScriptPreviewPanel preview = RectChild<ScriptPreviewPanel>(inParent, "ScriptPreview");
			GameObject panel = RectChild<RectTransform>(preview.gameObject, "Panel").gameObject;
			StandIn.Set(preview, "m_Panel", panel);
			StandIn.Set(preview, "m_FileNameText", RectChild<TextMeshProUGUI>(panel, "FileName"));
			StandIn.Set(preview, "m_ContentsText", RectChild<TextMeshProUGUI>(panel, "Contents"));
			return preview;
		}

		/// <summary>A UI child (with a RectTransform) holding the given component.</summary>
		static private T RectChild<T>(GameObject inParent, string inName) where T : Component
		{
			GameObject go = new GameObject(inName, typeof(RectTransform));
			go.transform.SetParent(inParent.transform, false);
			T component = go.GetComponent<T>();
			return component != null ? component : go.AddComponent<T>();
		}
	}
}
