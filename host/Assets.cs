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
	/// components become prefabs holding that component (the [ResourcePrefab] singletons), so that they can point at the assets.
	/// </summary>
	static public class Assets
	{
		private const string Prefix = "Resources/";

		static public void Register()
		{
			Assembly game = typeof(SceneLoader).Assembly;
			Parts.Register();
			Dictionary<string, string> assets = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			List<KeyValuePair<string, string>> prefabs = new List<KeyValuePair<string, string>>();
			foreach (string resource in game.GetManifestResourceNames())
			{
				if (!resource.StartsWith(Prefix) || !resource.EndsWith(".json"))
					continue;
				string path = resource.Substring(Prefix.Length, resource.Length - Prefix.Length - ".json".Length);
				string json;
				using (StreamReader reader = new StreamReader(game.GetManifestResourceStream(resource)))
					json = reader.ReadToEnd();
				if (typeof(ScriptableObject).IsAssignableFrom(TypeOf(game, json)))
					assets.Add(path, json);
				else
					prefabs.Add(new KeyValuePair<string, string>(path, json));
			}
			foreach (string path in new List<string>(assets.Keys))
				RegisterAsset(game, path, assets);
			foreach (KeyValuePair<string, string> kv in prefabs)
			{
				Type type = TypeOf(game, kv.Value);
				GameObject prefab = StandIn.CreatePrefab(Path.GetFileName(kv.Key), (go) => JsonUtility.FromJsonOverwrite(kv.Value, go.AddComponent(type)));
				StandIn.RegisterResource(kv.Key, prefab);
			}
		}

		/// <summary>Makes an asset after the assets that its data points at (by their Resources paths), as Unity loads an asset's dependencies with it.</summary>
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
			StandIn.RegisterResource(path, CreateAsset(TypeOf(game, json), Path.GetFileName(path), json));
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
