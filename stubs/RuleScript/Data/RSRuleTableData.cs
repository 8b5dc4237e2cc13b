// Replacement of RuleScript's rule table data, written from how Lorbetor calls it. Plain serializable classes, so a table fills from JSON through JsonUtility.
using System;
using UnityEngine;

namespace RuleScript.Data
{
	/// <summary>
	/// A table of rules, owned by one entity.
	/// </summary>
	[Serializable]
	public class RSRuleTableData
	{
		public string Name;
		public RSRuleData[] Rules;

		/// <summary>
		/// Clears every reference to the given entity (scopes aimed at it by id then find nothing).
		/// </summary>
		public bool DeleteEntityRef(RSEntityId inEntityId)
		{
			return UpdateEntityRef(inEntityId, RSEntityId.Null);
		}

		/// <summary>
		/// Re-points every reference to one entity id to another.
		/// </summary>
		public bool UpdateEntityRef(RSEntityId inOldId, RSEntityId inNewId)
		{
			if (Rules == null || inOldId == inNewId)
				return false;

			bool bChanged = false;
			foreach (var rule in Rules)
			{
				if (rule == null)
					continue;

				if (rule.Conditions != null)
				{
					foreach (var condition in rule.Conditions)
					{
						if (condition == null)
							continue;
						bChanged |= UpdateRef(condition.Query, inOldId, inNewId);
						bChanged |= UpdateRef(condition.Target, inOldId, inNewId);
					}
				}

				if (rule.Actions != null)
				{
					foreach (var action in rule.Actions)
					{
						if (action == null)
							continue;
						bChanged |= action.Scope.UpdateRef(inOldId, inNewId);
						if (action.Arguments != null)
						{
							foreach (var arg in action.Arguments)
								bChanged |= UpdateRef(arg, inOldId, inNewId);
						}
					}
				}
			}
			return bChanged;
		}

		static private bool UpdateRef(RSResolvableValueData ioValue, RSEntityId inOldId, RSEntityId inNewId)
		{
			if (ioValue == null)
				return false;

			bool bChanged = ioValue.Scope.UpdateRef(inOldId, inNewId);
			if (ioValue.QueryArguments != null)
			{
				for (int i = 0; i < ioValue.QueryArguments.Length; i++)
				{
					if (ioValue.QueryArguments[i] != null)
						bChanged |= ioValue.QueryArguments[i].Scope.UpdateRef(inOldId, inNewId);
				}
			}
			return bChanged;
		}
	}

	/// <summary>
	/// A rule: when its trigger fires, if its conditions pass, its actions run in order.
	/// </summary>
	[Serializable]
	public class RSRuleData
	{
		public string Name;

		[Tooltip("String id of the trigger, as in [RSTrigger(\"id\")]")]
		public string Trigger;

		public RSConditionData[] Conditions;

		[Tooltip("Whether all the conditions or any one of them must pass")]
		public Subset ConditionSubset;

		public RSActionData[] Actions;

		[Tooltip("If set, the rule runs only once until the table is reset")]
		public bool OnlyOnce;
	}

	/// <summary>
	/// A condition: a query's value compared with a value.
	/// </summary>
	[Serializable]
	public class RSConditionData
	{
		public RSResolvableValueData Query;
		public CompareOperator Operator;
		public RSResolvableValueData Target;

		[Tooltip("When the query's scope finds several entities: whether all or any one must pass")]
		public Subset MultiQuerySubset;
	}

	/// <summary>
	/// An action run on the entities of a scope, with arguments.
	/// </summary>
	[Serializable]
	public class RSActionData
	{
		public EntityScopeData Scope;

		[Tooltip("String id of the action, as in [RSAction(\"id\")]")]
		public string Action;

		public RSResolvableValueData[] Arguments;
	}

	/// <summary>
	/// A value that rules resolve when they run: a constant, a query's result, an entity, or the trigger's argument.
	/// </summary>
	[Serializable]
	public class RSResolvableValueData
	{
		public ResolvableValueMode Mode;

		[Tooltip("Constant value (Mode = Value)")]
		public RSValue Value;

		[Tooltip("The entity (Mode = Entity), or the entity the query asks (Mode = Query)")]
		public EntityScopeData Scope;

		[Tooltip("String id of the query, as in [RSQuery(\"id\")] (Mode = Query)")]
		public string Query;

		public RSNestedValueData[] QueryArguments;
	}

	/// <summary>
	/// An argument of a query inside a rule: a constant, an entity, or the trigger's argument.
	/// </summary>
	[Serializable]
	public class RSNestedValueData
	{
		public ResolvableValueMode Mode;
		public RSValue Value;
		public EntityScopeData Scope;
	}

	/// <summary>
	/// Which entities an action or query is aimed at.
	/// </summary>
	[Serializable]
	public struct EntityScopeData
	{
		public EntityScopeType Type;

		[Tooltip("Entity id (Type = Id)")]
		public RSEntityId Id;

		[Tooltip("Group (Type = Group)")]
		public RSGroupId Group;

		[Tooltip("Name or prefab, '*' matching any characters (Type = Name, Prefab), or link id (Type = Link)")]
		public string Search;

		[Tooltip("If set, only the first entity found is used")]
		public bool UseFirst;

		internal bool UpdateRef(RSEntityId inOldId, RSEntityId inNewId)
		{
			if (Type == EntityScopeType.Id && Id == inOldId)
			{
				Id = inNewId;
				return true;
			}
			return false;
		}
	}

	public enum EntityScopeType : byte
	{
		Self,
		Global,
		Id,
		Name,
		Group,
		Prefab,
		Link
	}

	public enum ResolvableValueMode : byte
	{
		Value,
		Query,
		Entity,
		Argument
	}

	public enum CompareOperator : byte
	{
		EqualTo,
		NotEqualTo,
		LessThan,
		LessThanOrEqualTo,
		GreaterThan,
		GreaterThanOrEqualTo
	}

	public enum Subset : byte
	{
		All,
		Any
	}
}
