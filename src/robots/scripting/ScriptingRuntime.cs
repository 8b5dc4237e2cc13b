/*
 * Hosts Python for robot scripts through pythonnet, with one background thread per script and a
 * single queue that carries work back to Unity's main thread. StartScript registers a record and
 * holds the thread until live mode changes. RunScript then executes the file with the lorbetor
 * module, whose calls reach C# through AsyncInvoke, RunOnMainThread and ReadInputLine. A
 * MainThreadPump drains the queue each frame, and each finished thread queues EndScript, which
 * stops routines, removes the record and raises the end callbacks. m_Scripts is guarded by m_Lock.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using BeauCast;
using BeauRoutine;
using Lorbetor;
using Python.Runtime;
using UnityEngine;

namespace robocode
{
	/// <summary>
	/// Runs the robots' Python scripts: one thread per script, with the game's Python API
	/// (the "lorbetor" module over ControllablesImpl, ScriptRuntimeImpl and InputImpl) importable,
	/// its output and errors sent to the script console, and calls into the game run on the main thread.
	/// </summary>
	public sealed class ScriptingRuntime
	{
		#region Types

		/// <summary>
		/// The scripting language's files.
		/// </summary>
		public struct LanguageInfo
		{
			public string name;
			public string fileExt;
			public string templateFileLocation;
		}

		/// <summary>
		/// Texts the runtime is set up with.
		/// </summary>
		public sealed class Config
		{
			public string templateContents;
			public string apiModuleName;
			public string apiModuleContents;
		}

		/// <summary>
		/// Shared between the main thread and the script's thread: the flags and the signal are
		/// volatile so each side sees the other's writes, and pythonThreadId stays 0 until the
		/// thread has taken Python's lock.
		/// </summary>
		private sealed class ScriptRecord
		{
			public ScriptHandle handle;
			public string path;
			public Thread thread;
			public ulong pythonThreadId;
			public volatile bool quitting;
			public volatile bool ended;
			public volatile float signal;
			public ScriptQuitResponse quitResponse = ScriptQuitResponse.ForceClose;
			public Action<ScriptHandle> onEnd;
			public readonly List<Routine> routines = new List<Routine>();
		}

		/// <summary>
		/// Runs queued calls on the main thread each frame.
		/// </summary>
		private sealed class MainThreadPump : MonoBehaviour
		{
			private void Awake()
			{
				// scripts started for live mode run once it has changed: the console clears on that change; the scripts end
				// with the scene whose robots ran them
				Messenger.Require(this).Register<bool>(Playspace.Message.LiveModeChanged, (bool inLive) => I.ReleaseWaitingStarts())
					.Register(SceneLoader.Message.WillLoad, () => I.ForceQuitAllScripts());
			}

			/// <summary>
			/// Runs every frame, so queued work waits at most one frame plus whatever is queued
			/// ahead of it.
			/// </summary>
			private void Update()
			{
				I.Pump();
			}
		}

		#endregion // Types

		static private ScriptingRuntime s_Instance;

		/// <summary>
		/// The runtime.
		/// </summary>
		static public ScriptingRuntime I
		{
			get { return s_Instance ?? (s_Instance = new ScriptingRuntime()); }
		}

		private readonly object m_Lock = new object();
		private readonly Dictionary<ScriptHandle, ScriptRecord> m_Scripts = new Dictionary<ScriptHandle, ScriptRecord>();
		/// <summary>
		/// Maps the Python thread id that RunScript records to that thread's handle. The lorbetor
		/// module passes threading.get_ident() as the key. Entries exist only while the script's
		/// thread runs.
		/// </summary>
		private readonly ConcurrentDictionary<ulong, ScriptHandle> m_ThreadHandles = new ConcurrentDictionary<ulong, ScriptHandle>();
		private readonly ConcurrentQueue<Action> m_MainThreadQueue = new ConcurrentQueue<Action>();
		/// <summary>
		/// Thread starts held back until the next live-mode change; ReleaseWaitingStarts moves them
		/// to the main-thread queue.
		/// </summary>
		private readonly List<Action> m_StartsOnLiveChanged = new List<Action>();
		/// <summary>
		/// One input buffer shared by all scripts: each line goes to whichever script reads first.
		/// </summary>
		private readonly BlockingCollection<string> m_Input = new BlockingCollection<string>();

		private Thread m_MainThread;
		private MainThreadPump m_Pump;
		/// <summary>
		/// Starts at 1, which leaves id 0, the default handle, unused.
		/// </summary>
		private int m_NextId = 1;
		private bool m_EngineReady;
		/// <summary>
		/// After startup the main thread releases Python's lock, so script threads can take it with
		/// Py.GIL().
		/// </summary>
		private IntPtr m_MainThreadState;

		private ScriptingRuntime()
		{
			config = new Config()
			{
				templateContents = TemplateScript,
				apiModuleName = "lorbetor",
				apiModuleContents = ApiModule
			};
		}

		/// <summary>
		/// The scripts' language: its file extension, and the template file new scripts start from (under the data path;
		/// the game writes it from the config when it is missing).
		/// </summary>
		public LanguageInfo langInfo
		{
			get
			{
				return new LanguageInfo()
				{
					name = "Python",
					fileExt = ".py",
					templateFileLocation = Path.Combine(Application.persistentDataPath, "template.py")
				};
			}
		}

		public Config config { get; private set; }

		/// <summary>
		/// Called on the main thread when a script has ended, however it ended.
		/// </summary>
		public event Action<ScriptHandle> onScriptEnded;

		/// <summary>
		/// If any script is running.
		/// </summary>
		public bool hasRunningScripts
		{
			// Records are removed only in EndScript, so scripts whose threads still wait for live
			// mode count as running.
			get { lock (m_Lock) return m_Scripts.Count > 0; }
		}

		#region Starting and stopping

		/// <summary>
		/// Starts the script at the given path on its own thread. Returns its handle, or null if it cannot run.
		/// The given callback runs on the main thread once the script has ended.
		/// </summary>
		public ScriptHandle? StartScript(string inPath, Action<ScriptHandle> inOnEnd)
		{
			// The first call decides which thread is main and must come from Unity's main thread,
			// since it creates a GameObject.
			EnsurePump();

			if (string.IsNullOrEmpty(inPath) || !File.Exists(inPath))
			{
				PrintError(string.Format("Script not found: {0}", inPath));
				return null;
			}

			// EnsureEngine prints its own failure, and the next StartScript tries again.
			if (!EnsureEngine())
				return null;

			ScriptRecord record = new ScriptRecord();
			lock (m_Lock)
			{
				// the first script of a run reads none of the lines typed before it, or left unread by the last run
				if (m_Scripts.Count == 0)
					while (m_Input.TryTake(out _)) { }
				// The id is taken and the record added under the lock, so two callers never share
				// a handle.
				record.handle = new ScriptHandle(m_NextId++);
				m_Scripts.Add(record.handle, record);
			}
			record.path = inPath;
			record.onEnd = inOnEnd;

			// The file is read once here, so edits made after this call do not affect this run.
			string code = File.ReadAllText(inPath);
			record.thread = new Thread(() => RunScript(record, code));
			// Background threads do not keep the process alive when it exits.
			record.thread.IsBackground = true;
			record.thread.Name = "Script " + record.handle.id;
			// runs once live mode has changed: the caller first hands the script its microcontroller and ports
			m_StartsOnLiveChanged.Add(() => record.thread.Start());

			// The handle is returned before the thread starts, so the caller can bind the script's
			// hooks before any script code runs.
			return record.handle;
		}

		/// <summary>
		/// Asks a script to quit. Unless it asked not to be, it is ended at once.
		/// </summary>
		public void StopScript(ScriptHandle inHandle)
		{
			ScriptRecord record = Find(inHandle);
			if (record == null)
				return;

			// quitting is set in both cases; a DoNotForceClose script only learns of it by polling
			// is_quitting().
			record.quitting = true;
			if (record.quitResponse == ScriptQuitResponse.ForceClose)
				Interrupt(record);
		}

		/// <summary>
		/// Ends every script now and waits for their threads.
		/// </summary>
		public void ForceQuitAllScripts()
		{
			List<ScriptRecord> records;
			// A copy, because EndScript removes records from m_Scripts while this method runs.
			lock (m_Lock)
				records = new List<ScriptRecord>(m_Scripts.Values);

			foreach (ScriptRecord record in records)
			{
				record.quitting = true;
				Interrupt(record);
			}

			// threads not yet started start now, and end at once
			ReleaseWaitingStarts();
			// This Pump starts those threads. They see quitting already set, return before running
			// any script code, and queue their EndScript.
			Pump();

			foreach (ScriptRecord record in records)
			{
				// Each thread gets up to 2000 ms, one after another, so three stuck scripts can
				// hold the caller for about 6 seconds. Joining the current thread could never
				// succeed, and Join on an unstarted thread throws.
				if (record.thread != null && record.thread != Thread.CurrentThread && record.thread.ThreadState != ThreadState.Unstarted)
					record.thread.Join(2000);
			}

			// Runs the EndScript actions that finished threads queued; the loop below ends the
			// rest, and the ended flag keeps any script from ending twice.
			Pump();
			// a thread that outlasts the wait (in a sleep that Python does not interrupt) finishes alone: its script ends now
			foreach (ScriptRecord record in records)
				EndScript(record);
		}

		/// <summary>
		/// Sets how the script responds to a request to quit.
		/// </summary>
		public void SetQuitResponse(ScriptHandle inHandle, ScriptQuitResponse inResponse)
		{
			ScriptRecord record = Find(inHandle);
			if (record != null)
				record.quitResponse = inResponse;
		}

		/// <summary>
		/// Returns if the script was asked to quit.
		/// </summary>
		public bool IsQuitting(ScriptHandle inHandle)
		{
			ScriptRecord record = Find(inHandle);
			// An unknown handle reads as quitting, so a loop on it stops once the record has been
			// removed.
			return record == null || record.quitting;
		}

		/// <summary>
		/// Sets the signal that the script's microcontroller receives from the transmitters.
		/// </summary>
		public void SetScriptSignal(ScriptHandle inHandle, float inSignal)
		{
			ScriptRecord record = Find(inHandle);
			if (record != null)
				record.signal = inSignal;
		}

		/// <summary>
		/// Returns the signal the script's microcontroller receives.
		/// </summary>
		public float GetScriptSignal(ScriptHandle inHandle)
		{
			ScriptRecord record = Find(inHandle);
			// Unknown handles read 0.
			return record != null ? record.signal : 0;
		}

		/// <summary>
		/// Sends a line of text to the scripts' standard input.
		/// </summary>
		public void WriteInput(string inText)
		{
			if (inText == null)
				return;

			// each line that a newline ends, an empty one too (Return on an empty input line), and the text after the last one
			string[] lines = inText.Split('\n');
			// Examples: "a\nb\n" splits into "a", "b" and "" and adds "a" and "b"; "\n" adds one
			// empty line; "abc" adds "abc"; "" adds nothing.
			for (int i = 0; i < lines.Length; i++)
			{
				if (i < lines.Length - 1 || lines[i].Length > 0)
					m_Input.Add(lines[i]);
			}
		}

		#endregion // Starting and stopping

		#region Threads

		/// <summary>
		/// Returns the script running on the given Python thread.
		/// </summary>
		public bool TryGetHandleFromThread(ulong inThreadId, out ScriptHandle outHandle)
		{
			return m_ThreadHandles.TryGetValue(inThreadId, out outHandle);
		}

		/// <summary>
		/// Runs a routine on the main thread for as long as the script runs.
		/// </summary>
		public void RegisterRoutine(ScriptHandle inHandle, IEnumerator inRoutine)
		{
			// The check and the start both run on the main thread, so a script that has already
			// ended never gets a routine. The routine runs on the pump component and is stopped by
			// EndScript.
			RunOnMainThread(() =>
			{
				ScriptRecord record = Find(inHandle);
				if (record == null || record.ended)
					return;

				Routine routine = Routine.Start(m_Pump, inRoutine);
				lock (m_Lock)
					record.routines.Add(routine);
			});
		}

		/// <summary>
		/// Runs the given function with the given argument on the main thread and returns its result,
		/// waiting for it (with Python's lock released). Returns the default if the script quits meanwhile.
		/// </summary>
		static public R AsyncInvoke<T, R>(ulong inThreadId, Func<T, R> inFunc, T inContext)
		{
			ScriptingRuntime runtime = I;
			// On the main thread the function runs directly, since waiting for the queue there
			// would never return.
			if (runtime.IsMainThread())
				return inFunc(inContext);

			// If the thread is not registered, handle stays default and Find returns null. The
			// call then gives up with default(R) after the first 50 ms unless the function has
			// already finished.
			runtime.TryGetHandleFromThread(inThreadId, out ScriptHandle handle);

			R result = default(R);
			Exception error = null;
			using (ManualResetEventSlim done = new ManualResetEventSlim(false))
			{
				runtime.m_MainThreadQueue.Enqueue(() =>
				{
					try
					{
						result = inFunc(inContext);
					}
					catch (Exception e)
					{
						error = e;
					}
					done.Set();
				});

				// Python's lock is released while waiting, so other scripts can take it, and so
				// can the main thread if the function calls into Python.
				IntPtr state = PythonEngine.BeginAllowThreads();
				try
				{
					// Polls every 50 ms. Once the script is stopped, it returns default(R) without
					// waiting further, and the queued function may still run later.
					while (!done.Wait(50))
					{
						ScriptRecord record = runtime.Find(handle);
						if (record == null || record.quitting)
							return default(R);
					}
				}
				finally
				{
					PythonEngine.EndAllowThreads(state);
				}
			}

			// An exception from the function is caught on the main thread and thrown again here,
			// on the script's thread.
			if (error != null)
				throw error;
			return result;
		}

		/// <summary>
		/// Queues an action to run on the main thread.
		/// </summary>
		static public void RunOnMainThread(Action inAction)
		{
			ScriptingRuntime runtime = I;
			// Runs inline on the main thread; otherwise it is queued without waiting, so the
			// caller returns before the action runs.
			if (runtime.IsMainThread())
				inAction();
			else
				runtime.m_MainThreadQueue.Enqueue(inAction);
		}

		/// <summary>
		/// Reads a line of the scripts' standard input, waiting for it (pythonnet releases Python's lock while a .NET
		/// method runs). Returns null if the script quits meanwhile.
		/// </summary>
		static public string ReadInputLine(ulong inThreadId)
		{
			ScriptingRuntime runtime = I;
			runtime.TryGetHandleFromThread(inThreadId, out ScriptHandle handle);

			while (true)
			{
				// Waits up to 50 ms per try, then checks whether the script still runs; an
				// unregistered thread gets null after its first empty wait.
				if (runtime.m_Input.TryTake(out string line, 50))
					return line;

				ScriptRecord record = runtime.Find(handle);
				if (record == null || record.quitting)
					return null;
			}
		}

		/// <summary>
		/// Prints a script's output to the console.
		/// </summary>
		static public void WriteOutput(string inText)
		{
			// The lorbetor module's _Output sends lines without their newline, so an empty line
			// printed by a script arrives empty and is dropped here.
			if (string.IsNullOrEmpty(inText) || inText == "\n")
				return;
			string text = inText.TrimEnd('\n');
			RunOnMainThread(() => Print(text));
		}

		/// <summary>
		/// Prints a script's error output to the console.
		/// </summary>
		static public void WriteError(string inText)
		{
			if (string.IsNullOrEmpty(inText) || inText == "\n")
				return;
			string text = inText.TrimEnd('\n');
			RunOnMainThread(() => PrintError(text));
		}

		private bool IsMainThread()
		{
			// Before EnsurePump has run, every thread counts as main, so RunOnMainThread runs
			// actions inline.
			return m_MainThread == null || Thread.CurrentThread == m_MainThread;
		}

		private ScriptRecord Find(ScriptHandle inHandle)
		{
			lock (m_Lock)
			{
				m_Scripts.TryGetValue(inHandle, out ScriptRecord record);
				return record;
			}
		}

		#endregion // Threads

		#region Python

		// Runs on the script's thread.
		private void RunScript(ScriptRecord inRecord, string inCode)
		{
			try
			{
				// Held for the whole run; AsyncInvoke releases it explicitly while it waits for
				// the main thread.
				using (Py.GIL())
				{
					inRecord.pythonThreadId = PythonEngine.GetPythonThreadID();
					// Recorded with the lock held and before the quitting check. Interrupt takes
					// the same lock, so it either sees this id or the thread stops at the check
					// below.
					m_ThreadHandles[inRecord.pythonThreadId] = inRecord.handle;

					// A script stopped before its thread started returns here without running any
					// code; the outer finally still queues EndScript.
					if (inRecord.quitting)
						return;

					// Each script gets a fresh __main__ scope, so its globals are separate from
					// other scripts'.
					using (PyModule scope = Py.CreateScope("__main__"))
					{
						scope.Set("__file__", inRecord.path);
						try
						{
							scope.Exec(inCode);
						}
						catch (PythonException e)
						{
							// a syntax error has no traceback to format: its type and message tell it; sys.exit() ends the
							// script quietly, as Python does
							if (!IsExit(e) && (!inRecord.quitting || !IsInterrupt(e)))
								WriteError(e.Traceback != null ? e.Format() : e.Type.Name + ": " + e.Message);
						}
						finally
						{
							// Runs even after an error, so the last partial line of output or
							// error text is still sent.
							FlushOutput();
						}
					}
				}
			}
			catch (Exception e)
			{
				// Failures outside the script's own code are reported by their message only.
				WriteError(e.Message);
			}
			finally
			{
				// Always runs, even after the early return above: the id mapping is removed and
				// EndScript is queued for the main thread.
				m_ThreadHandles.TryRemove(inRecord.pythonThreadId, out ScriptHandle _);
				m_MainThreadQueue.Enqueue(() => EndScript(inRecord));
			}
		}

		// Sends what the script printed after its last line break.
		static private void FlushOutput()
		{
			try
			{
				using (PyObject sys = Py.Import("sys"))
				{
					sys.GetAttr("stdout").InvokeMethod("flush");
					sys.GetAttr("stderr").InvokeMethod("flush");
				}
			}
			catch (PythonException)
			{
			}
		}

		static private bool IsInterrupt(PythonException inException)
		{
			string type = inException.Type != null ? inException.Type.ToString() : string.Empty;
			return type.Contains("KeyboardInterrupt");
		}

		/// <summary>
		/// sys.exit() raises SystemExit, which RunScript lets end a script without an error
		/// message.
		/// </summary>
		static private bool IsExit(PythonException inException)
		{
			return inException.Type != null && inException.Type.ToString().Contains("SystemExit");
		}

		// Runs on the main thread once a script's thread is done.
		private void EndScript(ScriptRecord inRecord)
		{
			// EndScript can be reached twice, from the queued action and from ForceQuitAllScripts;
			// this flag makes the second call do nothing.
			if (inRecord.ended)
				return;
			inRecord.ended = true;

			// Under the lock because RegisterRoutine adds routines under it.
			lock (m_Lock)
			{
				foreach (Routine routine in inRecord.routines)
					routine.Stop();
				inRecord.routines.Clear();
				m_Scripts.Remove(inRecord.handle);
			}

			// The record is already gone when the callbacks run, so hasRunningScripts excludes
			// this script. The per-script callback runs before the event.
			inRecord.onEnd?.Invoke(inRecord.handle);
			onScriptEnded?.Invoke(inRecord.handle);
		}

		private void Interrupt(ScriptRecord inRecord)
		{
			// There is nothing to interrupt before the engine starts or after the script has
			// ended.
			if (!m_EngineReady || inRecord.ended)
				return;

			// the script's thread notes its id and checks for quitting with Python's lock held
			using (Py.GIL())
			{
				// The interrupt surfaces in the script as the KeyboardInterrupt that RunScript
				// keeps quiet about while quitting.
				if (inRecord.pythonThreadId != 0)
					PythonEngine.Interrupt(inRecord.pythonThreadId);
			}
		}

		// Starts Python once, with the game's API module importable.
		private bool EnsureEngine()
		{
			if (m_EngineReady)
				return true;

			try
			{
				// Initialize runs only if Python is not already up, so a retry after a failure in
				// module setup goes straight to building the module.
				if (!PythonEngine.IsInitialized)
				{
					if (string.IsNullOrEmpty(Runtime.PythonDLL))
						Runtime.PythonDLL = FindPythonLibrary();
					PythonEngine.Initialize();
				}

				using (PyModule module = Py.CreateScope(config.apiModuleName))
				{
					// __assembly__ is set before the module code runs, because that code passes it
					// to clr.AddReference to load this assembly's types.
					module.Set("__assembly__", typeof(ScriptingRuntime).Assembly.GetName().Name);
					// Running the module code also replaces sys.stdout, sys.stderr and sys.stdin,
					// for every script, with the module's line-based writers and reader.
					module.Exec(config.apiModuleContents);
					PyObject sys = Py.Import("sys");
					// Registering the scope in sys.modules is what lets scripts import it by name.
					sys.GetAttr("modules").SetItem(config.apiModuleName, module);
				}

				// The main thread gives up Python's lock here; Interrupt and other main-thread
				// calls take it again with Py.GIL().
				m_MainThreadState = PythonEngine.BeginAllowThreads();
				m_EngineReady = true;
			}
			catch (Exception e)
			{
				// m_EngineReady stays false, so the next StartScript tries again.
				PrintError("Python could not start: " + e.Message);
				return false;
			}

			return true;
		}

		// Debian's shared Python library, unless one was named with PYTHONNET_PYDLL.
		static private string FindPythonLibrary()
		{
			// A name given in the environment always wins over the search.
			string named = Environment.GetEnvironmentVariable("PYTHONNET_PYDLL");
			if (!string.IsNullOrEmpty(named))
				return named;

			foreach (string folder in new[] { "/usr/lib", "/usr/local/lib" })
			{
				if (!Directory.Exists(folder))
					continue;

				List<string> candidates = new List<string>();
				// Candidates from the multiarch subfolders and from the folder itself are pooled
				// per folder; /usr/local/lib is searched only if /usr/lib yields none.
				foreach (string dir in Directory.GetDirectories(folder, "*-linux-gnu"))
					candidates.AddRange(Directory.GetFiles(dir, "libpython3*.so*"));
				candidates.AddRange(Directory.GetFiles(folder, "libpython3*.so*"));

				// Sorted by minor version, then by name, and taken from the end. With
				// libpython3.9.so.1.0 and libpython3.11.so.1.0, the second wins (11 > 9);
				// libpython3.so, at -1, wins only when it is alone.
				candidates.Sort((a, b) =>
				{
					int c = PythonMinor(a).CompareTo(PythonMinor(b));
					return c != 0 ? c : StringComparer.Ordinal.Compare(a, b);
				});
				for (int i = candidates.Count - 1; i >= 0; i--)
				{
					// Static archives ending in .a are passed over.
					if (!candidates[i].EndsWith(".a"))
						return candidates[i];
				}
			}

			// When nothing is found, the bare name is left for the system loader to resolve.
			return "libpython3.so";
		}

		// The minor version in a library's name, or -1 for the generic libpython3.
		static private int PythonMinor(string inPath)
		{
			string name = Path.GetFileName(inPath);
			// Skips the 11 characters of "libpython3.". For libpython3.12.so.1.0, digits are read
			// from index 11 and give 12; libpython3.so has 's' there and gives -1.
			int i = "libpython3.".Length;
			if (name.Length <= i || !char.IsDigit(name[i]))
				return -1;
			int minor = 0;
			while (i < name.Length && char.IsDigit(name[i]))
				minor = minor * 10 + (name[i++] - '0');
			return minor;
		}

		#endregion // Python

		#region Main thread

		private void EnsurePump()
		{
			if (m_Pump != null)
				return;

			// The thread that first calls EnsurePump becomes the main thread for IsMainThread.
			m_MainThread = Thread.CurrentThread;
			GameObject go = new GameObject("ScriptingRuntime");
			// Kept across scene loads, so queued work and the quit on scene load keep running.
			UnityEngine.Object.DontDestroyOnLoad(go);
			m_Pump = go.AddComponent<MainThreadPump>();
		}

		// the threads of scripts started for live mode start on the main thread's next pump
		private void ReleaseWaitingStarts()
		{
			// Only queued here, so the threads start on the next Pump rather than inside this
			// call.
			foreach (Action start in m_StartsOnLiveChanged)
				m_MainThreadQueue.Enqueue(start);
			m_StartsOnLiveChanged.Clear();
		}

		private void Pump()
		{
			// Only the actions present at the start are run; anything queued while pumping waits
			// for the next call, so a pump always ends. A failing action is logged, and the rest
			// still run.
			int count = m_MainThreadQueue.Count;
			while (count-- > 0 && m_MainThreadQueue.TryDequeue(out Action action))
			{
				try
				{
					action();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}

		static private void Print(string inText)
		{
			ConsoleInfo.SendMessage(inText);
		}

		static private void PrintError(string inText)
		{
			ConsoleInfo.SendError(inText);
		}

		#endregion // Main thread

		#region Texts

		/// <summary>
		/// Becomes config.templateContents in the constructor. It calls port, is_quitting, signal
		/// and sleep from the API module, so renaming those breaks new scripts.
		/// </summary>
		private const string TemplateScript =
@"import lorbetor

# This script runs on the robot's microcontroller while the robot is live.
# lorbetor.port(n) is the part linked to port n of the microcontroller.

motor = lorbetor.port(1)

while not lorbetor.is_quitting():
    # read the transmitter signal sent to the microcontroller
    signal = lorbetor.signal()
    if motor is not None:
        # forward while the signal is on, stop otherwise
        motor.set_signal(0, signal)
    lorbetor.sleep()
";

		/// <summary>
		/// Becomes the lorbetor module. _Output buffers text per thread id until a newline, so
		/// lines from different scripts do not mix. _Input turns a null from ReadInputLine into '',
		/// which Python readers take as end of input. sleep waits in steps of at most 0.05 s, so a
		/// stop request ends it between steps.
		/// </summary>
		private const string ApiModule =
@"import sys
import threading
import time
import clr
clr.AddReference(__assembly__)
from robocode import ControllablesImpl, ScriptRuntimeImpl, InputImpl, ScriptingRuntime

def _tid():
    return threading.get_ident()

class _Output:
    # each script's text is sent a line at a time
    def __init__(self, error):
        self._error = error
        self._pending = {}
    def _send(self, line):
        if self._error:
            ScriptingRuntime.WriteError(line)
        else:
            ScriptingRuntime.WriteOutput(line)
    def write(self, text):
        text = str(text)
        lines = (self._pending.pop(_tid(), '') + text).split('\n')
        if lines[-1]:
            self._pending[_tid()] = lines[-1]
        for line in lines[:-1]:
            self._send(line)
        return len(text)
    def flush(self):
        rest = self._pending.pop(_tid(), '')
        if rest:
            self._send(rest)

class _Input:
    def readline(self):
        line = ScriptingRuntime.ReadInputLine(_tid())
        return '' if line is None else line + '\n'

sys.stdout = _Output(False)
sys.stderr = _Output(True)
sys.stdin = _Input()

class Controllable:
    def __init__(self, reference):
        self._ref = reference
    def type(self):
        return int(self._ref.hook.controllableType)
    def set_signal(self, signal, axis=1.0):
        self._ref.set_signal(int(signal), float(axis))
    def release_signal(self, signal):
        self._ref.release_signal(int(signal))
    def set_priority(self, priority):
        self._ref.set_priority(int(priority))
    def readout(self, key):
        return self._ref.get_readout(key)
    def stream(self, key):
        return self._ref.register_stream_listener(key, _tid())
    def get(self, key):
        return self._ref.get_property(key)
    def set(self, key, value):
        self._ref.set_float_property(key, float(value))
    def send(self, message):
        self._ref.send_message(str(message))

def _wrap(reference):
    if reference.hook is None:
        return None
    return Controllable(reference)

def port(number):
    return _wrap(ControllablesImpl.get_reference(_tid(), number))

def self_controllable():
    return _wrap(ControllablesImpl.get_self_reference(_tid()))

def ports():
    return [int(p) for p in ControllablesImpl.occupied_ports(_tid())]

def signal():
    me = self_controllable()
    value = me.readout('signal') if me is not None else None
    return 0.0 if value is None else float(value)

def is_quitting():
    return ScriptRuntimeImpl.is_quitting(_tid())

def require_force_close(value):
    ScriptRuntimeImpl.require_force_close(_tid(), bool(value))

def sample_duration():
    return ScriptRuntimeImpl.get_sample_duration()

def sleep(seconds=None):
    # in short waits, so that Stop ends the script between them (an interrupt reaches no thread inside time.sleep)
    end = time.monotonic() + (sample_duration() if seconds is None else seconds)
    while not is_quitting():
        left = end - time.monotonic()
        if left <= 0:
            break
        time.sleep(min(left, 0.05))

LEFT = 1
RIGHT = 6

def hand_transmitter(hand, index=0):
    return InputImpl.get_hand_transmitter(hand, index)

def custom_transmitter():
    return InputImpl.get_custom_transmitter()

def is_letter_pressed(letter):
    return InputImpl.is_letter_pressed(ord(letter))

def is_digit_pressed(digit):
    return InputImpl.is_digit_pressed(int(digit))
";

		#endregion // Texts
	}
}
