/*
 * Exposes robot parts to Python scripts. Each entry point takes the calling thread id, resolves it
 * to the owning script's handle, and looks up hooks in the shared controllable manager by that
 * handle and a port. Lookups return a ControllableReference whose methods forward property, signal
 * and readout calls to one hook. Readout streams come back as a ReadoutStream that drains a
 * concurrent queue the hook fills.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using BeauRoutine;
using BeauUtil;
using Cinemachine.Utility;
using Python.Runtime;
using Lorbetor;
using UnityEngine;
using Object = UnityEngine.Object;

namespace robocode
{
	public static class ControllablesImpl
	{
		/// <summary>
		/// port_type casts the hook's integer type straight into this enum, so these numeric values
		/// have to stay as they are.
		/// </summary>
		public enum ControllableType
		{
			DCMotor = 0,
			Servo = 1,
			Piston = 2,
			Claw = 3,
			Laser = 4,
			LED = 5,
			MicroController = 6,
			Vacuum = 7,
			DistanceSensor = 10,
            TextScreen = 11,
            TouchSensor = 12,
            ForceSensor = 13,
            IMU = 14,
            ColorSensor = 15
		}

		/// <summary>
		/// Horizontal flags sit in bits 0 to 5 and the vertical ones in bits 8 to 13, so one of
		/// each can be OR-ed into a single int without overlap; for example Center | Middle is 0b10
		/// | 0b1000000000, which is 514.
		/// </summary>
		public static class TextHorizontalAlignmentOption
		{
			public const int Left = 0b1;
			public const int Center = 0b10;
			public const int Right = 0b100;
			public const int Justified = 0b1000;
			public const int Flush = 0b10000;
			public const int Geometry = 0b100000;
		}

		public static class TextVerticalAlignmentOption
		{
			public const int Top = 0b100000000;
			public const int Middle = 0b1000000000;
			public const int Bottom = 0b10000000000;
			public const int Baseline = 0b100000000000;
			public const int Geometry = 0b1000000000000;
			public const int Capline = 0b10000000000000;
		}

		private static ScriptedControllableManager manager => Lorbetor.RobotManager.ScriptManager.scriptingHooks.controllableManager;

		/// <summary>
		/// An unknown thread, a missing entry and a null entry all give a default reference, whose
		/// hook is null.
		/// </summary>
		public static ControllableReference get_self_reference(ulong threadId)
		{
			if (ScriptingRuntime.I.TryGetHandleFromThread(threadId, out ScriptHandle handle))
			{
				if (manager.microcontrollers.TryGetValue(handle, out ControllableScriptHook hook) && hook != null)
				{
					return new ControllableReference(hook);
				}

				return default;
			}

			Async.Invoke(() => UnityEngine.Debug.LogError($"[{nameof(ControllablesImpl)}] Failed to find script from thread."));
			return default;
		}

		/// <summary>
		/// The key pairs the script handle with the port, so two scripts can use the same port
		/// number without sharing a hook.
		/// </summary>
		public static ControllableReference get_reference(ulong threadId, uint port)
		{
			if (ScriptingRuntime.I.TryGetHandleFromThread(threadId, out ScriptHandle handle))
			{
				PortAddress address = new PortAddress(handle, port);
				if (manager.controllableHooks.TryGetValue(address, out ControllableScriptHook hook) && hook != null)
				{
					return new ControllableReference(hook);
				}
				return default;
			}
			Async.Invoke(() => UnityEngine.Debug.LogError($"[{nameof(ControllablesImpl)}] Failed to find script from thread."));
			return default;
		}

		/// <summary>
		/// Reports presence only, so an entry whose hook is null still counts as occupied, while
		/// get_reference returns a default reference for it.
		/// </summary>
		public static bool is_port_occupied(ulong threadId, uint port)
		{
			if (ScriptingRuntime.I.TryGetHandleFromThread(threadId, out ScriptHandle handle))
			{
				PortAddress address = new PortAddress(handle, port);
				return manager.controllableHooks.ContainsKey(address);
			}
			UnityEngine.Debug.LogError($"[{nameof(ControllablesImpl)}] Failed to find script from thread.");
			return false;
		}

		/// <summary>
		/// Because this is an iterator, nothing runs until the caller first advances it, and the
		/// thread lookup happens at that point; it walks every registered address and yields,
		/// boxed, only the ports owned by the calling script.
		/// </summary>
		public static IEnumerator occupied_ports(ulong threadId)
		{
			if (ScriptingRuntime.I.TryGetHandleFromThread(threadId, out ScriptHandle handle))
			{
				foreach (PortAddress address in manager.controllableHooks.Keys)
				{
					if (address.scriptHandle != handle)
					{
						continue;
					}
					
					yield return address.portNumber;
				}
			}
			else
			{
				UnityEngine.Debug.LogError($"[{nameof(ControllablesImpl)}] Failed to find script from thread.");
				yield break;
			}
		}

		public static ControllableType port_type(ulong threadId, uint port)
		{
			if (ScriptingRuntime.I.TryGetHandleFromThread(threadId, out ScriptHandle handle))
			{
				PortAddress address = new PortAddress(handle, port);
				// An empty port gives -1, which matches no declared member, so callers can tell it
				// apart from DCMotor at 0.
				if (manager.controllableHooks.TryGetValue(address, out ControllableScriptHook hook))
				{
					return (ControllableType)hook.controllableType;
				}

				return (ControllableType)(-1);
			}
			UnityEngine.Debug.LogError($"[{nameof(ControllablesImpl)}] Failed to find script from thread.");
			return default;
		}

		public struct ControllableReference
		{
			public ControllableScriptHook hook { get; }

			public ControllableReference(ControllableScriptHook hook)
			{
				this.hook = hook;
			}

			public void set_priority(int priority)
			{
				hook.signalEmulator.priority = (SignalEmulator.PriorityState)priority;
			}

			public void set_signal(int signal, float axis)
			{
				hook.signalEmulator.SetSignal(signal, axis);
			}
			
			public void release_signal(int signal)
			{
				hook.signalEmulator.RemoveSignal(signal);
			}

			/// <summary>
			/// Failure and clamping are reported separately, so a clamped write that succeeded
			/// produces only the range warning. pythonName and pythonValue are used only to word
			/// those messages.
			/// </summary>
			public void set_property<T>(string key, T newValue, string pythonName, string pythonValue)
			{
				hook.SetPropertyFromScript(key, newValue, out bool success, out bool isClamped);

				if (!success)
				{
					AsyncPrintPropertyAccessError(pythonName);
				}

				if (isClamped)
				{
					AsyncPrintRangeWarning(pythonName, pythonValue);
				}
				
			}

			public object get_property(string key)
			{
				if (hook.GetPropertyFromScript(key, out object value))
				{
					return value;
				}

				return null;
			}
			
			/// <summary>
			/// The double is narrowed to float and the key doubles as the display name. The warning
			/// shows the double's own ToString, so 0.1 prints as 0.1 even though the stored float
			/// is the nearest single-precision value.
			/// </summary>
			public void set_float_property(string key, double value)
			{
				set_float_property(key, (float) value, key, value.ToString());
			}
			public void set_float_property(string key, float value, string pythonName, string pythonValue)
			{
				set_property(key, value, pythonName, pythonValue);
			}
			
			public void set_color_property(string inKey, float r, float g, float b, string pythonName, string pythonValue)
			{
				Color newColor = new Color(r, g, b);

				set_property(inKey, newColor, pythonName, pythonValue);
			}

			/// <summary>
			/// On success the channels are written onto the caller's Python object as red, green
			/// and blue, and alpha is not copied. A missing key or a value that is not a colour
			/// leaves the object untouched.
			/// </summary>
			public bool get_color_property(string key, PyObject outColor)
			{
				if (hook.GetPropertyFromScript(key, out object colorObj) && colorObj is Color color)
				{
					outColor.SetAttr("red", color.r.ToPython());
					outColor.SetAttr("green", color.g.ToPython());
					outColor.SetAttr("blue", color.b.ToPython());
					return true;
				}

				return false;
			}

			public void get_range_property(string key, out bool success, out float min, out float max)
			{
				if (hook.GetPropertyFromScript(key, out object rangeObj) && rangeObj is Lorbetor.Range range)
				{
					success = true;
					min = range.min;
					max = range.max;
				}
				else
				{
					success = false;
					min = 0;
					max = 0;
				}
			}
			
			/// <summary>
			/// Both bounds arrive as text and both must parse. Otherwise nothing is written and
			/// only a console error is logged, with no player-facing message.
			/// </summary>
			public void set_range_property(string key, string minStr, string maxStr, string pythonName, string pythonValue)
			{
				if (float.TryParse(minStr, out float min) && float.TryParse(maxStr, out float max))
				{
					Lorbetor.Range range = new Lorbetor.Range(min, max);
					set_property(key, range, pythonName, pythonValue);
				}
				else
				{
					UnityEngine.Debug.LogError($"[{nameof(ControllablesImpl)}] Float failed to parse");
				}
			}

			public object get_readout(string key)
			{
				if (!hook.readoutData.TryGetValue(key, out object data))
				{
					return null;
				}

				return data;
			}

			public void send_message(string message)
			{
				hook.EnqueueReadoutStreamThreadSafe("message", message);
			}

			private void AsyncPrintPropertyAccessError(string inKey)
			{
				Async.Invoke(key =>
				{
					PlayerLog.Error($"Accessed property, {key}, doesn't exist.");
				}, inKey);
			}

			private void AsyncPrintRangeWarning(string inKey, string inValue)
			{
				Async.Invoke(input =>
				{
					PlayerLog.Warning($"Value {input.Item2} for '{input.Item1}' was out of range.");
				}, (inKey, inValue));
			}

			/// <summary>
			/// The thread id only confirms that the caller is a known script. The listener is
			/// registered on this reference's hook, and the returned stream wraps the queue the
			/// hook hands back.
			/// </summary>
			public object register_stream_listener(string inKey, ulong threadId)
			{
				if (ScriptingRuntime.I.TryGetHandleFromThread(threadId, out ScriptHandle handle))
				{
					if (hook.RegisterStreamListener(inKey, out ConcurrentQueue<object> output))
					{
						return new ReadoutStream(output);
					}

					return null;
				}
				
				Async.Invoke(() => UnityEngine.Debug.LogError($"[{nameof(ControllablesImpl)}] Failed to find script from thread."));
				return null;

			}
		}

		public struct ReadoutStream
		{
			public ConcurrentQueue<object> stream;

			public ReadoutStream(ConcurrentQueue<object> stream)
			{
				this.stream = stream;
			}
			
			/// <summary>
			/// Never blocks. It returns null when the queue is empty, so a queued null cannot be
			/// told apart from an empty queue.
			/// </summary>
			public object get_next()
			{
				if (!stream.TryDequeue(out object data))
				{
					return null;
				}

				return data;
			}
		}
	}
}
