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
	/// names its type ("$type") and holds the asset's serialized fields. ScriptableObjects become assets, components become
	/// prefabs holding that component (the [ResourcePrefab] singletons); each after the files that it points at.
	/// </summary>
	static public class Assets
	{
		private const string Prefix = "Resources/";

		static public void Register()
		{
			Assembly game = typeof(SceneLoader).Assembly;
			Dictionary<string, string> files = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (string resource in game.GetManifestResourceNames())
			{
				if (!resource.StartsWith(Prefix) || !resource.EndsWith(".json"))
					continue;
				string path = resource.Substring(Prefix.Length, resource.Length - Prefix.Length - ".json".Length);
				using (StreamReader reader = new StreamReader(game.GetManifestResourceStream(resource)))
					files.Add(path, reader.ReadToEnd());
			}
			foreach (string path in new List<string>(files.Keys))
				RegisterAsset(game, path, files);
		}

		/// <summary>Makes an asset or prefab after the ones that its data points at (by their Resources paths), as Unity loads an asset's dependencies with it.</summary>
		static private void RegisterAsset(Assembly game, string path, Dictionary<string, string> pending)
		{
			string json;
			if (!pending.TryGetValue(path, out json))
				return;
			pending.Remove(path);
			List<string> strings = new List<string>();
			using (JsonDocument doc = JsonDocument.Parse(json))
				CollectStrings(doc.RootElement, strings);
			foreach (string reference in strings)
				RegisterAsset(game, reference, pending);
			Type type = TypeOf(game, json);
			if (typeof(ScriptableObject).IsAssignableFrom(type))
				StandIn.RegisterResource(path, CreateAsset(type, Path.GetFileName(path), json));
			else
				StandIn.RegisterResource(path, StandIn.CreatePrefab(Path.GetFileName(path), (go) => BuildPrefab(go, type, json)));
		}

		/// <summary>A prefab: its component, filled from the file; the prefabs that "$children" names become its children (a prefab of several objects).</summary>
		static private void BuildPrefab(GameObject go, Type type, string json)
		{
			JsonUtility.FromJsonOverwrite(json, go.AddComponent(type));
			using (JsonDocument doc = JsonDocument.Parse(json))
				if (doc.RootElement.TryGetProperty("$children", out JsonElement children))
					foreach (JsonElement child in children.EnumerateArray())
						((GameObject) Resources.Load(child.GetString())).transform.SetParent(go.transform, false);
		}

		static private void CollectStrings(JsonElement element, List<string> strings)
		{
			if (element.ValueKind == JsonValueKind.String)
				strings.Add(element.GetString());
			else if (element.ValueKind == JsonValueKind.Array)
				foreach (JsonElement item in element.EnumerateArray())
					CollectStrings(item, strings);
			else if (element.ValueKind == JsonValueKind.Object)
				foreach (JsonProperty prop in element.EnumerateObject())
					CollectStrings(prop.Value, strings);
		}

		static private ScriptableObject CreateAsset(Type type, string name, string json)
		{
			Action<object> fill = (obj) => JsonUtility.FromJsonOverwrite(json, obj);
			ScriptableObject asset = (ScriptableObject) typeof(StandIn).GetMethod(nameof(StandIn.CreateAsset)).MakeGenericMethod(type).Invoke(null, new object[] { fill });
			asset.name = name;
			return asset;
		}

		static private Type TypeOf(Assembly game, string json)
		{
			using (JsonDocument doc = JsonDocument.Parse(json))
			{
				string name = doc.RootElement.GetProperty("$type").GetString();
				return game.GetType(name) ?? typeof(StandIn).Assembly.GetType(name, true);
			}
		}
	}
}
