/*
 * Keeps two sets of paths, explicitly untrusted and explicitly trusted, loaded lazily from a text
 * file on first use and rewritten in full after every change. Lookups first turn a path into a
 * full path. They then check the untrusted set, then the trusted set, and otherwise trust any
 * script outside the workshop download folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Lorbetor;
using UnityEngine;

namespace robocode
{
	/// <summary>
	/// Which robot scripts the player has agreed to run. Scripts that came from elsewhere
	/// (the Steam Workshop, or copied from an untrusted script) must be trusted before they run.
	/// Kept in a file under the data path.
	/// </summary>
	static public class ScriptTrustSystem
	{
		private const string k_UntrustedPrefix = "-";
		private const string k_TrustedPrefix = "+";

		/// <summary>
		/// Null until Load runs; both sets then stay in memory, so the file is read only once per
		/// process.
		/// </summary>
		static private HashSet<string> s_Untrusted;
		static private HashSet<string> s_Trusted;

		static private string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, "script_trust.txt"); }
		}

		/// <summary>
		/// Returns if the script at the given path may run without asking.
		/// </summary>
		static public bool IsScriptTrusted(string inPath)
		{
			Load();
			string path = Normalize(inPath);
			if (s_Untrusted.Contains(path))
				return false;
			if (s_Trusted.Contains(path))
				return true;
			return !IsUnder(path, IOUtil.WorkshopDownloadDirectory);
		}

		/// <summary>
		/// Marks the script at the given path as needing the player's consent.
		/// </summary>
		static public void AddScriptToBlackList(string inPath)
		{
			Load();
			string path = Normalize(inPath);
			// Moving a path from one set to the other keeps it in at most one of them through
			// these methods.
			s_Trusted.Remove(path);
			s_Untrusted.Add(path);
			Save();
		}

		/// <summary>
		/// The player agreed to run the given scripts.
		/// </summary>
		static public void RemoveScriptsFromBlackList(IEnumerable<string> inPaths)
		{
			Load();
			foreach (string inPath in inPaths)
			{
				string path = Normalize(inPath);
				s_Untrusted.Remove(path);
				s_Trusted.Add(path);
			}
			Save();
		}

		static private string Normalize(string inPath)
		{
			// Full paths let relative and absolute forms of the same file match one entry.
			return string.IsNullOrEmpty(inPath) ? string.Empty : Path.GetFullPath(inPath);
		}

		static private bool IsUnder(string inPath, string inFolder)
		{
			if (string.IsNullOrEmpty(inFolder))
				return false;
			// The trailing separator stops a folder such as /a/b from matching /a/bc/x.py; the
			// comparison is ordinal, and so case-sensitive.
			string folder = Normalize(inFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			return inPath.StartsWith(folder, StringComparison.Ordinal);
		}

		static private void Load()
		{
			if (s_Untrusted != null)
				return;

			s_Untrusted = new HashSet<string>();
			s_Trusted = new HashSet<string>();
			if (!File.Exists(FilePath))
				return;

			foreach (string line in File.ReadAllLines(FilePath))
			{
				// Each line is one prefix character followed by a path; lines with any other first
				// character are ignored.
				if (line.StartsWith(k_UntrustedPrefix))
					s_Untrusted.Add(line.Substring(1));
				else if (line.StartsWith(k_TrustedPrefix))
					s_Trusted.Add(line.Substring(1));
			}
		}

		static private void Save()
		{
			List<string> lines = new List<string>();
			foreach (string path in s_Untrusted)
				lines.Add(k_UntrustedPrefix + path);
			foreach (string path in s_Trusted)
				lines.Add(k_TrustedPrefix + path);

			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			// Untrusted entries are written first. If the file ever lists a path under both
			// prefixes, IsScriptTrusted still checks the untrusted set first.
			File.WriteAllLines(FilePath, lines);
		}
	}
}
