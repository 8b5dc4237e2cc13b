using Lorbetor.Scripting;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Lorbetor.Host
{
	static public partial class Scenes
	{
		/// <summary>
		/// A small rule-script level: a counter whose full count raises a flag, and a tally that counts the flag's rises.
		/// Its rule tables ship as data (Resources/RuleTables/RuleScriptLevel); its RSSystem starts from the scene's preload.
		/// </summary>
		static private void BuildRuleScriptLevel(Scene scene)
		{
			GameObject scripting = new GameObject("RuleScript");
			RSSystem system = scripting.AddComponent<RSSystem>();
			StandIn.Set(system, "m_Logger", scripting.AddComponent<RSLogger>());
			StandIn.Set(system, "m_EntityMgr", scripting.AddComponent<RSEntityMgr>());
			StandIn.Set(system, "m_TableMgr", scripting.AddComponent<RSTableMgr>());
			StandIn.Set(system, "m_SceneId", "7f3c2a10-5b1e-4c8d-9a21-3e6f0d4b8c55");
			StandIn.Set(system, "m_InitializeOnAwake", false);

			GameObject root = new GameObject("Level");
			root.AddComponent<PreloadController>();
			root.AddComponent<InventoryPreloader>();
			BuildRobotSpace(root);
			BuildLevelPlayers(root, "RuleScriptLevel");
			StandIn.Set(root.AddComponent<RuleScriptPreloader>(), "m_ScriptingSystem", system);

			GameObject counter = ScriptEntity("Counter", "RuleScriptLevel/Counter");
			RSCounter count = counter.AddComponent<RSCounter>();
			StandIn.Set(count, "m_InitialValue", 0);
			StandIn.Set(count, "m_MaxValue", 3);
			counter.AddComponent<RSPersist>();

			ScriptEntity("Flag", "RuleScriptLevel/Flag").AddComponent<RSBool>();

			RSCounter tally = ScriptEntity("Tally", null).AddComponent<RSCounter>();
			StandIn.Set(tally, "m_InitialValue", 0);
			StandIn.Set(tally, "m_MaxValue", 10);
		}

		/// <summary>An RSEntity named for lookups, with the rule table shipped under Resources/RuleTables at the given path.</summary>
		static private GameObject ScriptEntity(string name, string table)
		{
			GameObject go = new GameObject(name);
			StandIn.Set(go.AddComponent<RSEntity>(), "m_EntityName", name);
			if (table != null)
				StandIn.Set(go.AddComponent<RSRuleTable>(), "m_Table", Resources.Load<RSRuleTable>("RuleTables/" + table).TableData);
			return go;
		}
	}
}
