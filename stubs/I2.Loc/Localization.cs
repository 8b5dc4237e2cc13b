// Replacement of I2 Localization's LocalizedString, LocalizationManager and Localize, written from how Lorbetor calls them.
// Terms come from the game's term table, the Resources asset "I2Languages" (a LanguageSourceAsset); a term with no entry shows the term itself.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace I2.Loc
{
	[Serializable]
	public class LanguageData
	{
		public string Name;
		public string Code;
	}

	[Serializable]
	public class TermData
	{
		public string Term;
		/// <summary>The term's text in each language, in the order of the source's languages.</summary>
		public string[] Languages;
	}

	/// <summary>The table of languages and terms.</summary>
	public class LanguageSourceAsset : ScriptableObject
	{
		public LanguageData[] mLanguages = new LanguageData[0];
		public TermData[] mTerms = new TermData[0];
	}

	[Serializable]
	public struct LocalizedString
	{
		public string mTerm;

		public LocalizedString(string inTerm) { mTerm = inTerm; }

		public static implicit operator string(LocalizedString s) { return s.ToString(); }
		public static implicit operator LocalizedString(string term) { return new LocalizedString(term); }

		public override string ToString()
		{
			if (string.IsNullOrEmpty(mTerm))
				return string.Empty;
			return LocalizationManager.GetTranslation(mTerm);
		}
	}

	public static class LocalizationManager
	{
		static private string s_CurrentLanguage;

		static public event Action OnLocalizeEvent;

		static private LanguageSourceAsset Source { get { return Resources.Load<LanguageSourceAsset>("I2Languages"); } }

		static private LanguageData[] Languages
		{
			get
			{
				LanguageSourceAsset source = Source;
				return source != null ? source.mLanguages : new LanguageData[0];
			}
		}

		public static string CurrentLanguage
		{
			get
			{
				// With no language chosen, this stub takes the table's first language, or
				// "English" when the table is empty, where I2 picks the saved or device language.
				if (s_CurrentLanguage == null || GetLanguageIndex(s_CurrentLanguage) < 0)
					s_CurrentLanguage = Languages.Length > 0 ? Languages[0].Name : "English";
				return s_CurrentLanguage;
			}
			set
			{
				string supported = GetSupportedLanguage(value);
				if (!string.IsNullOrEmpty(supported) && supported != s_CurrentLanguage)
				{
					// Unlike I2, the choice is not saved, so it is lost between runs.
					s_CurrentLanguage = supported;
					OnLocalizeEvent?.Invoke();
				}
			}
		}

		public static string CurrentLanguageCode
		{
			get { return GetLanguageCode(CurrentLanguage); }
			set { CurrentLanguage = GetLanguageFromCode(value); }
		}

		public static CultureInfo CurrentCulture
		{
			get
			{
				try { return CultureInfo.GetCultureInfo(CurrentLanguageCode); }
				catch (CultureNotFoundException) { return CultureInfo.InvariantCulture; }
			}
		}

		/// <summary>
		/// SkipDisabled is ignored. This table cannot disable a language, so every language is
		/// listed, while I2 leaves disabled ones out.
		/// </summary>
		public static List<string> GetAllLanguages(bool SkipDisabled = true)
		{
			List<string> names = new List<string>();
			foreach (LanguageData lang in Languages)
				names.Add(lang.Name);
			return names;
		}

		public static List<string> GetAllLanguagesCode(bool allowRegions = true, bool SkipDisabled = true)
		{
			List<string> codes = new List<string>();
			foreach (LanguageData lang in Languages)
				codes.Add(allowRegions ? lang.Code : lang.Code.Split('-')[0]);
			return codes;
		}

		public static string GetLanguageCode(string language)
		{
			foreach (LanguageData lang in Languages)
				if (string.Equals(lang.Name, language, StringComparison.OrdinalIgnoreCase))
					return lang.Code;
			return string.Empty;
		}

		public static string GetLanguageFromCode(string code, bool exactMatch = true)
		{
			foreach (LanguageData lang in Languages)
				if (string.Equals(lang.Code, code, StringComparison.OrdinalIgnoreCase))
					return lang.Name;
			if (!exactMatch && !string.IsNullOrEmpty(code))
				foreach (LanguageData lang in Languages)
					if (string.Equals(lang.Code.Split('-')[0], code.Split('-')[0], StringComparison.OrdinalIgnoreCase))
						return lang.Name;
			return null;
		}

		/// <summary>
		/// Only a full language name matches here, in any case, where I2 also accepts a close match
		/// such as the name without its region.
		/// </summary>
		public static string GetSupportedLanguage(string language, bool ignoreDisabled = false)
		{
			int index = GetLanguageIndex(language);
			return index >= 0 ? Languages[index].Name : null;
		}

		public static string GetCurrentDeviceLanguage(bool force = false)
		{
			return Application.systemLanguage.ToString();
		}

		static private int GetLanguageIndex(string language)
		{
			LanguageData[] langs = Languages;
			for (int i = 0; i < langs.Length; i++)
				if (string.Equals(langs[i].Name, language, StringComparison.OrdinalIgnoreCase))
					return i;
			return -1;
		}

		/// <summary>
		/// The right-to-left arguments and localParametersRoot are ignored, so no right-to-left fix
		/// is made, unlike I2.
		/// </summary>
		public static bool TryGetTranslation(string Term, out string Translation, bool FixForRTL = true, int maxLineLengthForRTL = 0,
			bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null)
		{
			Translation = null;
			LanguageSourceAsset source = Source;
			if (source == null || string.IsNullOrEmpty(Term))
				return false;
			int index = GetLanguageIndex(overrideLanguage ?? CurrentLanguage);
			foreach (TermData term in source.mTerms)
			{
				if (term.Term != Term)
					continue;
				if (index >= 0 && term.Languages != null && index < term.Languages.Length && !string.IsNullOrEmpty(term.Languages[index]))
				{
					Translation = term.Languages[index];
					if (applyParameters)
						ApplyLocalizationParams(ref Translation, true);
					return true;
				}
				return false;
			}
			return false;
		}

		public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true,
			bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null, bool allowLocalizedParameters = true)
		{
			string translation;
			if (TryGetTranslation(Term, out translation, FixForRTL, maxLineLengthForRTL, ignoreRTLnumbers, applyParameters, localParametersRoot, overrideLanguage))
				return translation;
			return Term;
		}

		/// <summary>Fills {[PARAM]} tags from the registered parameter managers; the game registers none, so the text stays as it is.</summary>
		public static void ApplyLocalizationParams(ref string translation, bool allowLocalizedParameters = true) { }
	}

	/// <summary>Shows a term's translation in the text component beside it, and again when the language changes.</summary>
	public class Localize : MonoBehaviour
	{
		[SerializeField] private string mTerm;

		public string Term
		{
			get { return mTerm; }
			set { mTerm = value; OnLocalize(); }
		}

		private void OnEnable()
		{
			LocalizationManager.OnLocalizeEvent += OnLocalize;
			OnLocalize();
		}

		private void OnDisable() { LocalizationManager.OnLocalizeEvent -= OnLocalize; }

		public void OnLocalize()
		{
			if (string.IsNullOrEmpty(mTerm))
				return;
			string text = LocalizationManager.GetTranslation(mTerm);
			// Only TMP_Text and UI.Text are filled here, while I2's Localize also drives its other
			// localize targets.
			TMPro.TMP_Text tmp = GetComponent<TMPro.TMP_Text>();
			if (tmp != null)
				tmp.text = text;
			UnityEngine.UI.Text uiText = GetComponent<UnityEngine.UI.Text>();
			if (uiText != null)
				uiText.text = text;
		}
	}
}
