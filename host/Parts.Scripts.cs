using UnityEngine;

namespace Lorbetor.Host
{
	/// <summary>
	/// The microcontroller: the part that runs a robot's script.
	/// </summary>
	static public partial class Parts
	{
		/// <summary>
		/// Makes the GameObject a microcontroller: a script hub part with its script and port settings (ScriptHubProperties)
		/// and the controllable that hands the transmitters' signal to its script.
		/// </summary>
		static public Part ScriptHub(GameObject go)
		{
			ScriptHubPart part = MakePart<ScriptHubPart>(go, PartType.Microcontroller, 0.3f, AllFaces);
			StandIn.Set(part, "m_Properties", go.AddComponent<ScriptHubProperties>());
			AddControllable<ScriptHubControllable>(part, 0.1f);
			return part;
		}
	}
}
