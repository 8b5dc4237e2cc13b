/*
 * Drives the paint theme panel: it lists the robot's paint themes, tracks the selected entry by
 * list index, and sends edits to the shared PaintThemeManager. The color and texture pickers
 * preview changes live on the selected theme. They commit one change to the manager only when the
 * picker closes, comparing against the value captured when it opened. Manager messages (undo,
 * reset, insert, rename, modify) and tool changes rebuild the list and reselect an item. That
 * selection refreshes the options panel and may point the paint roller at the theme. Init must run
 * before anything else and is guarded so it runs only once.
 */
using AppUI.Options;
using I2.Loc;
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Lorbetor
{
	public class PaintThemeUI : MonoBehaviour
	{
		#region Messages

		static public class Message
		{
			static public readonly BeauCast.MsgType OnRemoveThemesReset = BeauCast.MsgType.Declare("PaintThemeUI.RemoveThemesReset").Immediate().Force();
		}

		#endregion // Messages

		[Header("Theme Management"), SerializeField]
		private Button				m_NewThemeButton			= null;
		[SerializeField]
		private ThemeListUI			m_ThemeListUI				= null;
		[SerializeField]
		private ThemePickerUI		m_ThemePresetPickerUI		= null;
		[SerializeField]
		private PaintSavedThemeLibraryUI m_SavedThemeLibraryUI	= null;

		[Header("Theme Options"), SerializeField]
		private GameObject			m_ThemeOptionsPanel				= null;
		[SerializeField]
		private KeyboardField		m_ThemeNameInputField		= null;
		[SerializeField]
		private Button				m_EditThemeNameButton		= null;
		[SerializeField]
		private Button				m_DuplicateThemeButton		= null;
		[SerializeField]
		private Toggle				m_LoadThemeButton			= null;
		[SerializeField]
		private Button				m_SaveThemeButton			= null;
		[SerializeField]
		private Button				m_ResetThemeButton			= null;
		[SerializeField]
		private Button				m_DeleteThemeButton			= null;
		[SerializeField]
		private Button				m_SelectPartsWithTheme		= null;
		[SerializeField]
		private Button				m_ApplyThemeToSelectionButton = null;
		[SerializeField]
		private Toggle				m_ApplyCosmeticsToggle		= null;
		[SerializeField]
		private Button				m_RemoveThemesFromPartSelectionButton = null;
		[SerializeField]
		private ColorPalettePickerUI m_ColorPalletePicker		= null;

		[Header("Localization"), SerializeField]
		private LocalizedString		m_NewThemeItemString		= null;
		[SerializeField]
		private LocalizedString		m_NewThemeItemFormatString	= null;
		[SerializeField]
		private LocalizedString		m_DeleteRobotThemeMessage	= null;
		[SerializeField]
		private LocalizedString		m_DeleteRobotThemeInUseWarningMsg	= null;

		[SerializeField, FormerlySerializedAs("m_PrimaryColorButton")]
		private ColorPickerButton	m_PrimaryColorToggle			= null;
		[SerializeField, FormerlySerializedAs("m_SecondaryColorButton")]
		private ColorPickerButton	m_SecondaryColorToggle			= null;
		[SerializeField, FormerlySerializedAs("m_TertiaryColorButton")]
		private ColorPickerButton	m_TertiaryColorToggle			= null;
		[SerializeField, FormerlySerializedAs("m_RodsColorButton")]
		private ColorPickerButton	m_RodsColorToggle				= null;
		[SerializeField, FormerlySerializedAs("m_MechanicalColorButton")]
		private ColorPickerButton m_MechanicalColorToggle			= null;

		[SerializeField]
		private ThemeTexturePickerUI m_TexturePickerUI				= null;

		[SerializeField]
		private TexturePickerButton m_TexturePickerToggle			= null;

		/// <summary>
		/// Scratch buffer for GetWorldCorners, reused each time the palette is positioned so no new
		/// array is allocated.
		/// </summary>
		private readonly Vector3[] m_tempObjectCornerArray			= new Vector3[4];

		/// <summary>
		/// Buttons in theme slot order: array index i edits color slot i + 1, so slot 0 is never
		/// edited from this panel.
		/// </summary>
		private ColorPickerButton[] m_ColorPickerButtonsInThemeOrder = new ColorPickerButton[0];

		/// <summary>
		/// State for one palette session: the color when it opened, the latest previewed color and
		/// its slot. On close, the opening and latest colors are compared to decide whether to
		/// commit.
		/// </summary>
		private Color m_OnPaletteOpenColor							= Color.black;
		private Color m_LastModifiedColor							= Color.black;
		private int m_LastModifiedColorSlotIdx						= 0;
		private string m_OnOpenPatternId							= "LorbetorSolidColor";
		private string m_LastModifiedTexture						= "LorbetorSolidColor";
		/// <summary>
		/// OnUndo sets this from forceUIOpen for add and delete undos, so the next selection can
		/// skip updating the roller. OnRobotThemeItemSelected resets it to true after every
		/// selection.
		/// </summary>
		private bool syncNextThemeChangeToRoller					= true;

		/// <summary>
		/// Theme that was selected when a picker opened; the commit on close targets this theme
		/// even if the selection has changed since.
		/// </summary>
		private PaintTheme m_OnOpenPaintTheme						= null;

		private PaintThemeManager m_PaintThemeManager				= null;
		/// <summary>
		/// Resolves the selected list item's theme id through the manager, falling back to the
		/// default theme; m_activePaintThemeIdx must be a valid index into the list items.
		/// </summary>
		private PaintTheme currentPaintTheme {
			get {
				return m_PaintThemeManager.GetPaintThemeOrDefaultTheme(
					m_ThemeListUI.items[m_activePaintThemeIdx].ThemeId
					);
			}
		}

		private Materials.LorbetorMaterialDefinition currentDefinition {
			get {
				return m_PaintThemeManager.GetPaintThemeOrDefaultTheme(
					m_ThemeListUI.items[m_activePaintThemeIdx].ThemeId).definition;
			}
		}
		private PaintThemeItem currentThemeItem {
			get {
				return m_ThemeListUI.items[m_activePaintThemeIdx];
			}
		}

		private int				m_activePaintThemeIdx;
		private bool			isInitialized;
		private BeauCast.Messenger m_Messenger;

		public void Init()
		{
			// OnEnable calls Init every time, and a second run would stack duplicate listeners on
			// every button and event.
			if(isInitialized)
				return;//don't re-init

			m_ColorPickerButtonsInThemeOrder = new ColorPickerButton[] { 
				m_PrimaryColorToggle,
				m_SecondaryColorToggle,
				m_TertiaryColorToggle,
				m_RodsColorToggle,
				m_MechanicalColorToggle
			};
			m_PaintThemeManager = BeauUtil.Singleton<RobotManager>.I.paintThemeManager;
			m_ThemeListUI.OnThemeItemSelected += OnRobotThemeItemSelected;

			//Add all the palette items
			ReloadThemeList();

			m_NewThemeButton.onClick.AddListener(CreateNewTheme);
			m_DuplicateThemeButton.onClick.AddListener(DuplicateSelectedTheme);
			m_EditThemeNameButton.onClick.AddListener(AllowEditThemeName);
			m_ThemeNameInputField.onEdited.AddListener(ValidateNewThemeName);
			m_ApplyThemeToSelectionButton.onClick.AddListener(ApplyThemeToSelection);
			m_ResetThemeButton.onClick.AddListener(ResetPaintThemeToDefault);
			m_DeleteThemeButton.onClick.AddListener(DeleteThemeWithPopupCheck);
			m_SelectPartsWithTheme.onClick.AddListener(SelectPartsWithTheme);
			m_RemoveThemesFromPartSelectionButton.onClick.AddListener(RemoveThemesFromSelection);
			m_SaveThemeButton.onClick.AddListener(SaveTheme);
			m_LoadThemeButton.onValueChanged.AddListener(SetLibraryPanel);
			m_ThemePresetPickerUI.OnThemePicked += OnThemeLoaded;
			m_ThemePresetPickerUI.OnClose += () => { m_LoadThemeButton.isOn = false; };
			for(int i = 0; i < m_ColorPickerButtonsInThemeOrder.Length; i++)
			{
				// Copy of the loop counter so each lambda captures its own slot number; capturing
				// i itself would give every button the final value 5.
				int colorIdx = i + 1;
				m_ColorPickerButtonsInThemeOrder[i].Init(
					m_ColorPalletePicker,
					(Color pickedColor) => {
						UpdateSelectedThemeVisuals(pickedColor, colorIdx);
					},
					colorIdx,
					OnColorPickerActive);
			}
			m_TexturePickerToggle.Init(
				m_TexturePickerUI,
				UpdateSelectedThemeVisualsTextureId,
				OnTexturePickerActive);

			m_SavedThemeLibraryUI.BuildCache();

			// OnPaintThemeModified is registered twice: once without a payload to rebuild the
			// list, and once with the theme to refresh the options panel if that theme is
			// selected.
			m_Messenger = BeauCast.Messenger.Require(this)
				.Register<PaintThemeManager.Message.UndoArgs>(PaintThemeManager.Message.OnUndo, OnUndo)
				.Register(PaintThemeManager.Message.OnRobotReset, OnRobotReset)
				.Register<PaintTheme>(PaintThemeManager.Message.OnThemeInsert, OnThemeInsert)
				.Register(PaintThemeManager.Message.OnThemeRename, ReloadThemeList)
				.Register(PaintThemeManager.Message.OnPaintThemeModified, ReloadThemeList)
				.Register<PaintTheme>(PaintThemeManager.Message.OnPaintThemeModified, UpdateOptionsPanel)
				.Register<VRToolMode>(VRPlayer.Message.ToolModeChanged, OnVRToolChanged)
				.Register(DesktopPlayer.Message.ToolChanged, OnToolChanged);

			isInitialized = true;
		}

		#region Unity Callbacks

		void OnEnable()
		{
			Init();
			EnsureSelectTool();
			ReloadThemeList();

			// The picker close handlers are added on each enable and removed in OnDisable, so
			// exactly one subscription exists while the panel is active.
			m_ColorPalletePicker.OnClose += PushColorUpdateToManager;
			m_TexturePickerUI.OnClose += PushTextureUpdateToManager;

			// Clamps an out-of-range index, for example after the list shrank, to the first item
			// before reselecting.
			if (m_activePaintThemeIdx < 0 || m_activePaintThemeIdx >= m_ThemeListUI.items.Count)
				m_activePaintThemeIdx = 0;
			m_ThemeListUI.items[m_activePaintThemeIdx].SelectAndNotify();
		}

		void OnDisable()
		{
			m_ColorPalletePicker.OnClose -= PushColorUpdateToManager;
			m_TexturePickerUI.OnClose -= PushTextureUpdateToManager;
		}

		private void EnsureSelectTool()
		{
			// Only on desktop: any tool that is not a SelectTool is swapped for the Grab tool
			// before selection-based actions run.
			if(Platform.mode == PlatformMode.Desktop && !(PlayerManager.desktopPlayer.tool is SelectTool))
			{
				PlayerManager.desktopPlayer.SetToolByType(DesktopTool.ToolType.Grab);
			}
		}

		private void OnToolChanged()
		{
			if(PlayerManager.desktopPlayer.tool is PaintTool)
				m_PaintThemeManager.ActivePaintToolRollerTheme = currentPaintTheme;
		}

		private void OnVRToolChanged(VRToolMode inToolMode)
		{
			if (inToolMode == VRToolMode.Paint)
				m_PaintThemeManager.ActivePaintToolRollerTheme = currentPaintTheme;
		}
		#endregion //Unity callbacks

		#region Theme properties

		public void UpdateSelectedThemeVisuals(Color inColor, int inColorSlotIdx)
		{
			// Preview only: the color is applied now, and the commit to the manager happens later
			// in PushColorUpdateToManager when the palette closes.
			m_PaintThemeManager.PreviewThemeChange(currentPaintTheme, inColor, inColorSlotIdx);
			currentThemeItem.SetContent(currentPaintTheme);

			m_LastModifiedColor = inColor;
			m_LastModifiedColorSlotIdx = inColorSlotIdx;
		}

		public void UpdateSelectedThemeVisualsTextureId(string inPatternId)
		{
			// Writes the pattern straight onto the theme as a preview; PushTextureUpdateToManager
			// commits it when the texture picker closes.
			currentPaintTheme.themePatternId = inPatternId;
			currentThemeItem.SetContent(currentPaintTheme);

			m_LastModifiedTexture = inPatternId;
		}

		private void OnColorPickerActive(int inColorIdx)
		{
			// Accepts 1 to 5, the slot numbers given to the five buttons in Init.
			if(inColorIdx < 1 || inColorIdx > 5)
			{
				Debug.LogError("[PaintThemeUI] Incorrect color button index");
				return;
			}

			RectTransform buttonTransform = m_ColorPickerButtonsInThemeOrder[inColorIdx - 1].GetComponent<RectTransform>();

			// Latest color is reset to the opening color, so closing without a change compares
			// equal and commits nothing.
			m_OnPaletteOpenColor = currentDefinition.colorSlots[inColorIdx].Color;
			m_OnOpenPaintTheme = currentPaintTheme;
			m_LastModifiedColor = currentDefinition.colorSlots[inColorIdx].Color;

			buttonTransform.GetComponent<RectTransform>().GetWorldCorners(m_tempObjectCornerArray);
			m_ColorPalletePicker.transform.position = m_tempObjectCornerArray[2];//top right corner
		}

		private void OnTexturePickerActive()
		{
			m_OnOpenPatternId = currentPaintTheme.themePatternId;
			m_OnOpenPaintTheme = currentPaintTheme;
			m_LastModifiedTexture = currentPaintTheme.themePatternId;
		}

		private void PushColorUpdateToManager()
		{
			// Example: slot 2 was red when the palette opened, and the user previews blue, then
			// green. On close, green is committed with red passed as the opening color. Picking
			// red again before closing commits nothing.
			if(m_OnPaletteOpenColor != m_LastModifiedColor && m_OnOpenPaintTheme != null)
			{
				m_PaintThemeManager.ModifyThemeColorSlot(
					m_OnOpenPaintTheme,
					m_LastModifiedColor,
					m_LastModifiedColorSlotIdx,
					m_OnPaletteOpenColor);
			}
		}

		private void PushTextureUpdateToManager()
		{
			// Same rule as for colors: a pattern changed and then changed back before closing
			// commits nothing.
			if(m_OnOpenPatternId != m_LastModifiedTexture && m_OnOpenPaintTheme != null)
			{
				m_PaintThemeManager.ModifyThemeTextureId(
					m_OnOpenPaintTheme,
					m_LastModifiedTexture,
					m_OnOpenPatternId);
			}
		}

		#endregion //theme properties

		#region listUI

		private void OnThemeInsert(PaintTheme inTheme)
		{
			ReloadThemeList();
			// After the rebuild, finds the inserted theme by guid and selects it; if it is not
			// listed, the selection is left unchanged.
			var newThemeToSelect = m_ThemeListUI.items.Where(x => x.ThemeId == inTheme.themeGuid).FirstOrDefault();
			if(newThemeToSelect != null)
				newThemeToSelect.SelectAndNotify();
		}

		private void ReloadThemeList()
		{
			m_ThemeListUI.Populate(m_PaintThemeManager.RobotPaintThemes);
		}

		private void CreateNewTheme()
		{
			// The default name is the localized new-theme string, numbered if a theme already uses
			// it.
			PaintTheme newDefaultTheme = PaintTheme.CreateCustomizableTheme(GetNameCheckingDuplicates(m_NewThemeItemString));
			m_PaintThemeManager.InsertTheme(newDefaultTheme, -1, true);
		}

		private void DuplicateSelectedTheme()
		{
			PaintTheme newPaintTheme = null;

			// The copy gets a unique name based on the source name, plus the source's color values
			// and pattern.
			newPaintTheme = PaintTheme.CreateCustomizableTheme(
					GetNameCheckingDuplicates(currentPaintTheme.themeName));
			newPaintTheme.SetColorValuesFrom(currentPaintTheme.definition);
			newPaintTheme.themePatternId = currentPaintTheme.themePatternId;

			m_PaintThemeManager.InsertTheme(newPaintTheme, -1, true);

			//auto select
			m_ThemeListUI.items.Last().SelectAndNotify();
		}

		private void OnRobotThemeItemSelected(PaintThemeItem inPaintThemeItem)
		{
			ShowThemeOptionsPanel(inPaintThemeItem);

			// The roller follows the newly selected theme only on desktop with the paint tool
			// active, and only if an undo has not cleared syncNextThemeChangeToRoller.
			if(Platform.mode == PlatformMode.Desktop && PlayerManager.desktopPlayer.tool is PaintTool && syncNextThemeChangeToRoller)
			{
				m_PaintThemeManager.ActivePaintToolRollerTheme = m_PaintThemeManager.GetPaintThemeOrDefaultTheme(inPaintThemeItem.ThemeId);
			}

			syncNextThemeChangeToRoller = true;
		}

		private void ShowThemeOptionsPanel(PaintThemeItem inPaintThemeItem)
		{
			m_ThemeOptionsPanel.gameObject.SetActive(true);
			// currentPaintTheme reads this index, so it must be set before the panel is refreshed.
			m_activePaintThemeIdx = m_ThemeListUI.items.IndexOf(inPaintThemeItem);

			PaintTheme paintTheme = m_PaintThemeManager.GetPaintThemeOrDefaultTheme(inPaintThemeItem.ThemeId);
			UpdateOptionsPanel(paintTheme);
		}

		private void UpdateOptionsPanel(PaintTheme showPaintTheme)
		{
			// Modification messages for themes other than the selected one are ignored.
			if (showPaintTheme != currentPaintTheme)
				return;

			m_ThemeNameInputField.text = showPaintTheme.themeName;

			// The default theme cannot be renamed or deleted; only its Reset button is shown.
			bool isDefaultTheme = showPaintTheme.themeGuid == m_PaintThemeManager.defaultPaintTheme.themeGuid;
			m_ThemeNameInputField.interactable = !isDefaultTheme;
			m_EditThemeNameButton.gameObject.SetActive(!isDefaultTheme);
			m_DeleteThemeButton.gameObject.SetActive(!isDefaultTheme);
			m_ResetThemeButton.gameObject.SetActive(isDefaultTheme);

			//update all the color buttons
			for(int i = 0; i < m_ColorPickerButtonsInThemeOrder.Length; i++)
			{
				// Button i shows color slot i + 1, matching the mapping set up in Init.
				m_ColorPickerButtonsInThemeOrder[i].UpdateDisplay(showPaintTheme.definition.colorSlots[i + 1].Color);
			}

			//update texture toggle visuals
			m_TexturePickerToggle.UpdateDisplay(showPaintTheme.themePatternId);
		}

		private void OnUndo(PaintThemeManager.Message.UndoArgs undoArgs)
		{
			//Close color picker
			if(m_ColorPalletePicker.gameObject.activeInHierarchy)
				m_ColorPalletePicker.Popup.Close();

			ReloadThemeList();

			//findselecteduIItem
			var uiItem = m_ThemeListUI.FindItem(x => x.ThemeId == undoArgs.themeGuid);

			// When the theme's guid is no longer listed, falls back to the recorded list index, or
			// to the first item if that index is now past the end.
			if(uiItem == null)
			{
				if (undoArgs.uiThemeToSelectIdx >= m_ThemeListUI.itemCount)
					uiItem = m_ThemeListUI.items.First();
				else
					uiItem = m_ThemeListUI.items[undoArgs.uiThemeToSelectIdx];
			}

			// Add and Delete undos take the roller-sync flag from forceUIOpen; every other undo
			// syncs the roller.
			switch(undoArgs.undoOperation)
			{
				case PaintThemeManager.Message.UndoOperation.Add:
					{
						syncNextThemeChangeToRoller = undoArgs.forceUIOpen;
					}
					break;

				case PaintThemeManager.Message.UndoOperation.Delete:
					{
						syncNextThemeChangeToRoller = undoArgs.forceUIOpen;
					}
					break;

				default:
					syncNextThemeChangeToRoller = true;
					break;
			}

			// OnRobotThemeItemSelected reads the flag set above and resets it.
			uiItem.SelectAndNotify();
		}

		private void OnRobotReset()
		{
			ReloadThemeList();

			//select default theme (always first)
			m_ThemeListUI.items.First().SelectAndNotify();
		}

		#endregion //listui

		#region ThemeOptions

		private void AllowEditThemeName()
		{
			//Trigger the OnEdited
			m_ThemeNameInputField.ActivateInputField();
		}

		private void ValidateNewThemeName(KeyboardField inField)
		{
			// An empty entry is ignored, so the theme keeps its current name.
			if (string.IsNullOrEmpty(inField.text))
				return;

			m_PaintThemeManager.RenameTheme(currentPaintTheme, inField.text);
			currentThemeItem.SetContent(currentPaintTheme);
		}

		private void ApplyThemeToSelection()
		{
			// All assignments happen between the prepare and commit of one build edit.
			BeauUtil.Singleton<RobotManager>.I.TryPrepareBuildEdit();
			bool changedAnyPaintTheme = false;
			foreach(Part selectedPart in BeauUtil.Singleton<RobotManager>.I.partSelection.objects)
			{
				if (!PaintThemeManager.IsPartPaintable(selectedPart))
					continue;//part cannot be painted

				if(!selectedPart.metadata.isCosmetic || m_ApplyCosmeticsToggle.isOn)//make sure we don't overwrite cosmetic guids
				{
					bool changedPaintTheme = PaintThemeManager.AssignTheme(selectedPart, currentPaintTheme, true, false);
					// Latches true once any part actually changed, so the sound plays once per
					// apply and only if something changed.
					if (!changedAnyPaintTheme)
						changedAnyPaintTheme = changedPaintTheme;
				}
			}
			BeauUtil.Singleton<RobotManager>.I.TryCommitBuildEdit();

			if (changedAnyPaintTheme)
				Beaudio.AudioEngine.PostEvent(-1485463293, null);
		}

		private void ResetPaintThemeToDefault()
		{
			// Only reachable for the default theme, since only it shows the Reset button. It
			// restores the database default preset's colors and pattern.
			m_PaintThemeManager.SetThemeDefinition(
				currentPaintTheme,
				Materials.MaterialDatabase.defaultPreset.definition,
				Materials.MaterialDatabase.defaultPreset.definition.patternID);
			currentThemeItem.SetContent(currentPaintTheme);
			currentThemeItem.SelectAndNotify();
		}

		private void DeleteThemeWithPopupCheck()
		{
			int inUseByNumberOfParts = CountPartsWithTheme();

			PaintThemeConfirmationPanel panel = ConfirmPanelGetter.currentPaintThemePanel;
			string warningMessage = m_DeleteRobotThemeInUseWarningMsg;
			if(inUseByNumberOfParts != 0)
				warningMessage = m_DeleteRobotThemeInUseWarningMsg;

			// Deletion happens only if a confirmation panel exists and the user confirms.
			if (panel != null)
				panel.OpenDeleteConfirm(inConfirmed => { if (inConfirmed) DeleteTheme(); }, m_DeleteRobotThemeMessage, warningMessage, 0);
		}

		private void DeleteTheme()
		{
			BeauUtil.Singleton<RobotManager>.I.paintThemeManager.DeleteTheme(currentPaintTheme, true, true);
			ReloadThemeList();
			// If the deleted theme was last, steps back one. For example, with three themes and
			// index 2 selected, deletion leaves two and selects index 1. Otherwise the next theme
			// moves into the same index and is selected.
			m_activePaintThemeIdx = m_activePaintThemeIdx >= m_ThemeListUI.items.Count ? m_activePaintThemeIdx - 1 : m_activePaintThemeIdx;
			currentThemeItem.SelectAndNotify();
		}

		private void SelectPartsWithTheme()
		{
			EnsureSelectTool();

			string currentGuid = currentPaintTheme.themeGuid;

			// The pooled list is released when the using block ends; the selection is replaced,
			// not extended.
			using (var findset = BeauPools.PooledList<Part>.Create())
			{
				BeauUtil.Singleton<RobotManager>.I.FindParts(p => p.paintThemeId == currentGuid, findset, true);
				BeauUtil.Singleton<RobotManager>.I.partSelection.Clear();
				BeauUtil.Singleton<RobotManager>.I.partSelection.Add(findset);
			}
		}

		private int CountPartsWithTheme()
		{
			string currentGuid = currentPaintTheme.themeGuid;

			using (var findset = BeauPools.PooledList<Part>.Create())
			{
				// Same query as SelectPartsWithTheme, but it only counts the matches.
				BeauUtil.Singleton<RobotManager>.I.FindParts(p => p.paintThemeId == currentGuid, findset, true);
				return findset.Count;
			}
		}

		private void RemoveThemesFromSelection()
		{
			EnsureSelectTool();

			BeauUtil.Singleton<RobotManager>.I.TryPrepareBuildEdit();
			foreach(Part selectedPart in BeauUtil.Singleton<RobotManager>.I.partSelection.objects)
			{
				if (!PaintThemeManager.IsPartPaintable(selectedPart))
					continue;//part cannot be painted
				// Paint-inherit parts get the default theme assigned; all other paintable parts
				// are reset to their prefab's paint.
				if (PaintThemeManager.IsPartPaintInherit(selectedPart))
					PaintThemeManager.AssignTheme(selectedPart, m_PaintThemeManager.defaultPaintTheme, true, false);
				else
					PaintThemeManager.ClearThemeToPrefab(selectedPart);
			}
			BeauUtil.Singleton<RobotManager>.I.TryCommitBuildEdit();

			// Broadcast only after the build edit is committed.
			m_Messenger.Broadcast(Message.OnRemoveThemesReset);
		}
		#endregion //themeOptions

		#region Robot Theme Library

		private void SaveTheme()
		{
			m_SavedThemeLibraryUI.CreateSavedThemeFileConfirmation(currentPaintTheme, true);
		}

		private void SetLibraryPanel(bool toggleIsOn)
		{
			// Closing the preset picker turns this toggle off (see Init), which lands in the else
			// branch and hides the picker.
			if (toggleIsOn)
				m_ThemePresetPickerUI.Open(string.Empty);
			else
				m_ThemePresetPickerUI.gameObject.SetActive(false);
		}

		private void OnThemeLoaded(PaintTheme inTheme)
		{
			// A loaded preset overwrites the selected theme's colors and pattern instead of adding
			// a new theme.
			m_PaintThemeManager.SetThemeDefinition(currentPaintTheme, inTheme.definition, inTheme.themePatternId);
		}

		#endregion //Robot theme library

		#region Helpers

		private string GetNameCheckingDuplicates(string inName)
		{
			// Duplicates are searched among the user themes plus the default theme.
			var enumeratedDups = m_PaintThemeManager.userPaintThemes.Append(m_PaintThemeManager.defaultPaintTheme).Where(pt => pt.themeName == inName);
			if(!enumeratedDups.Any())
				return inName;

			//must rename with a duplicate
			string nameFromOldTheme = enumeratedDups.FirstOrDefault().themeName;

			//check to see if an incrementing number is already in the theme name?
			int incrementIdxInName1 = nameFromOldTheme.LastIndexOf(" (");
			int incrementIdxInName2 = nameFromOldTheme.LastIndexOf(')');
			int incrementValue = 0;

			string baseName = nameFromOldTheme;
			// A name counts as already numbered only when it ends with ')' and contains ' ('.
			// Example: in 'Theme (1)', ' (' is at index 5 and ')' at index 8, so the digits are
			// Substring(7, 1) = '1'. The base name becomes 'Theme', and 'Theme (2)' is tried next.
			if(incrementIdxInName1 != -1 && incrementIdxInName2 != -1 && incrementIdxInName2 == (nameFromOldTheme.Length - 1))
			{
				//this is already probably an incrementing theme name!
				int.TryParse(nameFromOldTheme.Substring(incrementIdxInName1 + 2, incrementIdxInName2 - incrementIdxInName1 - 2), out incrementValue);
				baseName = nameFromOldTheme.Substring(0, incrementIdxInName1);
			}

			// Recurses until a free name is found, so 'Theme' becomes 'Theme (1)'. A suffix that
			// fails TryParse leaves 0, so ' (1)' is appended to the stripped base name.
			return GetNameCheckingDuplicates(baseName + " (" + (incrementValue + 1) + ")");
		}

		#endregion
	}

}
