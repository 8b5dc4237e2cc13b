/*
 * Bridges player input to Python scripts. Transmitter values are read through
 * ScriptingRuntime.AsyncInvoke or written straight into a shared device table. Keyboard state is
 * polled once per frame by UpdateKeyBoardState and then read back by code point or digit. Per-key
 * event streams and transmitter sample streams are coroutines registered against the calling
 * script's handle; each fills a concurrent queue that the script drains, and each stops once its
 * queue passes a size limit.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using BeauRoutine;
using BeauUtil;
using Python.Runtime;
using Lorbetor;
using UnityEngine;
using UnityEngine.UI;

namespace robocode
{
	public static class InputImpl
	{
		/// <summary>
		/// set_key writes the device's value table directly, while get_key, activate and deactivate
		/// go through the thread-aware static helpers below.
		/// </summary>
		public class TransmitterReference
		{
			protected TransmitterID id;
			
			protected ScriptedInputDevice device;
			
			public TransmitterReference(TransmitterID id, ScriptedInputDevice device)
			{
				this.id = id;
				this.device = device;
			}

			public void set_key(int key, float value)
			{
				device.codeValues[key] = value;
			}

			public float get_key(ulong threadId, int key)
			{
				return InputImpl.GetTransmitterKey(threadId, id, key);
			}

			public void activate(ulong threadId)
			{
				SetTransmitterActive(threadId, id);
			}

			public void deactivate(ulong threadId)
			{
				DeactivateTransmitter(threadId, id);
			}

			public TransmitterInputStream get_stream(ulong threadId, int key)
			{
				return get_registered_transmitter_key_stream(threadId, (int)id, key);
			}
		}

		/// <summary>
		/// ProcessTransmitterInput fills this once per fixed step. dequeue returns the boxed float,
		/// or null when the queue is empty.
		/// </summary>
		public class TransmitterInputStream
		{
			public ConcurrentQueue<float> stream = new ConcurrentQueue<float>();

			public object dequeue()
			{
				
				if (!stream.TryDequeue(out float data))
				{
					return null;
				}

				return data;
			}
		}
		
		/// <summary>
		/// The transmitter id is the plain sum hand + id. GetOrAdd creates the device on the first
		/// request, so later calls with the same sum share it.
		/// </summary>
		public static TransmitterReference get_hand_transmitter(int hand, int id)
		{
			TransmitterID transmitter = (TransmitterID) (hand + id);
			ScriptedInputDevice device = Lorbetor.RobotManager.ScriptManager.scriptingHooks.inputManager.inputDevices.GetOrAdd(transmitter, ScriptedInputDevice.New);
			return new TransmitterReference(transmitter, device);
		}

		public static TransmitterReference get_custom_transmitter()
		{
			TransmitterID transmitter = TransmitterID.Custom;
			ScriptedInputDevice device = Lorbetor.RobotManager.ScriptManager.scriptingHooks.inputManager.inputDevices.GetOrAdd(transmitter, ScriptedInputDevice.New);
			return new TransmitterReference(transmitter, device);
		}

		private static void SetTransmitterKey(TransmitterID transmitter, int keyCode, float value)
		{
			ScriptedInputDevice device =
				Lorbetor.RobotManager.ScriptManager.scriptingHooks.inputManager.inputDevices.GetOrAdd(transmitter,
					ScriptedInputDevice.New);
			device.codeValues[keyCode] = value;
		}

		public static void set_key(int hand, int id, int button_id, float value)
		{
			SetTransmitterKey((TransmitterID)(hand + id), button_id, value);
		}

		public static void set_key_custom(int keycode, float value)
		{
			SetTransmitterKey(TransmitterID.Custom, keycode, value);
		}

		public static void TestAsync(ulong threadId)
		{
			ScriptingRuntime.AsyncInvoke(threadId, a =>
			{
				Lorbetor.PlayerLog.Log("Testing Async");
				return a;
			}, Algebraic.Unit.unit);
		}

		/// <summary>
		/// Packs the id and key into a tuple for AsyncInvoke and returns the float it yields. A
		/// missing transmitter reads as 0.
		/// </summary>
		private static float GetTransmitterKey(ulong threadId, TransmitterID id, int keyCode)
		{
			System.ValueTuple<TransmitterID, int> context = (id, keyCode);
				
			return ScriptingRuntime.AsyncInvoke(threadId,  cxt =>
			{
				Lorbetor.Transmitter transmitter = Singleton<Lorbetor.RobotManager>.I.transmitterManager.GetTransmitter(cxt.Item1);
				if (transmitter != null)
				{
					return transmitter.GetInputAxis(cxt.Item2);
				}

				return 0f;
			}, context);
		}

		public static float get_key(ulong threadId, int hand, int id, int keyCode)
		{
			return GetTransmitterKey(threadId, (TransmitterID)(hand + id), keyCode);
		}
		public static float get_key_custom(ulong threadId, int keyCode)
		{
			return GetTransmitterKey(threadId, TransmitterID.Custom, keyCode);
		}
		
		/// <summary>
		/// Each call registers a new routine and returns a fresh queue, so asking twice for the
		/// same key samples it twice, once into each stream.
		/// </summary>
		public static TransmitterInputStream get_registered_transmitter_key_stream(ulong threadId, int id, int keyCode)
		{
			if (ScriptingRuntime.I.TryGetHandleFromThread(threadId, out ScriptHandle handle))
			{
				TransmitterInputStream stream = new TransmitterInputStream();
				ScriptingRuntime.I.RegisterRoutine(handle, ProcessTransmitterInput((TransmitterID)id, keyCode, stream, 524288));
				return stream;
			}
			
			Lorbetor.PlayerLog.Error($"Python: Something went wrong.");
			return null;
		}

		/// <summary>
		/// Activates the transmitter once, then samples it every fixed update. A missing or
		/// inactive transmitter adds nothing that step, so the queue can hold fewer entries than
		/// elapsed steps. Once the count passes maxSize the routine logs and ends; the queue keeps
		/// its contents but never grows again.
		/// </summary>
		private static IEnumerator ProcessTransmitterInput(TransmitterID id, int keyCode, TransmitterInputStream output, int maxSize)
		{
			Lorbetor.RobotManager.ScriptManager.scriptingHooks.inputManager?.cmdActivateTransmitter.Invoke(id);
			while (true)
			{
				if (output.stream.Count > maxSize)
				{
					Lorbetor.PlayerLog.Error($"Python Error: transmitter input stream overflow.");
					yield break;
				}
				Lorbetor.Transmitter transmitter = Singleton<Lorbetor.RobotManager>.I.transmitterManager.GetTransmitter(id);
				
				if (transmitter != null && transmitter.isActive)
				{
					output.stream.Enqueue(transmitter.GetInputAxis(keyCode));
				}
				yield return Routine.WaitForFixedUpdate();
			}
		}

		/// <summary>
		/// The null-conditional skips activation when no input manager exists.
		/// </summary>
		private static void SetTransmitterActive(ulong threadId, TransmitterID inId)
		{
			ScriptingRuntime.AsyncInvoke(threadId, id =>
			{
				Lorbetor.RobotManager.ScriptManager.scriptingHooks.inputManager?.cmdActivateTransmitter.Invoke(id);
				return Algebraic.Unit.unit;
			}, inId);
		}

		public static void activate_hand(ulong threadId, int hand, int id = 0)
		{
			SetTransmitterActive(threadId, (TransmitterID) (hand + id));
		}

		public static void activate_custom(ulong threadId)
		{
			SetTransmitterActive(threadId, TransmitterID.Custom);
		}

		private static void DeactivateTransmitter(ulong threadId, TransmitterID inId)
		{
			ScriptingRuntime.AsyncInvoke(threadId, id =>
			{
				Singleton<Lorbetor.RobotManager>.I.transmitterManager.GetTransmitter(id)?.Deactivate();
				return Algebraic.Unit.unit;
			}, inId);
		}

		public static void deactivate_hand(ulong threadId, int hand, int id)
		{
			DeactivateTransmitter(threadId, (TransmitterID) (hand + id));
		}

		public static void deactivate_custom(ulong threadId)
		{
			DeactivateTransmitter(threadId, TransmitterID.Custom);
		}
		#region Keyboard

		/// <summary>
		/// Reuses both lists every frame instead of allocating new ones. The letter scan works
		/// because Unity's letter KeyCodes equal the lowercase ASCII codes, so 'a' is 97.
		/// </summary>
		public static IEnumerator UpdateKeyBoardState()
		{
			ScriptedInputManager inputManager = Lorbetor.RobotManager.ScriptManager.scriptingHooks.inputManager;
			List<char> pressedLetters = new List<char>();
			List<int> pressedDigits = new List<int>();

			while (true)
			{
				pressedLetters.Clear();
				pressedDigits.Clear();
				
				for (char letter = 'a'; letter <= 'z'; letter++)
				{
					if (Input.GetKey((KeyCode)letter))
					{
						pressedLetters.Add(letter);
					}
				}
				
				inputManager.keyboardState.SetLetters(pressedLetters);

				for (int digit = 0; digit < 10; digit++)
				{
					// A digit counts as pressed when either its top-row key or its keypad key is
					// held; for 3 the checks are KeyCode 51 (Alpha3) and 259 (Keypad3).
					if (Input.GetKey((KeyCode)digit + '0') || Input.GetKey((KeyCode)digit + 256))
					{
						pressedDigits.Add(digit);
					}
				}
				
				inputManager.keyboardState.SetDigits(pressedDigits);
				yield return null;
			}
		}

		/// <summary>
		/// Takes a code point and accepts only lowercase letters, so 'a' (97) is looked up while
		/// 'A' (65) returns false.
		/// </summary>
		public static bool is_letter_pressed(int ord)
		{
			if (ord < 'a' || ord > 'z')
			{
				return false;
			}
			
			return Lorbetor.RobotManager.ScriptManager.scriptingHooks.inputManager.keyboardState.GetLetter((char)ord);
		}

		public static bool is_digit_pressed(int digit)
		{
			if (digit < 0 || digit > 9)
			{
				return false;
			}
			
			return Lorbetor.RobotManager.ScriptManager.scriptingHooks.inputManager.keyboardState.GetDigit(digit);
		}

		#endregion
		
		#region InputStream

		/// <summary>
		/// A copy of this struct shares the same buffer. That is how ProcessInput, which holds its
		/// own copy, fills the queue the script reads.
		/// </summary>
		public struct InputStream
		{
			public readonly string keyCode; // Assumed to be in the set of Unity keys: https://docs.unity3d.com/ScriptReference/KeyCode.html
			public ConcurrentQueue<ButtonStateImpl> buffer;
			/// <summary>
			/// This limit is static and mutable, so changing it affects every running ProcessInput.
			/// </summary>
			public static int k_MaxStreamSize = 262144;
			
			public InputStream(string keyCode)
			{
				this.keyCode = keyCode;
				buffer = new ConcurrentQueue<ButtonStateImpl>();
			}

			/// <summary>
			/// Returns 1 for a press, 0 for a release, and null when nothing is queued.
			/// </summary>
			public object next_event()
			{
				
				if (!buffer.TryDequeue(out ButtonStateImpl state))
				{
					return null;
				}

				return (int)state;
			}
			
			public enum ButtonStateImpl
			{
				DOWN = 1,
				UP = 0
			}
		}

		/// <summary>
		/// Only builds the stream. Events are collected once register_input_stream starts a routine
		/// for it.
		/// </summary>
		public static InputStream get_input_stream(string keyCode)
		{
			return new InputStream(keyCode);
		}
		
		public static void register_input_stream(ulong threadId, InputStream inputStream)
		{
			if (ScriptingRuntime.I.TryGetHandleFromThread(threadId, out ScriptHandle handle))
			{
				ScriptingRuntime.I.RegisterRoutine(handle, ProcessInput(inputStream));
				return;
			}
			
			Lorbetor.PlayerLog.Error($"Python: Something went wrong.");
		}

		/// <summary>
		/// Release is checked before press, so a key released and pressed again within one frame is
		/// queued UP then DOWN. Each enqueue first checks the limit, and once the queue is past it
		/// the routine stops for good.
		/// </summary>
		private static IEnumerator ProcessInput(InputStream stream)
		{
			while (true)
			{
				if (Input.GetKeyUp(stream.keyCode))
				{
					if (stream.buffer.Count > InputStream.k_MaxStreamSize)
					{
						Lorbetor.PlayerLog.Error($"Python Error: input stream overflow.");
						yield break;
					}
					
					stream.buffer.Enqueue(InputStream.ButtonStateImpl.UP);
				}

				if (Input.GetKeyDown(stream.keyCode))
				{
					if (stream.buffer.Count > InputStream.k_MaxStreamSize)
					{
						Lorbetor.PlayerLog.Error($"Python Error: input stream overflow.");
						yield break;
					}

					stream.buffer.Enqueue(InputStream.ButtonStateImpl.DOWN);
				}
				
				yield return null;
			}
		}
		#endregion

		public static void reset_transmitters()
		{
			Lorbetor.RobotManager.ScriptManager.scriptingHooks.inputManager.Reset();
		}
	}
}
