using Lorbetor.Host;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Lorbetor.Tests
{
	/// <summary>Opens the props level of host/Scenes.Props.cs from the main menu, and switches its live mode as the play button does.</summary>
	static public class PropsRun
	{
		static public void Open()
		{
			GameRun.BootToMainMenu();
			if (SceneUtility.GetBuildIndexByScenePath(Scenes.PropsScenePath) < 0)
				StandIn.RegisterScene(Scenes.PropsScenePath, Scenes.For(Scenes.PropsScenePath));
			SceneLoader.I.LoadScene(new DefaultFromEditorParameter(), Scenes.PropsScenePath);
			GameRun.StepUntil(() => SceneLoader.I.loadingIndex == -1 && PreloadController.current != null && PreloadController.current.state == PreloadController.State.Loaded);
		}

		static public T Find<T>(string inPath) where T : Component
		{
			return GameObject.Find(inPath).GetComponent<T>();
		}

		/// <summary>Goes live or back with the play and stop buttons (SetLiveMode), and waits for the change.</summary>
		static public void SetLive(bool inLive)
		{
			Object.FindObjectOfType<SetLiveMode>().SetMode(inLive);
			GameRun.StepUntil(() => Playspace.liveMode == inLive, 120);
			StandIn.Step(3);
		}

		/// <summary>A loose ball to hit things with.</summary>
		static public Collider Ball(string inTag = "Untagged")
		{
			GameObject ball = new GameObject("Ball");
			ball.tag = inTag;
			ball.AddComponent<Rigidbody>();
			return ball.AddComponent<SphereCollider>();
		}

		/// <summary>A hit on the object by the given collider, with the impulse the hit gave.</summary>
		static public void Hit(GameObject inTarget, Collider inBy, Vector3 inImpulse)
		{
			StandIn.Raise(inTarget, "OnCollisionEnter", new Collision(inBy, inImpulse, inImpulse));
		}
	}
}
