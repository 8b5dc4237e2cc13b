using UnityEngine;

namespace Lorbetor.Host
{
	/// <summary>
	/// The parts robot scripts work with: the microcontroller (the script hub that runs a script) and a sensor whose
	/// readouts scripts read.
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

		/// <summary>An accelerometer: reads the acceleration it feels, by default with gravity's pull.</summary>
		static public PartMetadata Accelerometer()
		{
			Part prefab = null;
			StandIn.CreatePrefab("Accelerometer", (go) =>
			{
				prefab = MakePart<Part>(go, PartType.Shim, 0.1f, AllFaces);
				AddProperties(prefab, Text("name", "Accelerometer"), Bool("account_for_gravity", false));
				AddControllable<Accelerometer>(prefab, 0.1f);
			});
			return Metadata("Accelerometer", prefab, 4);
		}
	}
}
