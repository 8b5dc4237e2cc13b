// Stand-in of Crosstales' File Browser (the system's file dialog) for running Lorbetor off the engine:
// the dialog answers the path that the host or a test gave it through AnswerWith, or none.
namespace Crosstales.FB
{
	public class FileBrowser
	{
		static private readonly FileBrowser s_Instance = new FileBrowser();
		private string m_NextAnswer;

		public static FileBrowser Instance { get { return s_Instance; } }

		/// <summary>The files picked in the last dialog.</summary>
		public string[] CurrentOpenFiles { get; private set; } = new string[0];

		/// <summary>What the next dialog answers: a path, or null for a cancelled dialog.</summary>
		public void AnswerWith(string inPath) { m_NextAnswer = inPath; }

		/// <summary>
		/// The title, folder, default name and extensions are ignored here, while the real dialog
		/// shows and filters by them.
		/// </summary>
		public string OpenSingleFile(string title, string directory, string defaultName, params string[] extensions)
		{
			string answer = m_NextAnswer;
			m_NextAnswer = null;
			CurrentOpenFiles = answer != null ? new string[] { answer } : new string[0];
			return answer ?? string.Empty;
		}
	}
}
