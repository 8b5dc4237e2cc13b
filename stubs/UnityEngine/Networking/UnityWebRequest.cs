// Stand-in of Unity's UnityWebRequest for running Lorbetor off the engine: local files (plain paths or file: URLs) are read at once; there is no network, so other URLs fail.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
	public class DownloadHandler : IDisposable
	{
		internal byte[] m_Data;

		public byte[] data { get { return m_Data; } }
		public string text { get { return m_Data != null ? Encoding.UTF8.GetString(m_Data) : null; } }

		public void Dispose() { }
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation { }

	public class UnityWebRequest : IDisposable
	{
		public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3, DataProcessingError = 4 }

		private readonly string m_Url;
		private bool m_Done;

		public UnityWebRequest(string url)
		{
			m_Url = url;
			downloadHandler = new DownloadHandler();
		}

		public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri); }

		public string url { get { return m_Url; } }
		public DownloadHandler downloadHandler { get; set; }
		public bool isDone { get { return m_Done; } }
		public Result result { get; private set; }
		public string error { get; private set; }

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			UnityWebRequestAsyncOperation op = new UnityWebRequestAsyncOperation();
			// The request finishes before SendWebRequest returns in this stub, so isDone is
			// already true; in Unity it completes on a later frame.
			Run();
			op.Finish();
			return op;
		}

		private void Run()
		{
			string path = LocalPath(m_Url);
			if (path == null)
			{
				result = Result.ConnectionError;
				error = "Cannot connect to destination host";
			}
			else if (!File.Exists(path))
			{
				result = Result.ConnectionError;
				error = "Cannot connect to destination host";
			}
			else
			{
				downloadHandler.m_Data = File.ReadAllBytes(path);
				result = Result.Success;
			}
			m_Done = true;
		}

		// The file a URL names, or null when it is not a local one.
		static private string LocalPath(string inUrl)
		{
			if (string.IsNullOrEmpty(inUrl))
				return null;
			if (inUrl.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
			{
				Uri uri;
				if (Uri.TryCreate(inUrl, UriKind.Absolute, out uri))
					return uri.LocalPath;
				return inUrl.Substring(5).TrimStart('/').Insert(0, "/");
			}
			if (inUrl.Contains("://"))
				return null;
			return inUrl;
		}

		public void Dispose() { }
	}
}
