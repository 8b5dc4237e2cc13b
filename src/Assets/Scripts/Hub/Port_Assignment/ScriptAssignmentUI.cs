/*
 * Manages the script chosen for a hub: it shows the file name, drives the preview panel through
 * messenger broadcasts and reports every user change through OnScriptChange. A script can come
 * from a new template, from a file picked in the file browser, or be cleared; a picked file
 * outside the user scripts directory is first copied or moved in. UpdateData is the inbound path:
 * it shows a stored reference only if that file still exists and clears the view otherwise,
 * without raising the event. Init runs at most once and is called from Awake and from each public
 * entry, so the messenger exists whichever is called first.
 */
using System;
using System.IO;
using Algebraic;
using BeauCast;
using BeauRoutine;
using BeauUtil;
using Crosstales.FB;
using I2.Loc;
using robocode;
using RuleScript.Errors;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
	public class ScriptAssignmentUI : MonoBehaviour
	{
		#region Inspector

		[SerializeField]
		private Button m_NewTemplateButton = null;

		[SerializeField] 
		private Button m_LoadFileButton = null;

		[SerializeField] 
		private Button m_OpenScriptFolderButton = null;

		[SerializeField] 
		private RectTransform m_FileNameParent = null;

		[SerializeField] 
		private TMP_Text m_FileNameText = null;
		
		[SerializeField] 
		private Button m_FileNameCancel = null;
		
		[SerializeField] 
		private LocalizedString m_ChooseNameText = null;
		
		[SerializeField] 
		private LocalizedString m_StartingTemplateName = null;

		[SerializeField] 
		private LocalizedString m_OverrideConfirmString = null;

		[SerializeField] 
		private LocalizedString m_CopyMoveFileString = null;

		[SerializeField] 
		private LocalizedString m_CopyString = null;

		[SerializeField] 
		private LocalizedString m_MoveString = null;

		[SerializeField] 
		private LocalizedString m_CancelString = null;

		[SerializeField] 
		private LocalizedString m_NoEmptyNameString = null;

		[SerializeField] 
		private LocalizedString m_NoPeriodsString = null;
		
		#endregion // Inspector

		//states
		private QuickOption<ScriptLocation> scriptPath;

		private Messenger m_Messenger;
		/// <summary>
		/// Raised only for changes made in this UI, never by UpdateData.
		/// </summary>
		public event Action<ScriptReferenceData> OnScriptChange;

		#region Unity Events

		private void Awake()
		{
			m_NewTemplateButton.onClick.AddListener(OpenNewTemplatePanel);
			m_LoadFileButton.onClick.AddListener(OpenScriptSelectionDialogue);
			m_OpenScriptFolderButton.onClick.AddListener(OpenScriptDirectory);

			m_FileNameCancel.onClick.AddListener(OnClearFile);

			Init();
		}

		#endregion // Unity Events
		
		#region Public API
		
		private void Init()
		{
			if (!m_Inited)
			{
				m_Inited = true;
				m_Messenger = Messenger.Require(this);
			}
		}

		/// <summary>
		/// Handles closing this view.
		/// </summary>
		public void OnClose()
		{
			Init();
			m_Messenger.Broadcast(ScriptPreviewPanel.Message.CMD_HidePreviewPanel);
		}

		/// <summary>
		/// Reloads the interface with the given properties as source.
		/// </summary>
		public void UpdateData(ScriptReferenceData scriptData)
		{
			Init();
			// An empty script path means no script is assigned.
			if (scriptData.scriptPath.TryGetValue(out var scriptPath))
			{
				AssignScript(scriptPath);
				
			}
			else
			{
				ClearScript();
			}
		}

		#endregion // Public API
    

		#region Load/Clear
		
		private void AssignScript(ScriptLocation inLocation)
		{
			string absolutePath = inLocation.FullPath();
			// A reference whose file no longer exists is cleared from the view only. The owner's
			// data keeps the reference, since no event is raised here.
			if (File.Exists(absolutePath))
			{
				scriptPath = new QuickOption<ScriptLocation>(inLocation);
				m_FileNameParent.gameObject.SetActive(true);
				m_FileNameText.text = inLocation.relativePath;
				// The preview receives the absolute path, while the label shows only the path
				// relative to the scripts folder.
				m_Messenger.Broadcast(ScriptPreviewPanel.Message.CMD_PreviewFile, absolutePath);
			}
			else
			{
				ClearScript();
			}
		}

		private void ClearScript()
		{
			// The default option stands for "no script".
			scriptPath = default(QuickOption<ScriptLocation>);
			m_FileNameParent.gameObject.SetActive(false);
			m_FileNameText.text = "";
			m_Messenger.Broadcast(ScriptPreviewPanel.Message.CMD_HidePreviewPanel);
		}

		#endregion // Load/Clear

		#region Script Creation / Movement
		
		private void OpenNewTemplatePanel()
		{
			// A dismissed name panel yields an empty result and does nothing. A name containing a
			// period, such as "bot.v2", or an empty name shows a message, and the name panel
			// reopens only if that message is confirmed.
			ConfirmPanelGetter.currentNamePanel.Open((result) =>
			{
				if (result.TryGetValue(out string newScriptName))
				{
					if (newScriptName.Contains("."))
					{
						ConfirmPanelGetter.current.Open((response) =>
						{
							if (response) OpenNewTemplatePanel();
						}, m_NoPeriodsString);
					}
					else if (newScriptName == "")
					{
						ConfirmPanelGetter.current.Open((response) =>
						{
							if (response) OpenNewTemplatePanel();
						}, m_NoEmptyNameString);
					}
					else 
					{
						CreateNewTemplate(newScriptName);
					}
				}
			}, m_ChooseNameText, m_StartingTemplateName);
		}

		private void CreateNewTemplate(string inName)
		{
			CreateScriptFromFileImpl(inName, default(QuickOption<string>), false);
		}

		private void CreateScriptFromFile(string inNewName, string inOldPath, bool inMoveInsteadOfCopy)
		{
			CreateScriptFromFileImpl(inNewName, new QuickOption<string>(inOldPath), inMoveInsteadOfCopy);
		}

		/// <summary>
		/// The first attempt passes false as the flag before the out parameters. If it fails, the
		/// user is shown m_OverrideConfirmString and, on confirmation, the same call is repeated
		/// with that flag set to true. On success, the relative destination path becomes a
		/// user-script location, is reported through OnScriptChange, and the preview panel opens.
		/// </summary>
		private void CreateScriptFromFileImpl(string inNewName, QuickOption<string> inOldPathOrTemplate, bool inMoveInsteadOfCopy)
		{
			bool success;
			string absoluteDestPath;
			string relativeDestPath;
			if (inOldPathOrTemplate.TryGetValue(out var oldPath))
			{
				success= Singleton<RobotManager>.I.scriptManager.CreateScriptFromFile(inNewName, oldPath, out absoluteDestPath, out relativeDestPath, false, inMoveInsteadOfCopy);
			}
			else
			{
				success = Singleton<RobotManager>.I.scriptManager.CreateScriptingTemplate(inNewName, out absoluteDestPath, out relativeDestPath, false);
			}
			if (success)
			{
				scriptPath = new QuickOption<ScriptLocation>(ScriptLocation.UserScript(relativeDestPath));
				OnScriptChange?.Invoke(new ScriptReferenceData(scriptPath));
				m_Messenger.Broadcast(ScriptPreviewPanel.Message.CMD_OpenPanel);
			}
			else
			{
				ConfirmPanelGetter.current.Open((confirmed) =>
				{
					if (confirmed)
					{
						// The source is read again from the captured option so that the retry
						// takes the same copy/move or template path as the first attempt.
						if (inOldPathOrTemplate.TryGetValue(out oldPath))
						{
							success = Singleton<RobotManager>.I.scriptManager.CreateScriptFromFile(inNewName, oldPath, out absoluteDestPath, out relativeDestPath, true, inMoveInsteadOfCopy);
						}
						else
						{
							success = Singleton<RobotManager>.I.scriptManager.CreateScriptingTemplate(inNewName, out absoluteDestPath, out relativeDestPath, true);
						}

						if (success)
						{
							scriptPath = new QuickOption<ScriptLocation>(ScriptLocation.UserScript(relativeDestPath));
							OnScriptChange?.Invoke(new ScriptReferenceData(scriptPath));
							m_Messenger.Broadcast(ScriptPreviewPanel.Message.CMD_OpenPanel);
						}
					}
				}, m_OverrideConfirmString);
			}
		}
		
		private void OpenScriptDirectory()
		{
			Singleton<RobotManager>.I.scriptManager.OpenScriptsFolder();
		}
		
		/// <summary>
		/// Accepts files placed directly in the scripts directory or exactly one folder below it.
		/// For example, Scripts/a.ext gives "a.ext" and Scripts/sub/a.ext gives "sub/a.ext" with
		/// the platform separator, while Scripts/x/y/a.ext returns false. The out value is filled
		/// in even when false is returned.
		/// </summary>
		private static bool IsInsideUserScripts(string inFullPath, out string relativeDirectory)
		{
			DirectoryInfo parent = Directory.GetParent(inFullPath);
			bool parentMatch = parent != null && IOUtil.PathEquivalent(parent.FullName, IOUtil.ScriptsDirectory);

			string singleFileRelativePath = Path.GetFileName(inFullPath);
			relativeDirectory = singleFileRelativePath;
			
			// for when the file is in a subdirectory
			if (parent != null && !parentMatch)
			{
				DirectoryInfo grandparent = Directory.GetParent(parent.FullName);
				parentMatch = grandparent != null && IOUtil.PathEquivalent(grandparent.FullName, IOUtil.ScriptsDirectory);
				relativeDirectory = Path.Combine(parent.Name, singleFileRelativePath);
			}

			return parentMatch;
		}
		
		private void OpenScriptSelectionDialogue()
		{

			// Opens a single-file browser in the scripts directory, filtered to the scripting
			// language's extension. The chosen file is then read from CurrentOpenFiles, which is
			// null or empty when nothing was picked.
			Crosstales.FB.FileBrowser.Instance.OpenSingleFile("", IOUtil.ScriptsDirectory, "", ScriptingRuntime.I.langInfo.fileExt);
			var paths = Crosstales.FB.FileBrowser.Instance.CurrentOpenFiles;

			if (paths != null && paths.Length > 0)
			{
				string path = paths[0];
				DirectoryInfo parent = Directory.GetParent(path);
				if (IsInsideUserScripts(path, out var localRelativePath))
				{
					scriptPath = new QuickOption<ScriptLocation>(ScriptLocation.UserScript(localRelativePath));
					OnScriptChange?.Invoke(new ScriptReferenceData(scriptPath));
					m_Messenger.Broadcast(ScriptPreviewPanel.Message.CMD_OpenPanel);
				}
				else
				{
					// For an outside file, Confirm copies it and Other moves it, in both cases
					// under its own name without the extension; any other choice does nothing.
					ConfirmPanelGetter.currentThreeButtonPanel.Open(choosen =>
						{
							string newName;
							switch (choosen)
							{
								case ThreeButtonConfirmationOptions.Confirm:
									newName = Path.GetFileNameWithoutExtension(path);
									CreateScriptFromFile(newName, path, false);
									break;
								
								case ThreeButtonConfirmationOptions.Other:
									newName = Path.GetFileNameWithoutExtension(path);
									CreateScriptFromFile(newName, path, true);
									break;
							}
						}, m_CopyString, m_MoveString, m_CancelString,m_CopyMoveFileString
                    );
				}
			}
		}

		#endregion // Script Creation / Movement
		

		#region Property Logic
		
        /// <summary>
        /// Clears the view first, so the event carries an empty script path and the owner stores no
        /// script.
        /// </summary>
        void OnClearFile()
        {
			ClearScript();
            OnScriptChange?.Invoke(new ScriptReferenceData(scriptPath));
        }
		
		#endregion // Property Logic

		/// <summary>
		/// Guards Init so the messenger is fetched only once.
		/// </summary>
		private bool m_Inited;
	}
}
