// Stand-in of SteamVR's input actions for running Lorbetor off the engine: a VR runtime with no headset, so no action set is active and every action reads released.
using UnityEngine;

namespace Valve.VR
{
	public enum SteamVR_Input_Sources { Any, LeftHand, RightHand }

	public class SteamVR_Action : ScriptableObject { }

	public class SteamVR_ActionSet : ScriptableObject
	{
		public void Activate(SteamVR_Input_Sources activateForSource = SteamVR_Input_Sources.Any, int priority = 0, bool disableAllOtherActionSets = false) { }
		public void Deactivate(SteamVR_Input_Sources forSource = SteamVR_Input_Sources.Any) { }
		public bool IsActive(SteamVR_Input_Sources source = SteamVR_Input_Sources.Any) { return false; }
	}

	public class SteamVR_Action_Boolean : SteamVR_Action
	{
		public bool GetState(SteamVR_Input_Sources inputSource) { return false; }
		public bool GetStateDown(SteamVR_Input_Sources inputSource) { return false; }
		public bool GetStateUp(SteamVR_Input_Sources inputSource) { return false; }
	}

	public class SteamVR_Action_Single : SteamVR_Action
	{
		public float GetAxis(SteamVR_Input_Sources inputSource) { return 0; }
	}

	public class SteamVR_Action_Vector2 : SteamVR_Action
	{
		public Vector2 GetAxis(SteamVR_Input_Sources inputSource) { return Vector2.zero; }
	}

	public class SteamVR_Action_Vibration : SteamVR_Action
	{
		public void Execute(float secondsFromNow, float durationSeconds, float frequency, float amplitude, SteamVR_Input_Sources inputSource) { }
	}
}
