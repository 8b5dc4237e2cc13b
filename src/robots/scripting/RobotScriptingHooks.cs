/*
 * Connects running robot scripts to the game state they may touch: the controllable hooks bound to
 * each script, and scripted input for transmitters and the keyboard. RobotScriptingHooks
 * subscribes to ScriptingRuntime.onScriptEnded. When a script ends, ScriptedControllableManager
 * drops its hooks and lowers their reference counts, and once no script runs,
 * ScriptedInputManager.Reset zeroes all scripted input. ActivateTransmitter switches a transmitter
 * to scripted input by attaching a ScriptedInputDevice, whose code values scripts write and the
 * transmitter reads.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using BeauUtil;
using Lorbetor;
using UnityEngine;

namespace robocode
{
	/// <summary>
	/// What robot scripts reach of the game: the controllables on their microcontrollers' ports, and input.
	/// </summary>
	public class RobotScriptingHooks
	{
		public ScriptedControllableManager controllableManager { get; } = new ScriptedControllableManager();
		public ScriptedInputManager inputManager { get; } = new ScriptedInputManager();

		private RobotManager m_RobotManager;

		/// <summary>
		/// Starts for the given robot manager: a script's hooks are released when it ends.
		/// </summary>
		public void Init(RobotManager inManager)
		{
			// Subscribes only on the first Init; later calls just replace the robot manager, so
			// the handler is not added twice.
			if (m_RobotManager == null)
				ScriptingRuntime.I.onScriptEnded += OnScriptEnded;

			m_RobotManager = inManager;
			inputManager.Init(inManager);
		}

		private void OnScriptEnded(ScriptHandle inHandle)
		{
			controllableManager.ReleaseScript(inHandle);
			// EndScript removes the record before raising the event, so when the last script ends
			// this is already false and input is reset.
			if (!ScriptingRuntime.I.hasRunningScripts)
				inputManager.Reset();
		}
	}

	/// <summary>
	/// Controllables reachable by running scripts: each script's own microcontroller, and the parts on its ports.
	/// </summary>
	public class ScriptedControllableManager
	{
		public ConcurrentDictionary<ScriptHandle, ControllableScriptHook> microcontrollers { get; } = new ConcurrentDictionary<ScriptHandle, ControllableScriptHook>();
		public ConcurrentDictionary<PortAddress, ControllableScriptHook> controllableHooks { get; } = new ConcurrentDictionary<PortAddress, ControllableScriptHook>();

		/// <summary>
		/// Drops a script's controllables, releasing its references on them.
		/// </summary>
		public void ReleaseScript(ScriptHandle inHandle)
		{
			// TryRemove means each entry is decremented at most once, even if the same handle is
			// released twice. A hook whose count reaches zero clears its readouts, streams and
			// signals.
			if (microcontrollers.TryRemove(inHandle, out ControllableScriptHook microcontroller) && microcontroller != null)
				((IRefCounted) microcontroller).ReferenceCount--;

			// Keys returns a snapshot, so entries can be removed inside the loop; only ports whose
			// address carries this script's handle are dropped.
			foreach (PortAddress address in controllableHooks.Keys)
			{
				if (address.scriptHandle == inHandle && controllableHooks.TryRemove(address, out ControllableScriptHook hook) && hook != null)
					((IRefCounted) hook).ReferenceCount--;
			}
		}
	}

	/// <summary>
	/// Input that scripts send (virtual transmitters) and read (the keyboard).
	/// </summary>
	public class ScriptedInputManager
	{
		/// <summary>
		/// Which letters and digits are held down, updated each frame for scripts to read.
		/// </summary>
		public class KeyboardState
		{
			private readonly bool[] m_Letters = new bool[26];
			private readonly bool[] m_Digits = new bool[10];
			private readonly object m_Lock = new object();

			/// <summary>
			/// Replaces the whole set under the lock: everything is cleared, then the given letters
			/// are set, so readers see either the old set or the new one. Case is ignored: 'C'
			/// gives 'c' - 'a' = 2, while '1' gives a negative index and is skipped.
			/// </summary>
			public void SetLetters(List<char> inPressed)
			{
				lock (m_Lock)
				{
					Array.Clear(m_Letters, 0, m_Letters.Length);
					for (int i = 0; i < inPressed.Count; i++)
					{
						int index = char.ToLowerInvariant(inPressed[i]) - 'a';
						if (index >= 0 && index < m_Letters.Length)
							m_Letters[index] = true;
					}
				}
			}

			public void SetDigits(List<int> inPressed)
			{
				lock (m_Lock)
				{
					Array.Clear(m_Digits, 0, m_Digits.Length);
					for (int i = 0; i < inPressed.Count; i++)
					{
						// Digits outside 0 to 9 are ignored.
						if (inPressed[i] >= 0 && inPressed[i] < m_Digits.Length)
							m_Digits[inPressed[i]] = true;
					}
				}
			}

			public bool GetLetter(char inLetter)
			{
				// Any character that is not a to z after lowering reads as not pressed.
				int index = char.ToLowerInvariant(inLetter) - 'a';
				lock (m_Lock)
					return index >= 0 && index < m_Letters.Length && m_Letters[index];
			}

			public bool GetDigit(int inDigit)
			{
				lock (m_Lock)
					return inDigit >= 0 && inDigit < m_Digits.Length && m_Digits[inDigit];
			}

			public void Clear()
			{
				lock (m_Lock)
				{
					Array.Clear(m_Letters, 0, m_Letters.Length);
					Array.Clear(m_Digits, 0, m_Digits.Length);
				}
			}
		}

		private RobotManager m_RobotManager;

		/// <summary>
		/// Each transmitter's scripted input, by transmitter id.
		/// </summary>
		public ConcurrentDictionary<TransmitterID, ScriptedInputDevice> inputDevices { get; } = new ConcurrentDictionary<TransmitterID, ScriptedInputDevice>();

		/// <summary>
		/// Activates a transmitter for scripted input (on the main thread).
		/// </summary>
		public Action<TransmitterID> cmdActivateTransmitter { get; private set; }

		public KeyboardState keyboardState { get; } = new KeyboardState();

		public ScriptedInputManager()
		{
			// Bound once so callers can be handed the method as a delegate.
			cmdActivateTransmitter = ActivateTransmitter;
		}

		public void Init(RobotManager inManager)
		{
			m_RobotManager = inManager;
		}

		/// <summary>
		/// Drops every scripted input: transmitters go back to the player alone (their devices stay, all zero).
		/// </summary>
		public void Reset()
		{
			// Devices stay in inputDevices and stay attached to their transmitters. Only their
			// values are dropped, so every code reads 0 until scripts write again.
			foreach (var pair in inputDevices)
				pair.Value.Clear();
			keyboardState.Clear();
		}

		// Activates the transmitter with the player's input device for its category, and feeds it the scripted input.
		private void ActivateTransmitter(TransmitterID inID)
		{
			// Does nothing until Init has supplied a robot manager that has a transmitter manager.
			if (m_RobotManager == null || m_RobotManager.transmitterManager == null)
				return;

			Transmitter transmitter = m_RobotManager.transmitterManager.GetTransmitter(inID);
			if (transmitter == null)
				return;

			// GetOrAdd reuses the transmitter's existing device, so values written earlier
			// survive. The device is attached even if no player input is found below.
			transmitter.scriptedInput = inputDevices.GetOrAdd(inID, ScriptedInputDevice.New);

			if (!transmitter.isActive)
			{
				// A transmitter that is already active keeps its current input device.
				InputDevice device = FindInputDevice(transmitter.category);
				if (device != null)
					transmitter.Activate(device, null);
			}
		}

		static private InputDevice FindInputDevice(TransmitterCategory inCategory)
		{
			// The first of the active player's hands that has controller input of the category
			// wins; with no player or no match, the result is null.
			IPlayer player = PlayerManager.activePlayer;
			if (player == null)
				return null;

			var hands = player.hands;
			for (int i = 0; i < hands.Count; i++)
			{
				InputDevice device = hands[i].GetControllerInput(inCategory);
				if (device != null)
					return device;
			}

			return null;
		}
	}

	/// <summary>
	/// A transmitter's input as set by scripts: a value for each input code.
	/// </summary>
	public class ScriptedInputDevice : IScriptedInputDevice
	{
		public readonly ConcurrentDictionary<int, float> codeValues = new ConcurrentDictionary<int, float>();

		/// <summary>
		/// Makes a device for the given transmitter.
		/// </summary>
		static public ScriptedInputDevice New(TransmitterID inID)
		{
			// The id is unused; the signature matches the factory that inputDevices.GetOrAdd
			// takes.
			return new ScriptedInputDevice();
		}

		/// <summary>
		/// True if any code holds a nonzero value; codes never written count as 0.
		/// </summary>
		public bool Any()
		{
			foreach (var pair in codeValues)
			{
				if (pair.Value != 0)
					return true;
			}
			return false;
		}

		public bool Any(int inCode)
		{
			return GetValue(inCode) != 0;
		}

		public float GetValue(int inCode)
		{
			// A code never written reads 0, the same as a cleared one.
			return codeValues.TryGetValue(inCode, out float value) ? value : 0;
		}

		public bool Get(int inCode)
		{
			return GetValue(inCode) != 0;
		}

		public void Clear()
		{
			codeValues.Clear();
		}
	}
}
