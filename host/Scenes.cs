/*
 * Builds a scene's contents in code when the engine loads it. For maps a scene path to the static
 * builder method named after the scene, and wraps that builder so the debug console is added after
 * every build. Each builder creates a root object and adds the game's components to it. It then
 * fills their fields with child objects made by the Child helpers.
 */
using System;
using System.IO;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Lorbetor.Host
{
	/// <summary>
	/// The engine loading each scene: creates the scene's root objects with the components that its scripts need,
	/// their serialized fields wired as the editor would. Scene "X" is built by the method BuildX of this class
	/// (one partial file per part of the game); a scene that is not built yet gets no root objects.
	/// </summary>
	static public partial class Scenes
	{
		static public Action<Scene> For(string scenePath)
		{
			// A cooked scene (the build's copy, "X_Cooked") is scene X.
			MethodInfo build = typeof(Scenes).GetMethod("Build" + Path.GetFileNameWithoutExtension(Cooking.CookingUtil.GetUncookedPath(scenePath)), BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
			if (build == null)
				return null;
			// Throws unless the builder takes exactly one Scene and returns void.
			Action<Scene> buildScene = (Action<Scene>) Delegate.CreateDelegate(typeof(Action<Scene>), build);
			// the game keeps its debug console in every scene
			return (scene) => { buildScene(scene); BuildDebugConsole(new GameObject("Debug")); };
		}

		/// <summary>A child object holding the component.</summary>
		static internal T Child<T>(GameObject parent, string name) where T : Component
		{
			GameObject go = new GameObject(name);
			// Passing false keeps the child's local position, rotation and scale at their defaults
			// under the parent, instead of preserving its world placement.
			go.transform.SetParent(parent.transform, false);
			return go.AddComponent<T>();
		}

		/// <summary>An empty child object.</summary>
		static internal GameObject Child(GameObject parent, string name)
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(parent.transform, false);
			return go;
		}

		static private void BuildSplash(Scene scene)
		{
			GameObject root = new GameObject("Splash");
			FilaSplash splash = root.AddComponent<FilaSplash>();
			splash.musicSource = Child<AudioSource>(root, "Music");
			splash.m_TrumpetAudio = Child<AudioSource>(root, "Trumpet");
			splash.filabee = Child<Rigidbody>(root, "Filabee");
			// Kinematic, so gravity and collisions do not move it; only code does.
			splash.filabee.isKinematic = true;
			splash.spriteMask = Child<SpriteMask>(root, "LogoMask");
			splash.mountsPrefab = Child(root, "Mounts").transform;
			// This camera is kept in no field; it exists so the splash has a camera to render
			// through.
			Child<Camera>(root, "Camera");
		}

		static private void BuildLoader(Scene scene)
		{
			GameObject root = new GameObject("Loader");
			LoadingDisplay display = root.AddComponent<LoadingDisplay>();
			// These two fields, and the hint's two below, are set through StandIn.Set by field
			// name instead of by assignment.
			StandIn.Set(display, "m_BigGear", Child(root, "BigGear").transform);
			StandIn.Set(display, "m_SmallGear", Child(root, "SmallGear").transform);
			display.m_PercentText = Child<TextMeshPro>(root, "Percent");
			display.m_VRInfo = Child(root, "VRInfo");

			LoadingPlayer player = root.AddComponent<LoadingPlayer>();
			player.m_DesktopCamera = Child<Camera>(root, "DesktopCamera").gameObject;
			player.m_VRCamera = Child<Camera>(root, "VRCamera").gameObject;

			GameObject hintCanvas = Child<Canvas>(root, "HintCanvas").gameObject;
			// The hint component sits on the canvas object itself, so its text child is created
			// under the canvas.
			LoadingHintUI hint = hintCanvas.AddComponent<LoadingHintUI>();
			StandIn.Set(hint, "m_hintText", Child<TextMeshProUGUI>(hintCanvas, "Hint"));
			// Resources.Load gives null if no config exists at that path, and the field then holds
			// null.
			StandIn.Set(hint, "m_hintConfig", Resources.Load<LoadingHintConfig>("Loading/LoadingHintConfig"));
			Child<Spin>(hintCanvas, "Spinner");
		}
	}
}
