/*
 * Value types that identify scripts and their ports. ScriptHandle compares and hashes by its
 * integer id alone. PortAddress pairs a handle with a port number, so the two together can key the
 * concurrent dictionaries of hooks.
 */
using System;

namespace robocode
{
	/// <summary>
	/// Identifies one running robot script.
	/// </summary>
	public struct ScriptHandle : IEquatable<ScriptHandle>
	{
		/// <summary>
		/// The runtime hands out ids starting at 1, so default(ScriptHandle), with id 0, matches no
		/// started script.
		/// </summary>
		private readonly int m_Id;

		public ScriptHandle(int inId)
		{
			m_Id = inId;
		}

		public int id { get { return m_Id; } }

		public bool Equals(ScriptHandle other) { return m_Id == other.m_Id; }
		public override bool Equals(object obj) { return obj is ScriptHandle && Equals((ScriptHandle) obj); }
		public override int GetHashCode() { return m_Id; }
		public override string ToString() { return "Script " + m_Id; }

		static public bool operator ==(ScriptHandle a, ScriptHandle b) { return a.m_Id == b.m_Id; }
		static public bool operator !=(ScriptHandle a, ScriptHandle b) { return a.m_Id != b.m_Id; }
	}

	/// <summary>
	/// Whether a script is ended at once when asked to quit, or is left to finish by itself.
	/// </summary>
	public enum ScriptQuitResponse
	{
		/// <summary>
		/// Only StopScript consults this; ForceQuitAllScripts interrupts every script regardless.
		/// </summary>
		ForceClose,
		DoNotForceClose
	}

	/// <summary>
	/// A port of a running script's microcontroller.
	/// </summary>
	public struct PortAddress : IEquatable<PortAddress>
	{
		public readonly ScriptHandle scriptHandle;
		public readonly uint portNumber;

		public PortAddress(ScriptHandle inScriptHandle, uint inPortNumber)
		{
			scriptHandle = inScriptHandle;
			portNumber = inPortNumber;
		}

		public bool Equals(PortAddress other) { return scriptHandle == other.scriptHandle && portNumber == other.portNumber; }
		public override bool Equals(object obj) { return obj is PortAddress && Equals((PortAddress) obj); }
		/// <summary>
		/// Example: handle id 2 and port 3 give (2 * 397) ^ 3 = 794 ^ 3 = 793.
		/// </summary>
		public override int GetHashCode() { return (scriptHandle.GetHashCode() * 397) ^ (int) portNumber; }
	}
}
