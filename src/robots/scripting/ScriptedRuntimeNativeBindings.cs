/*
 * Lets script threads request a forced close, poll quit state and read the physics step length.
 * Unknown threads are ignored, or answered with false.
 */
using System.Collections;
using BeauRoutine;
using Python.Runtime;
using Lorbetor;
using UnityEngine;

namespace robocode
{
	public static class ScriptRuntimeImpl
	{
		public static void require_force_close(ulong threadId, bool value)
		{
			if (ScriptingRuntime.I.TryGetHandleFromThread(threadId, out ScriptHandle handle))
			{
				ScriptQuitResponse quitResponse = value ? ScriptQuitResponse.ForceClose : ScriptQuitResponse.DoNotForceClose;
				Async.InvokeAsync(x =>
				{
					ScriptingRuntime.I.SetQuitResponse(x.Item1, x.Item2);
				}, (handle, quitResponse));
			}
		}

		public static bool is_quitting(ulong threadId)
		{
			if (ScriptingRuntime.I.TryGetHandleFromThread(threadId, out ScriptHandle handle))
			{
				return ScriptingRuntime.I.IsQuitting(handle);
			}

			return false;
		}
		
		/// <summary>
		/// UpdateFixedDeltaTime refreshes this copy every frame so that get_sample_duration never
		/// touches the Unity API. It reads 0 until that routine first runs.
		/// </summary>
		private static float k_FixedDeltaTime;
		public static IEnumerator UpdateFixedDeltaTime()
		{
			while (true)
			{
				k_FixedDeltaTime = Time.fixedDeltaTime;
				yield return null;
			}
		}

		public static float get_sample_duration()
		{
			return k_FixedDeltaTime;
		}
		
	}
}
