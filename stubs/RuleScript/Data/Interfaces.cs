// Replacement of RuleScript's data-side interfaces (entities, components, managers, lookups, links, rule table sources), written from how Lorbetor calls it.
using System;
using System.Collections.Generic;
using BeauUtil;
using RuleScript.Metadata;

namespace RuleScript.Data
{
	/// <summary>
	/// An entity, as rule data sees it: an id, a prefab name, a name, a group and links.
	/// </summary>
	public interface IRSEntity
	{
		RSEntityId Id { get; set; }
		string Prefab { get; }
		string Name { get; set; }
		RSGroupId Group { get; set; }
		IRSEntityMgr Manager { get; set; }
		IRSEntityLinkSet Links { get; }

		IEnumerable<Type> GetRSComponentTypes(RSLibrary inLibrary);
	}

	/// <summary>
	/// A component of an entity.
	/// </summary>
	public interface IRSComponent
	{
		IRSEntity Entity { get; }
	}

	/// <summary>
	/// Keeps the entities of a scene.
	/// </summary>
	public interface IRSEntityMgr
	{
		IRSEntityLookup<IRSEntity> Lookup { get; }

		bool RegisterEntity(IRSEntity inEntity);
		bool DeregisterEntity(IRSEntity inEntity);
	}

	/// <summary>
	/// Finds entities by id, name, prefab or group. Names and prefabs may use '*' wildcards.
	/// </summary>
	public interface IRSEntityLookup<out T> where T : IRSEntity
	{
		int Count { get; }

		T EntityWithId(RSEntityId inId);
		IEnumerable<T> AllEntities();
		IEnumerable<T> EntitiesWithName(string inName);
		IEnumerable<T> EntitiesWithPrefab(string inPrefab);
		IEnumerable<T> EntitiesWithGroup(RSGroupId inGroup);
	}

	/// <summary>
	/// Named links from one entity to others.
	/// </summary>
	public interface IRSEntityLinkSet
	{
		int Count { get; }

		IEnumerable<KeyValuePair<RSEntityId, string>> AllLinks();
		bool AddLink(RSEntityId inEntity, string inLinkId);
		bool RemoveLink(RSEntityId inEntity, string inLinkId);
		bool RemoveAllLinks(RSEntityId inEntity);
		bool RemoveAllLinks(string inLinkId);
		bool Clear();

		RSEntityId EntityWithLink(StringSlice inLinkId);
		IEnumerable<RSEntityId> EntitiesWithLink(StringSlice inLinkId);
	}

	/// <summary>
	/// Holds one rule table.
	/// </summary>
	public interface IRSRuleTableSource
	{
		RSRuleTableData TableData { get; }
	}

	/// <summary>
	/// Keeps the rule table sources of a scene.
	/// </summary>
	public interface IRSRuleTableMgr
	{
		IEnumerable<IRSRuleTableSource> AllTableSources();
		bool RegisterTableSource(IRSRuleTableSource inTable);
		bool DeregisterTableSource(IRSRuleTableSource inTable);
	}
}
