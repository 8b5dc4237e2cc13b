/*
 * Builds the robot save and load browser of the build menu as a tree of UI objects under one
 * inactive root, then wires each RobotSaveLoadUI member to the child that plays that part.
 * BuildRobotBrowser drives the whole build. It loads the robot tag library once and passes it to
 * the file list, the file-item template, the overwrite popup and the metadata panel, and it hooks
 * the menu toggle to show and hide the root. Every child comes from BrowserObject or BrowserChild,
 * which always create a new RectTransform object under the given parent. Layout runs last, because
 * LayOutRobotBrowser finds the built pieces by name.
 */
using Filament.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor.Host
{
	/// <summary>
	/// The robot browser of the build's menu (RobotSaveLoadUI): the name field and save, overwrite, load, delete
	/// and package buttons, the file browser's pages of robot files, the metadata panel and the overwrite popup.
	/// Built closed: its toggle in the menu opens it.
	/// </summary>
	static public partial class Scenes
	{
		static public RobotSaveLoadUI BuildRobotBrowser(GameObject inParent, GameObject inToggleParent)
		{
			// The tag library is loaded once here and shared by the file browser, the item
			// template, the overwrite popup and the metadata panel.
			RobotTagLibrary tags = Resources.Load<RobotTagLibrary>("Robots/RobotTagLibrary");
			GameObject go = BrowserObject(inParent, "RobotBrowser");
			// The root starts inactive and only the menu toggle wired below shows it.
			go.SetActive(false);
			RobotSaveLoadUI ui = go.AddComponent<RobotSaveLoadUI>();

			StandIn.Set(ui, "m_Platform", PlatformMode.Desktop);
			StandIn.Set(ui, "m_Browser", BuildFileBrowser(go, tags));
			StandIn.Set(ui, "m_NameField", BuildNameField(go));
			StandIn.Set(ui, "m_PreviewImage", BrowserChild<RawImage>(go, "Preview"));
			StandIn.Set(ui, "m_LoadButton", BrowserChild<Button>(go, "Load"));
			// Upload is made with TextButton, so it also gets a Label child.
			StandIn.Set(ui, "m_UploadButton", TextButton(go, "Upload"));
			StandIn.Set(ui, "m_UnsubscribeButton", BrowserChild<Button>(go, "Unsubscribe"));
			StandIn.Set(ui, "m_WoskshopButton", BrowserChild<Button>(go, "Workshop"));
			StandIn.Set(ui, "m_SaveButton", BrowserChild<Button>(go, "Save"));
			StandIn.Set(ui, "m_OverwriteButton", BrowserChild<Button>(go, "Overwrite"));
			StandIn.Set(ui, "m_ClearButton", BrowserChild<Button>(go, "Clear"));
			StandIn.Set(ui, "m_OverwriteBackground", BrowserObject(go, "OverwriteBackground"));
			StandIn.Set(ui, "m_ConfirmPopup", BuildOverwritePopup(go, tags));
			StandIn.Set(ui, "m_DirectoryButton", BrowserChild<Button>(go, "Directory"));
			StandIn.Set(ui, "m_DirectoryLabel", BrowserChild<TextMeshProUGUI>(go, "DirectoryLabel"));
			StandIn.Set(ui, "m_DeleteMessage", new I2.Loc.LocalizedString("ui_build/delete_robot_confirm"));
			SteamWorkshop workshop = BrowserChild<SteamWorkshop>(go, "SteamWorkshop");
			// The workshop panel is built under the browser root and handed to the workshop
			// component rather than to the UI directly.
			StandIn.Set(workshop, "m_Panel", BuildWorkshopPanel(go));
			StandIn.Set(ui, "m_steamWorkshop", workshop);

			StandIn.Set(ui, "m_PackageRobotButton", BrowserChild<Button>(go, "Package"));
			StandIn.Set(ui, "m_PrebuiltButton", BrowserChild<Button>(go, "Prebuilt"));
			StandIn.Set(ui, "m_LorbetorRepairButton", BrowserChild<Button>(go, "LorbetorRepair"));
			StandIn.Set(ui, "m_StreamingAssets", Resources.Load<StreamingAssetsManifest>("Robots/StreamingAssetsManifest"));
			StandIn.Set(ui, "m_MetadataUI", BuildMetadataPanel(go, tags));
			BadgedToggleItem toggle = BrowserChild<BadgedToggleItem>(inToggleParent, "RobotBrowserToggle");
			// The Toggle goes on the BadgedToggleItem's object, and its persistent listener calls
			// go.SetActive with the toggle's value, so ticking it shows the browser and unticking
			// hides it.
			Toggle opener = toggle.gameObject.AddComponent<Toggle>();
			StandIn.Set(toggle, "m_Selectable", opener);
			StandIn.AddPersistentListener<bool>(opener.onValueChanged, go.SetActive);
			StandIn.Set(ui, "m_Toggle", toggle);
			TMP_InputField description = BrowserChild<TMP_InputField>(go, "Description");
			// as the game's other text fields, the description keeps typed letters from the hot keys while it is edited
			StandIn.Set(description.gameObject.AddComponent<KeyboardField>(), "m_InputFieldTMP", description);
			StandIn.Set(ui, "m_Description", description);
			StandIn.Set(ui, "m_TagText", BrowserChild<TextMeshProUGUI>(go, "Tags"));
			// Sort and Filter must exist before LayOutRobotBrowser runs, because it finds them,
			// Files and the rest by name.
			BuildSortOptions(go);
			BuildFilters(go, ui);
			LayOutRobotBrowser(go.transform);
			// The scripted tag is a RobotTag parsed from JSON, holding an id and the Trait
			// category.
			StandIn.Set(ui, "m_ScriptedTag", JsonUtility.FromJson<RobotTag>("{ \"m_Id\": \"5b9e0c42-6f1d-4a3b-8e2c-7d4f1a9b0c31\", \"m_Category\": \"Trait\" }"));
			return ui;
		}

		/// <summary>
		/// Where the robot browser's pieces sit, in a panel over the build view: the sort toggles along its top left, the chosen
		/// order's label after them, the source filters under them (each toggle's lit frame and label over it), the pages of robot
		/// files below them (each file's icons at its left end, its delete and unsubscribe buttons at its right end), the page
		/// buttons and the robots' folder under them; on the right the name and description fields, two rows of buttons, the
		/// selected robot's metadata (name, creator, part count, tags, description down it) and the preview; the workshop panel
		/// in the middle.
		/// </summary>
		static private void LayOutRobotBrowser(Transform inBrowser)
		{
			// Buttons are 92 by 44, and the button rows step by 98, which leaves a 6-unit gap
			// between neighbours.
			Vector2 topLeft = new Vector2(0, 1), topRight = Vector2.one, button = new Vector2(92, 44);
			// The browser panel is 1100 by 760, centred and shifted 200 to the right.
			Place(inBrowser, new Vector2(0.5f, 0.5f), new Vector2(200, 0), new Vector2(1100, 760));
			Transform sort = Place(inBrowser.Find("Sort"), topLeft, new Vector2(260, -30), new Vector2(500, 40));
			Grid(sort, new Vector2(96, 36), 4);
			// Selected ignores layout, so the sort grid does not arrange it among the order
			// toggles; it keeps its own place at the row's right end.
			Place(sort.Find("Selected"), new Vector2(1, 0.5f), new Vector2(-52, 0), new Vector2(100, 36)).gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
			Grid(Place(inBrowser.Find("Filter"), topLeft, new Vector2(260, -70), new Vector2(500, 40)), new Vector2(96, 36), 4);
			// This reaches every Toggle under the browser, sort and filter alike and including
			// inactive ones, and stretches each one's Lit and Label children over it.
			foreach (Toggle option in inBrowser.GetComponentsInChildren<Toggle>(true))
			{
				Fill(option.transform.Find("Lit"));
				Fill(option.transform.Find("Label"));
			}
			Transform files = Place(inBrowser.Find("Files"), topLeft, new Vector2(260, -400), new Vector2(500, 580));
			// The file view leaves a 40-unit strip along the bottom and stacks its items
			// vertically.
			Anchor((RectTransform) files.Find("View"), Vector2.zero, Vector2.one, new Vector2(0, 40), Vector2.zero).gameObject.AddComponent<VerticalLayoutGroup>();
			Transform pages = Fill(files.Find("Pages"));
			Anchor((RectTransform) pages.Find("Root"), Vector2.zero, Vector2.one, new Vector2(0, 40), Vector2.zero);
			Fill(pages.Find("PageTemplate"));
			// Prev and Next sit at the bottom corners of the pages area, and PageText sits between
			// them.
			Line(pages, new Vector2(0, 0), new Vector2(45, 20), Vector2.zero, new Vector2(80, 36), "Prev");
			Line(pages, new Vector2(1, 0), new Vector2(-45, 20), Vector2.zero, new Vector2(80, 36), "Next");
			Line(pages, new Vector2(0.5f, 0), new Vector2(0, 20), Vector2.zero, new Vector2(100, 36), "PageText");
			Place(inBrowser.Find("DirectoryLabel"), Vector2.zero, new Vector2(260, 35), new Vector2(500, 30));
			Line(inBrowser, topRight, new Vector2(-290, -30), new Vector2(0, -50), new Vector2(560, 44), "Name", "Description");
			// The first row holds six buttons from Save to Upload, and the second row below it
			// holds five.
			Line(inBrowser, topRight, new Vector2(-535, -140), new Vector2(98, 0), button, "Save", "Load", "Overwrite", "Clear", "Directory", "Upload");
			Line(inBrowser, topRight, new Vector2(-535, -190), new Vector2(98, 0), button, "Unsubscribe", "Workshop", "Package", "Prebuilt", "LorbetorRepair");
			// The preview is a 300 by 300 square near the bottom right, with the metadata block to
			// its left.
			Place(inBrowser.Find("Preview"), new Vector2(1, 0), new Vector2(-160, 200), new Vector2(300, 300));
			Transform metadata = Place(inBrowser.Find("Metadata"), new Vector2(1, 0), new Vector2(-450, 200), new Vector2(260, 300));
			Line(metadata, new Vector2(0.5f, 1), new Vector2(0, -20), new Vector2(0, -30), new Vector2(260, 28), "Name", "Creator", "PartCount", "Tags");
			Place(metadata.Find("Description"), new Vector2(0.5f, 1), new Vector2(0, -170), new Vector2(260, 80));
			Transform workshop = Place(inBrowser.Find("WorkshopPanel"), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(640, 400));
			// Starting at -240 with a step of 120, the five workshop buttons land at -240, -120,
			// 0, 120 and 240, centred about the panel's middle.
			Line(workshop, new Vector2(0.5f, 0), new Vector2(-240, 50), new Vector2(120, 0), new Vector2(110, 50), "Close", "Retry", "Cancel", "Open", "Upload");
		}

		/// <summary>
		/// The workshop panel (closed): the robot's name and preview, the upload, cancel, retry, close and open buttons,
		/// the uploading icon and the texts of each step, the error of a failed upload.
		/// </summary>
		static private SteamWorkshopPanel BuildWorkshopPanel(GameObject inParent)
		{
			GameObject go = BrowserObject(inParent, "WorkshopPanel");
			// The workshop panel starts closed.
			go.SetActive(false);
			SteamWorkshopPanel panel = go.AddComponent<SteamWorkshopPanel>();
			// The names expand to m_CloseButton, m_RetryButton, m_CancelButton and m_OpenButton,
			// so each child name must match its member's name.
			foreach (string button in new[] { "Close", "Retry", "Cancel", "Open" })
				StandIn.Set(panel, "m_" + button + "Button", BrowserChild<Button>(go, button));
			StandIn.Set(panel, "m_UploadButton", TextButton(go, "Upload"));
			StandIn.Set(panel, "m_UploadingIcon", BrowserObject(go, "UploadingIcon"));
			// The same name pattern holds for the texts: a child named ErrorText fills
			// m_ErrorText.
			foreach (string text in new[] { "ErrorText", "ErrorLabel", "UploadText", "UploadLabel", "UploadSuccess", "LabelConfirming", "LabelUploading" })
				StandIn.Set(panel, "m_" + text, BrowserChild<TextMeshProUGUI>(go, text));
			StandIn.Set(panel, "m_UploadString", new I2.Loc.LocalizedString("ui_build/upload"));
			StandIn.Set(panel, "m_ReuploadString", new I2.Loc.LocalizedString("ui_build/reupload"));
			// The result message config is a new asset made with no initializer.
			StandIn.Set(panel, "m_SteamResultMessageConfig", StandIn.CreateAsset<SteamResultMessageConfig>(null));
			StandIn.Set(panel, "m_PreviewImage", BrowserChild<RawImage>(go, "Preview"));
			return panel;
		}

		/// <summary>The sort menu: one toggle per order, labelled in the player's language, each showing its label as the chosen one (at first the browser's own order, newest first); the toggles are a group, one order ticked at a time.</summary>
		static private void BuildSortOptions(GameObject inParent)
		{
			GameObject menu = BrowserObject(inParent, "Sort");
			TextMeshProUGUI selected = BrowserChild<TextMeshProUGUI>(menu, "Selected");
			ToggleGroup group = menu.AddComponent<ToggleGroup>();
			// There is one option per value of FileBrowser.SortMethod, in declaration order, each
			// child named after its value.
			foreach (FileBrowser.SortMethod method in System.Enum.GetValues(typeof(FileBrowser.SortMethod)))
			{
				SaveLoadSort option = BrowserChild<SaveLoadSort>(menu, method.ToString());
				TextMeshProUGUI label = BrowserChild<TextMeshProUGUI>(option.gameObject, "Label");
				label.gameObject.AddComponent<I2.Loc.Localize>().Term = "ui_build/sort_" + method;
				// The enum's default (zero) value starts ticked and copies its label into
				// Selected.
				if (method == default(FileBrowser.SortMethod))
					selected.text = label.text;
				StandIn.Set(option, "m_selectionText", label);
				StandIn.Set(option, "m_selectedText", selected);
				StandIn.Set(option, "m_method", method);
				Toggle toggle = option.gameObject.AddComponent<Toggle>();
				toggle.isOn = method == default(FileBrowser.SortMethod);
				toggle.group = group;
				// SetText is added as a runtime listener, not a persistent one, and receives the
				// toggle's new value.
				toggle.onValueChanged.AddListener(option.SetText);
			}
		}

		/// <summary>
		/// The source filters under the sort menu: one toggle per source of robots (the Workshop's, the player's, the prebuilt
		/// ones), labelled in the player's language over a lit frame that shows it ticked, each setting its flag and reloading the
		/// list; none ticked at first (all listed).
		/// </summary>
		static private void BuildFilters(GameObject inParent, RobotSaveLoadUI inUI)
		{
			GameObject menu = BrowserObject(inParent, "Filter");
			string[] sources = { "Workshop", "Mine", "Prebuilt" };
			// The sources and setters arrays pair by index (Workshop with SetIncludeSteam, Mine
			// with SetIncludePlayerMade, Prebuilt with SetIncludeDev), so they must keep the same
			// length and order.
			UnityEngine.Events.UnityAction<bool>[] sets = { inUI.SetIncludeSteam, inUI.SetIncludePlayerMade, inUI.SetIncludeDev };
			for (int i = 0; i < sources.Length; i++)
			{
				Toggle toggle = BrowserChild<Toggle>(menu, sources[i]);
				// Lit is the toggle's graphic, so it shows only while that filter is ticked.
				toggle.graphic = BrowserChild<Image>(toggle.gameObject, "Lit");
				BrowserChild<TextMeshProUGUI>(toggle.gameObject, "Label").gameObject.AddComponent<I2.Loc.Localize>().Term = "ui_build/filter_" + sources[i];
				// The flag setter is added before the reload, so the persistent calls run in that
				// order and the reload sees the new flag.
				StandIn.AddPersistentListener<bool>(toggle.onValueChanged, sets[i]);
				StandIn.AddPersistentListener(toggle.onValueChanged, inUI.ReloadForFilter);
			}
		}

		static private FileBrowser BuildFileBrowser(GameObject inParent, RobotTagLibrary inTags)
		{
			FileBrowser browser = BrowserChild<FileBrowser>(inParent, "Files");
			GameObject go = browser.gameObject;
			ItemView view = BrowserChild<ItemView>(go, "View");
			StandIn.Set(browser, "m_View", view);

			PagesControl pages = BrowserChild<PagesControl>(go, "Pages");
			// The pages control gets its root, its page template with a vertical layout, its
			// controls holder, its page text and its next and previous buttons.
			StandIn.Set(pages, "m_Root", BrowserObject(pages.gameObject, "Root").transform);
			StandIn.Set(pages, "m_Template", BrowserObject(pages.gameObject, "PageTemplate").AddComponent<VerticalLayoutGroup>().transform);
			StandIn.Set(pages, "m_ControlsHolder", BrowserObject(pages.gameObject, "Controls"));
			StandIn.Set(pages, "m_PageTextTMP", BrowserChild<TextMeshProUGUI>(pages.gameObject, "PageText"));
			StandIn.Set(pages, "m_NextButton", BrowserChild<Button>(pages.gameObject, "Next"));
			StandIn.Set(pages, "m_PrevButton", BrowserChild<Button>(pages.gameObject, "Prev"));
			StandIn.Set(browser, "m_Pages", pages);

			StandIn.Set(browser, "m_PoolRoot", BrowserObject(go, "Pool").transform);
			// The browser shows 4 files per page, with empty slots made from a bare RectTransform
			// prefab.
			StandIn.Set(browser, "m_ItemsPerPage", 4);
			StandIn.Set(browser, "m_EmptyTemplate", StandIn.CreatePrefab("EmptyFileItem", (empty) => empty.AddComponent<RectTransform>()).GetComponent<RectTransform>());
			StandIn.Set(browser, "m_ItemTemplate", FileItemPrefab(inTags));
			SelectionToggleGroup toggles = BrowserChild<SelectionToggleGroup>(go, "Toggles");
			StandIn.Set(browser, "m_ToggleGroup", toggles);
			StandIn.Set(browser, "m_TagLibrary", inTags);
			return browser;
		}

		/// <summary>A robot file in the browser: its name, preview, toggle, delete button and icons.</summary>
		static private FileItem FileItemPrefab(RobotTagLibrary inTags)
		{
			// item is set inside the builder callback, so this method returns the FileItem only if
			// CreatePrefab runs the callback before it returns.
			FileItem item = null;
			StandIn.CreatePrefab("FileItem", (go) => {
				// Each file item is 500 by 130, the same width as the Files panel in the layout.
				go.AddComponent<RectTransform>().sizeDelta = new Vector2(500, 130);
				item = go.AddComponent<FileItem>();
				StandIn.Set(item, "m_PreviewImage", BrowserChild<RawImage>(go, "Preview"));
				StandIn.Set(item, "m_NameText", BrowserChild<TextMeshProUGUI>(go, "Name"));
				StandIn.Set(item, "m_DeleteButton", BrowserChild<Button>(go, "Delete"));
				StandIn.Set(item, "m_UnsubscribeButton", BrowserChild<Button>(go, "Unsubscribe"));
				Toggle toggle = go.AddComponent<Toggle>();
				StandIn.Set(item, "m_Toggle", toggle);
				// ShiftSelection works on the same toggle as the item itself.
				StandIn.Set(go.AddComponent<ShiftSelection>(), "m_Toggle", toggle);
				item.m_LoadingIcon = BrowserChild<Image>(go, "Loading");
				item.m_LorbetorPreBuiltIcon = BrowserChild<Image>(go, "Prebuilt");
				item.m_ScriptedIcon = BrowserChild<Image>(go, "Scripted");
				item.m_SteamIcon = BrowserChild<Image>(go, "Steam");
				// Badge lists start as empty arrays rather than null.
				StandIn.Set(item, "m_Badges", new TagBadgeUI[0]);
				StandIn.Set(item, "m_MoreBadgesText", BrowserChild<TextMeshProUGUI>(BrowserObject(go, "MoreBadges"), "Text"));
				StandIn.Set(item, "m_TagLibrary", inTags);
				// Delete sits 40 from the right edge and Unsubscribe 80 further left; the four
				// icons start 30 from the left edge and are 44 apart.
				Line(go.transform, new Vector2(1, 0.5f), new Vector2(-40, 0), new Vector2(-80, 0), new Vector2(70, 40), "Delete", "Unsubscribe");
				Line(go.transform, new Vector2(0, 0.5f), new Vector2(30, 0), new Vector2(44, 0), new Vector2(36, 36), "Loading", "Prebuilt", "Scripted", "Steam");
				PointerTargets(go.transform);
			});
			return item;
		}

		static private KeyboardField BuildNameField(GameObject inParent)
		{
			KeyboardField field = BrowserChild<KeyboardField>(inParent, "Name");
			// The TMP input field goes on the same object as the KeyboardField and is shared by
			// the field and the filter.
			TMP_InputField input = field.gameObject.AddComponent<TMP_InputField>();
			StandIn.Set(field, "m_InputFieldTMP", input);
			// a robot's name is its file's name: the characters that a file name can't hold are refused
			InputFieldFilter filter = field.gameObject.AddComponent<InputFieldFilter>();
			StandIn.Set(filter, "m_InputField", input);
			// The blacklist holds forward slash, backslash, colon, asterisk, question mark, double
			// quote, both angle brackets and the pipe.
			StandIn.Set(filter, "m_BlackList", StandIn.CreateAsset<CharList>((l) => StandIn.Set(l, "m_List", "/\\:*?\"<>|".ToCharArray())));
			return field;
		}

		static internal OverwritePopup BuildOverwritePopup(GameObject inParent, RobotTagLibrary inTags)
		{
			OverwritePopup popup = BrowserChild<OverwritePopup>(inParent, "OverwritePopup");
			GameObject go = popup.gameObject;
			// The popup holds two children: the Popup panel and the Background behind it.
			popup.m_Popup = BrowserChild<RectTransform>(go, "Popup");
			popup.m_Background = BrowserChild<RectTransform>(go, "Background");
			// the question's content is on its panel, which scales as it opens and closes
			GameObject panel = popup.m_Popup.gameObject;
			// The name text is handed over as a one-element array.
			StandIn.Set(popup, "m_NameText", new TMP_Text[] { BrowserChild<TextMeshProUGUI>(panel, "Name") });
			StandIn.Set(popup, "m_CurrentImage", BrowserChild<RawImage>(panel, "Current"));
			StandIn.Set(popup, "m_NewImage", BrowserChild<RawImage>(panel, "New"));
			StandIn.Set(popup, "m_ConfirmButton", BrowserChild<Button>(panel, "Yes"));
			StandIn.Set(popup, "m_CancelButton", BrowserChild<Button>(panel, "No"));
			StandIn.Set(popup, "m_CurrentLoadingIndicator", BrowserChild<RectTransform>(panel, "CurrentLoading"));
			StandIn.Set(popup, "m_NewLoadingIndicator", BrowserChild<RectTransform>(panel, "NewLoading"));
			StandIn.Set(popup, "m_TagLibrary", inTags);
			// Both badge lists start empty, and each has its own text for the badges that do not
			// fit.
			StandIn.Set(popup, "m_BadgesCurrent", new TagBadgeUI[0]);
			StandIn.Set(popup, "m_MoreBadgesTextCurrent", BrowserChild<TextMeshProUGUI>(BrowserObject(panel, "MoreCurrent"), "Text"));
			StandIn.Set(popup, "m_BadgesNew", new TagBadgeUI[0]);
			StandIn.Set(popup, "m_MoreBadgesTextNew", BrowserChild<TextMeshProUGUI>(BrowserObject(panel, "MoreNew"), "Text"));
			// a panel in the middle of the screen over a backdrop, hidden until it opens: its yes and no buttons along its bottom
			Backdrop(go.transform);
			// The root and the panel are both 600 by 360 and centred, and the backdrop is added
			// before them.
			Place(go.transform, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(600, 360));
			Place(panel.transform, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(600, 360));
			// No and Yes sit 50 above the panel's bottom at x -140 and 140, each 240 by 60.
			Line(panel.transform, new Vector2(0.5f, 0), new Vector2(-140, 50), new Vector2(280, 0), new Vector2(240, 60), "No", "Yes");
			go.SetActive(false);
			return popup;
		}

		static private RobotMetadataUI BuildMetadataPanel(GameObject inParent, RobotTagLibrary inTags)
		{
			RobotMetadataUI meta = BrowserChild<RobotMetadataUI>(inParent, "Metadata");
			GameObject go = meta.gameObject;
			StandIn.Set(meta, "m_Content", BrowserObject(go, "Content"));
			StandIn.Set(meta, "m_NameText", BrowserChild<TextMeshProUGUI>(go, "Name"));
			StandIn.Set(meta, "m_CreatorText", BrowserChild<TextMeshProUGUI>(go, "Creator"));
			StandIn.Set(meta, "m_DescriptionText", BrowserChild<TextMeshProUGUI>(go, "Description"));
			StandIn.Set(meta, "m_PartCountText", BrowserChild<TextMeshProUGUI>(go, "PartCount"));
			StandIn.Set(meta, "m_TagsText", BrowserChild<TextMeshProUGUI>(go, "Tags"));
			// The prebuilt, scripted and read-only indicators are plain objects that the panel can
			// show or hide.
			StandIn.Set(meta, "m_PrebuiltIndicator", BrowserObject(go, "Prebuilt"));
			StandIn.Set(meta, "m_ScriptedIndicator", BrowserObject(go, "Scripted"));
			StandIn.Set(meta, "m_ReadOnlyIndicator", BrowserObject(go, "ReadOnly"));
			StandIn.Set(meta, "m_TagLibrary", inTags);
			return meta;
		}

		/// <summary>A button with a text label under it.</summary>
		static private Button TextButton(GameObject inParent, string inName)
		{
			Button button = BrowserChild<Button>(inParent, inName);
			// The Label child is created but not returned; callers get only the button.
			BrowserChild<TextMeshProUGUI>(button.gameObject, "Label");
			return button;
		}

		static private T BrowserChild<T>(GameObject inParent, string inName) where T : Component
		{
			// This always makes a new object, so two calls with the same name under one parent
			// give two siblings.
			GameObject go = BrowserObject(inParent, inName);
			// GetOrAddComponent reuses the RectTransform that BrowserObject already added when T
			// is RectTransform, instead of adding a second one.
			return go.transform.GetOrAddComponent<T>();
		}

		static private GameObject BrowserObject(GameObject inParent, string inName)
		{
			GameObject go = new GameObject(inName);
			// The RectTransform is added before parenting, and SetParent with false keeps its
			// local values rather than its world position.
			go.AddComponent<RectTransform>();
			go.transform.SetParent(inParent.transform, false);
			return go;
		}
	}
}
