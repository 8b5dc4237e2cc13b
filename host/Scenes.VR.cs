using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor.Host
{
	/// <summary>
	/// What a headset brings to the scenes: the platform switch (shown only with a headset) and the VR player's pieces.
	/// </summary>
	static public partial class Scenes
	{
		/// <summary>
		/// A group of platform buttons, one per mode, that shows only when a headset is present: a button's click sets its mode.
		/// </summary>
		static public VRAvailableGroup BuildPlatformSwitch(GameObject parent, params PlatformMode[] inModes)
		{
			GameObject go = new GameObject("PlatformSwitch", typeof(RectTransform));
			go.SetActive(false);
			go.transform.SetParent(parent.transform, false);
			VRAvailableGroup group = go.AddComponent<VRAvailableGroup>();
			GameObject buttons = UI<RectTransform>(go.transform, "Buttons").gameObject;
			foreach (PlatformMode mode in inModes)
			{
				Button button = UI<Button>(buttons.transform, mode + "Button");
				ActivatePlatformMode activate = button.gameObject.AddComponent<ActivatePlatformMode>();
				StandIn.Set(activate, "m_PlatformMode", mode);
				StandIn.AddPersistentListener(button.onClick, activate.ActivateMode);
			}
			StandIn.Set(group, "m_Groups", new GameObject[] { buttons });
			go.SetActive(true);
			return group;
		}
	}
}
