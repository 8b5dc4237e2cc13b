// Replacement of Filament.Debugging's Assert and Profile, written from how Lorbetor calls them.
using System;
using System.Diagnostics;

namespace Filament.Debugging
{
	static public class Assert
	{
		/// <summary>
		/// Reports a failed assertion as an error in the log.
		/// </summary>
		static public void Fail(string inFormat, params object[] inArgs)
		{
			string message = inArgs != null && inArgs.Length > 0 ? string.Format(inFormat, inArgs) : inFormat;
			UnityEngine.Debug.LogError("[Assert] " + message);
		}
	}

	static public class Profile
	{
		/// <summary>
		/// Times the block until the returned object is disposed, and logs how long it took.
		/// </summary>
		static public IDisposable Time(string inName)
		{
			return new Timer(inName);
		}

		private sealed class Timer : IDisposable
		{
			private readonly string m_Name;
			private readonly Stopwatch m_Watch;

			public Timer(string inName)
			{
				m_Name = inName;
				m_Watch = Stopwatch.StartNew();
			}

			public void Dispose()
			{
				if (!m_Watch.IsRunning)
					return;
				m_Watch.Stop();
				UnityEngine.Debug.Log("[Profile] " + m_Name + ": " + m_Watch.Elapsed.TotalMilliseconds.ToString("0.00") + "ms");
			}
		}
	}
}
