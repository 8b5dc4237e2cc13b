// Stand-in of Unity's Application (paths, platform, quitting) for running Lorbetor off the engine.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13, LinuxEditor = 16 }

	public static partial class Application
	{
		/// <summary>
		/// Unlike Unity's install and user folders, every path here sits under the system temp
		/// folder, and the persistent and temp ones are created when read.
		/// </summary>
		static internal string s_DataRoot = Path.Combine(Path.GetTempPath(), "Lorbetor");

		public static string dataPath { get { return Path.Combine(s_DataRoot, "Data"); } }
		public static string persistentDataPath { get { return Dir(Path.Combine(s_DataRoot, "Persistent")); } }
		public static string streamingAssetsPath { get { return Path.Combine(s_DataRoot, "StreamingAssets"); } }
		public static string temporaryCachePath { get { return Dir(Path.Combine(s_DataRoot, "Temp")); } }

		static private string Dir(string path)
		{
			Directory.CreateDirectory(path);
			return path;
		}

		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static bool isFocused { get { return true; } }
		public static bool isMobilePlatform { get { return false; } }
		public static bool isBatchMode { get { return true; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static string version { get { return "1.0"; } }
		public static string productName { get { return "Lorbetor"; } }
		public static string companyName { get { return "Lorbetor"; } }
		public static string identifier { get { return "com.lorbetor.game"; } }
		public static string unityVersion { get { return "2021.3"; } }
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }

		static internal bool hasQuit;

		public static event Action quitting;
		public static event Action<string, string, LogType> logMessageReceived;

		public static void Quit() { Quit(0); }

		public static void Quit(int exitCode)
		{
			// Unity ends a built player after this; here the process keeps running, and only the
			// first call does anything.
			if (hasQuit)
				return;
			hasQuit = true;
			StandIn.SendAll("OnApplicationQuit");
			quitting?.Invoke();
		}

		public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }

		internal static void RaiseLog(string text, LogType type)
		{
			logMessageReceived?.Invoke(text, string.Empty, type);
		}
	}

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish,
		French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian,
		Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian,
		Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18
	}
}
