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
			List<KeyValuePair<string, string>> assets = new List<KeyValuePair<string, string>>();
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
					assets.Add(new KeyValuePair<string, string>(path, json));
				else
					prefabs.Add(new KeyValuePair<string, string>(path, json));
			}
			// an asset is loaded after the assets it points at
			while (assets.Count > 0)
			{
				int next = assets.FindIndex((a) => !assets.Exists((b) => a.Value.Contains("\"" + b.Key + "\"")));
				KeyValuePair<string, string> kv = assets[next < 0 ? 0 : next];
				assets.Remove(kv);
				StandIn.RegisterResource(kv.Key, CreateAsset(TypeOf(game, kv.Value), Path.GetFileName(kv.Key), kv.Value));
			}
			foreach (KeyValuePair<string, string> kv in prefabs)
			{
				Type type = TypeOf(game, kv.Value);
				GameObject prefab = StandIn.CreatePrefab(Path.GetFileName(kv.Key), (go) => JsonUtility.FromJsonOverwrite(kv.Value, go.AddComponent(type)));
				StandIn.RegisterResource(kv.Key, prefab);
			}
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
