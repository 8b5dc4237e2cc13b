/*
 * Reads every embedded resource in the game assembly whose name starts with "Resources/" and ends
 * in ".json", and keys it by the path between the two, ignoring case. Each file is sorted by
 * whether its "$type" is a ScriptableObject, and Load then registers each path once with StandIn:
 * ScriptableObjects first, then everything else. Before a file registers, Load recurses into every
 * string in it that is also a file key, so anything it points at is registered first. One loaded
 * set spans both passes and stops a path loading twice, even when files point at each other.
 * Parts.Register and StreamingAssets.Install run before any file is read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using UnityEngine;

namespace Lorbetor.Host
{
	/// <summary>
	/// Gives Resources the game's assets, as Unity's build would: each data file shipped under src/Assets/Resources
	/// names its type ("$type") and holds the asset's serialized fields. ScriptableObjects become assets first, then
	/// components become prefabs holding that component (the [ResourcePrefab] singletons; parts are built by Parts,
	/// whose parts made in code come first);
	/// a material is a blank one.
	/// A file is loaded after the files it points at, so that the references are there when it is filled.
	/// </summary>
	static public class Assets
	{
		/// <summary>
		/// Stripped from the front of each resource name along with ".json" at the end, so
		/// "Resources/Singletons/SceneLoaderConfig.json" registers as
		/// "Singletons/SceneLoaderConfig".
		/// </summary>
		private const string Prefix = "Resources/";

		static public void Register()
		{
			Assembly game = typeof(SceneLoader).Assembly;
			Parts.Register();
			StreamingAssets.Install();
			// Case-insensitive, so a reference inside a file matches its target's key whatever its
			// case.
			Dictionary<string, string> files = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			List<string> assets = new List<string>();
			List<string> prefabs = new List<string>();
			foreach (string resource in game.GetManifestResourceNames())
			{
				if (!resource.StartsWith(Prefix) || !resource.EndsWith(".json"))
					continue;
				// Example: "Resources/A/B.json" has length 17; removing 10 characters of prefix
				// and 5 of ".json" leaves "A/B".
				string path = resource.Substring(Prefix.Length, resource.Length - Prefix.Length - ".json".Length);
				using (StreamReader reader = new StreamReader(game.GetManifestResourceStream(resource)))
					files[path] = reader.ReadToEnd();
				(typeof(ScriptableObject).IsAssignableFrom(TypeOf(game, files[path])) ? assets : prefabs).Add(path);
			}
			// Shared by both passes, so an asset that a prefab pulled in early, or a prefab that
			// an asset pointed at, is skipped when its own turn comes.
			HashSet<string> loaded = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			foreach (string path in assets)
				Load(game, path, files, loaded);
			foreach (string path in prefabs)
				Load(game, path, files, loaded);
		}

		static private void Load(Assembly game, string path, Dictionary<string, string> files, HashSet<string> loaded)
		{
			// The path is marked before its references are followed, so a file that points back at
			// one still loading returns here instead of recursing forever.
			if (!loaded.Add(path))
				return;
			string json = files[path];
			// Every string value anywhere in the file, the "$type" and "$children" entries
			// included, is tried as a path; only those that are file keys load.
			using (JsonDocument doc = JsonDocument.Parse(json))
				foreach (string reference in Strings(doc.RootElement))
					if (files.ContainsKey(reference))
						Load(game, reference, files, loaded);

			Type type = TypeOf(game, json);
			// The asset's name is the last segment of its path, e.g. "SceneLoaderConfig".
			string name = Path.GetFileName(path);
			if (typeof(ScriptableObject).IsAssignableFrom(type))
				StandIn.RegisterResource(path, CreateAsset(type, name, json));
			else if (type == typeof(Material))
				StandIn.RegisterResource(path, new Material((Shader) null) { name = name });
			else if (typeof(Part).IsAssignableFrom(type))
				StandIn.RegisterResource(path, Parts.CreatePrefab(name, type, json));
			else
				StandIn.RegisterResource(path, StandIn.CreatePrefab(name, (go) => BuildPrefab(go, type, json)));
		}

		/// <summary>A prefab: its component, filled from the file; the prefabs that "$children" names become its children (a prefab of several objects).</summary>
		static private void BuildPrefab(GameObject go, Type type, string json)
		{
			JsonUtility.FromJsonOverwrite(json, go.AddComponent(type));
			// "$children" entries resolve through Resources.Load, which finds them because Load
			// registered every file this one names before building it.
			using (JsonDocument doc = JsonDocument.Parse(json))
				if (doc.RootElement.TryGetProperty("$children", out JsonElement children))
					foreach (JsonElement child in children.EnumerateArray())
						((GameObject) Resources.Load(child.GetString())).transform.SetParent(go.transform, false);
		}

		/// <summary>
		/// Walks the JSON depth first and yields only string values; property names, numbers,
		/// booleans and nulls yield nothing.
		/// </summary>
		static private IEnumerable<string> Strings(JsonElement element)
		{
			if (element.ValueKind == JsonValueKind.String)
				yield return element.GetString();
			else if (element.ValueKind == JsonValueKind.Object)
			{
				foreach (JsonProperty prop in element.EnumerateObject())
					foreach (string s in Strings(prop.Value))
						yield return s;
			}
			else if (element.ValueKind == JsonValueKind.Array)
			{
				foreach (JsonElement item in element.EnumerateArray())
					foreach (string s in Strings(item))
						yield return s;
			}
		}

		static private ScriptableObject CreateAsset(Type type, string name, string json)
		{
			Action<object> fill = (obj) => JsonUtility.FromJsonOverwrite(json, obj);
			// StandIn.CreateAsset is generic, so it is closed over the runtime type by reflection;
			// the fill callback overwrites the new asset's fields from the file.
			ScriptableObject asset = (ScriptableObject) typeof(StandIn).GetMethod(nameof(StandIn.CreateAsset)).MakeGenericMethod(type).Invoke(null, new object[] { fill });
			asset.name = name;
			return asset;
		}

		static private Type TypeOf(Assembly game, string json)
		{
			using (JsonDocument doc = JsonDocument.Parse(json))
			{
				string name = doc.RootElement.GetProperty("$type").GetString();
				// Looks in the game assembly first, then in StandIn's with throwOnError set, so an
				// unknown type name throws TypeLoadException; a file without "$type" throws
				// KeyNotFoundException from GetProperty.
				return game.GetType(name) ?? typeof(StandIn).Assembly.GetType(name, true);
			}
		}
	}
}
