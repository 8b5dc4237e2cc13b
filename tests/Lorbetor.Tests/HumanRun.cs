using System.Linq;
using Lorbetor.Host;
using Lorbetor.Humans;
using Lorbetor.Penalty;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Lorbetor.Tests
{
	/// <summary>Opens the levels with people (host/Scenes.Humans.cs) from the main menu, and plays the physics engine's part where the humans need it.</summary>
	static public class HumanRun
	{
		static public HumanAdultController Park(string inHuman)
		{
			Open("Assets/Scenes/Tests/HumanPark.unity");
			return GameObject.Find(inHuman).GetComponent<HumanAdultController>();
		}

		static public HumanAdultController Stage(string inHuman)
		{
			Open("Assets/Scenes/Tests/HumanStage.unity");
			return GameObject.Find(inHuman).GetComponent<HumanAdultController>();
		}

		static public T Entity<T>(string inName) where T : Component
		{
			return GameObject.Find(inName).GetComponent<T>();
		}

		static private void Open(string inPath)
		{
			GameRun.BootToMainMenu();
			StandIn.RegisterScene(inPath, Scenes.For(inPath));
			SceneManager.LoadScene(inPath);
			GameRun.StepUntil(() => PreloadController.current != null && PreloadController.current.gameObject.scene.path == inPath && PreloadController.current.state == PreloadController.State.Loaded);
		}

		/// <summary>Goes live (or back) at once, as the shutdown meter does.</summary>
		static public void SetLive(bool inLive)
		{
			Playspace.SetLiveMode(inLive, true);
			StandIn.Step(2);
		}

		/// <summary>A claw robot, as a part button spawns it; in live mode its palm, fingers are RoBits.</summary>
		static public MultiPart Claw(Vector3 inPosition)
		{
			return (MultiPart) BuildRun.Spawn("Claw", inPosition);
		}

		/// <summary>The collider of the claw's palm (its biggest RoBit in live mode).</summary>
		static public Collider Palm(MultiPart inClaw)
		{
			return inClaw.subparts[0].GetComponentInChildren<Collider>();
		}

		/// <summary>A loose body that can hit things.</summary>
		static public Collider Rock()
		{
			GameObject rock = GameObject.Find("Rock") ?? new GameObject("Rock");
			if (!rock.GetComponent<Rigidbody>())
				rock.AddComponent<Rigidbody>();
			return rock.GetComponent<SphereCollider>() ?? rock.AddComponent<SphereCollider>();
		}

		/// <summary>Something (a rock if not said) hits the body at the given speed.</summary>
		static public void Hit(Rigidbody inBody, float inSpeed, Collider inBy = null)
		{
			StandIn.Raise(inBody.gameObject, "OnCollisionEnter", new Collision(inBy ?? Rock(), Vector3.forward * inSpeed, Vector3.zero));
			StandIn.Step();
		}

		static public bool PenaltyActive(GlobalPenalty inPenalty)
		{
			PenaltyData data = Resources.Load<GlobalPenaltyList>("Penalty/GlobalPenaltyList").data.First((d) => d.key == inPenalty).data;
			return Object.FindObjectOfType<PenaltyManager>().PenaltyIsActive(data.id);
		}
	}
}
