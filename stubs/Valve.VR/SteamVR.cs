// Stand-in of SteamVR's input actions for running Lorbetor off the engine: an action is bound to the control of the XR
// stand-in's controllers that its name says (the last part of its path, an XR usage: "Trigger", "Grip", "Primary2DAxis",
// "Primary2DAxisTouch", "Primary2DAxisClick", "PrimaryButton", "SecondaryButton"), and reads that controller's state; an
// action set reads for the hands it was activated for.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;

namespace Valve.VR
{
	public enum SteamVR_Input_Sources { Any, LeftHand, RightHand }

	public class SteamVR_Action : ScriptableObject
	{
		[SerializeField] private string m_FullPath = string.Empty;

		/// <summary>The action's path, say "/actions/default/in/Trigger": its last part names the control it is bound to.</summary>
		public string fullPath { get { return m_FullPath; } }

		/// <summary>The bound control's value on the source's controller (either, for Any) this frame or the frame before.</summary>
		protected T Read<T>(SteamVR_Input_Sources inSource, bool inLast = false)
		{
			string control = m_FullPath.Substring(m_FullPath.LastIndexOf('/') + 1);
			T value = default(T);
			foreach (bool left in new bool[] { true, false })
			{
				if (inSource == (left ? SteamVR_Input_Sources.RightHand : SteamVR_Input_Sources.LeftHand))
					continue;
				InputDevices.GetDevicesWithCharacteristics(left ? InputDeviceCharacteristics.Left : InputDeviceCharacteristics.Right, s_Devices);
				if (s_Devices.Count > 0 && s_Devices[0].TryGet(control, out T read, inLast) && !EqualityComparer<T>.Default.Equals(read, default(T)))
					value = read;
			}
			return value;
		}

		static private readonly List<InputDevice> s_Devices = new List<InputDevice>();
	}

	public class SteamVR_ActionSet : ScriptableObject
	{
		private readonly HashSet<SteamVR_Input_Sources> m_Active = new HashSet<SteamVR_Input_Sources>();

		/// <summary>
		/// Priority is ignored, and disableAllOtherActionSets deactivates nothing, whereas SteamVR
		/// turns other sets off when it is true.
		/// </summary>
		public void Activate(SteamVR_Input_Sources activateForSource = SteamVR_Input_Sources.Any, int priority = 0, bool disableAllOtherActionSets = false) { m_Active.Add(activateForSource); }
		public void Deactivate(SteamVR_Input_Sources forSource = SteamVR_Input_Sources.Any) { m_Active.Remove(forSource); }
		public bool IsActive(SteamVR_Input_Sources source = SteamVR_Input_Sources.Any) { return m_Active.Contains(source) || m_Active.Contains(SteamVR_Input_Sources.Any); }
	}

	public class SteamVR_Action_Boolean : SteamVR_Action
	{
		public bool GetState(SteamVR_Input_Sources inputSource) { return Read<bool>(inputSource); }
		public bool GetStateDown(SteamVR_Input_Sources inputSource) { return Read<bool>(inputSource) && !Read<bool>(inputSource, true); }
		public bool GetStateUp(SteamVR_Input_Sources inputSource) { return !Read<bool>(inputSource) && Read<bool>(inputSource, true); }
	}

	public class SteamVR_Action_Single : SteamVR_Action
	{
		public float GetAxis(SteamVR_Input_Sources inputSource) { return Read<float>(inputSource); }
	}

	public class SteamVR_Action_Vector2 : SteamVR_Action
	{
		public Vector2 GetAxis(SteamVR_Input_Sources inputSource) { return Read<Vector2>(inputSource); }
	}

	public class SteamVR_Action_Vibration : SteamVR_Action
	{
		/// <summary>No motor to buzz.</summary>
		public void Execute(float secondsFromNow, float durationSeconds, float frequency, float amplitude, SteamVR_Input_Sources inputSource) { }
	}
}
