// Replacement of RuleScript's RSRuntimeRuleTable, written from how Lorbetor calls it.
using System;
using System.Collections;
using System.Collections.Generic;
using BeauRoutine;
using RuleScript.Data;
using RuleScript.Metadata;
using UnityEngine;

namespace RuleScript.Runtime
{
	/// <summary>
	/// An entity's rule table while it runs. When a trigger reaches the entity, each rule listening
	/// to it checks its conditions and, if they pass, runs its actions in order. Actions run at once;
	/// when one returns an IEnumerator, the rest of the rule waits for it as a routine on the entity.
	/// </summary>
	public sealed class RSRuntimeRuleTable
	{
		private sealed class RuleState
		{
			public RSRuleData Data;
			public RSTriggerId Trigger;
			public bool Ran;
			public Routine Routine;
		}

		private readonly IRSRuntimeEntity m_Entity;
		private RSRuleTableData m_Data;
		private RuleState[] m_Rules;
		private readonly Dictionary<RSTriggerId, List<RuleState>> m_RulesByTrigger = new Dictionary<RSTriggerId, List<RuleState>>();
		private readonly List<RSTriggerId> m_RegisteredTriggers = new List<RSTriggerId>();
		private IRSRuntimeEntityMgr m_RegisteredManager;

		public RSRuntimeRuleTable(IRSRuntimeEntity inEntity)
		{
			m_Entity = inEntity;
		}

		public IRSRuntimeEntity Entity { get { return m_Entity; } }
		public RSRuleTableData Data { get { return m_Data; } }

		private IScriptContext Context
		{
			get
			{
				IRSRuntimeEntityMgr manager = m_Entity.Manager;
				return manager != null ? manager.Context : null;
			}
		}

		#region Lifecycle

		/// <summary>
		/// Reads the table's rules and registers the entity for their triggers.
		/// </summary>
		public void Initialize(RSRuleTableData inData)
		{
			if (m_Rules != null)
				Destroy();

			m_Data = inData;
			if (inData == null || inData.Rules == null)
				return;

			IScriptContext context = Context;
			RSLibrary library = context != null ? context.Library : null;

			List<RuleState> rules = new List<RuleState>(inData.Rules.Length);
			foreach (var ruleData in inData.Rules)
			{
				if (ruleData == null || string.IsNullOrEmpty(ruleData.Trigger))
					continue;

				RuleState state = new RuleState();
				state.Data = ruleData;
				if (library != null)
				{
					state.Trigger = library.GetTriggerId(ruleData.Trigger);
					if (library.GetTrigger(ruleData.Trigger) == null)
						LogWarn(context, "Rule '{0}' on entity '{1}' listens to unknown trigger '{2}'", ruleData.Name, m_Entity.Name, ruleData.Trigger);
				}
				else
				{
					state.Trigger = RSTriggerId.CreateFromString(ruleData.Trigger);
				}
				rules.Add(state);

				List<RuleState> forTrigger;
				if (!m_RulesByTrigger.TryGetValue(state.Trigger, out forTrigger))
				{
					forTrigger = new List<RuleState>(2);
					m_RulesByTrigger.Add(state.Trigger, forTrigger);
					m_RegisteredTriggers.Add(state.Trigger);
				}
				forTrigger.Add(state);
			}
			m_Rules = rules.ToArray();

			m_RegisteredManager = m_Entity.Manager;
			if (m_RegisteredManager != null && m_RegisteredTriggers.Count > 0)
				m_RegisteredManager.RegisterTriggers(m_Entity, m_RegisteredTriggers);
		}

		/// <summary>
		/// Stops every running rule and lets once-only rules run again.
		/// </summary>
		public void ResetAll()
		{
			if (m_Rules == null)
				return;

			foreach (var rule in m_Rules)
			{
				rule.Routine.Stop();
				rule.Ran = false;
			}
		}

		/// <summary>
		/// Stops every running rule and deregisters the entity from the table's triggers.
		/// </summary>
		public void Destroy()
		{
			ResetAll();

			if (m_RegisteredManager != null && m_RegisteredTriggers.Count > 0)
				m_RegisteredManager.DeregisterTriggers(m_Entity, m_RegisteredTriggers);

			m_RegisteredManager = null;
			m_RegisteredTriggers.Clear();
			m_RulesByTrigger.Clear();
			m_Rules = null;
			m_Data = null;
		}

		#endregion // Lifecycle

		#region Evaluate

		/// <summary>
		/// Returns if the table has rules for the given trigger.
		/// </summary>
		public bool IsListening(RSTriggerId inTrigger)
		{
			return m_Rules != null && m_RulesByTrigger.ContainsKey(inTrigger);
		}

		/// <summary>
		/// Runs the rules listening to the given trigger. Returns if any rule ran.
		/// </summary>
		public bool Evaluate(RSTriggerId inTrigger, object inArgument, bool inbForce)
		{
			List<RuleState> rules;
			if (m_Rules == null || !m_RulesByTrigger.TryGetValue(inTrigger, out rules))
				return false;

			if (!m_Entity.IsAlive() || (!inbForce && m_Entity.IsLocked()))
				return false;

			IScriptContext context = Context;
			if (context == null || context.Library == null)
				return false;

			bool bRan = false;
			for (int i = 0; i < rules.Count; i++)
			{
				RuleState rule = rules[i];
				if (rule.Data.OnlyOnce && rule.Ran)
					continue;

				if (!CheckConditions(rule.Data, context, inArgument))
					continue;

				rule.Ran = true;
				bRan = true;
				Run(rule, context, inArgument);
			}
			return bRan;
		}

		private void Run(RuleState inRule, IScriptContext inContext, object inArgument)
		{
			inRule.Routine.Stop();

			RSActionData[] actions = inRule.Data.Actions;
			if (actions == null)
				return;

			for (int i = 0; i < actions.Length; i++)
			{
				IEnumerator wait = RunAction(actions[i], inContext, inArgument);
				if (wait != null)
				{
					IEnumerator rest = ContinueRule(inRule, i + 1, wait, inContext, inArgument);
					MonoBehaviour host = m_Entity.ProxyObject;
					inRule.Routine = (host != null ? Routine.Start(host, rest) : Routine.Start(rest)).SetPhase(m_Entity.ExecutionPhase);
					return;
				}
			}
		}

		private IEnumerator ContinueRule(RuleState inRule, int inNextAction, IEnumerator inWait, IScriptContext inContext, object inArgument)
		{
			yield return inWait;

			RSActionData[] actions = inRule.Data.Actions;
			for (int i = inNextAction; i < actions.Length; i++)
			{
				IEnumerator wait = RunAction(actions[i], inContext, inArgument);
				if (wait != null)
					yield return wait;
			}
		}

		#endregion // Evaluate

		#region Actions

		private IEnumerator RunAction(RSActionData inAction, IScriptContext inContext, object inArgument)
		{
			if (inAction == null || string.IsNullOrEmpty(inAction.Action) || inContext.Library == null)
				return null;

			RSActionInfo info = inContext.Library.GetAction(inAction.Action);
			if (info == null)
			{
				LogError(inContext, "Unknown action '{0}' in table of entity '{1}'", inAction.Action, m_Entity.Name);
				return null;
			}

			object[] args;
			if (!TryResolveArguments(info, inAction.Arguments, inContext, inArgument, out args))
				return null;

			if (info.OwnerKind == RSOwnerKind.Global)
				return Invoke(info, null, inContext, args) as IEnumerator;

			RSEnvironment environment = inContext as RSEnvironment;
			List<IRSRuntimeEntity> targets = environment != null ? environment.AllocEntityList() : new List<IRSRuntimeEntity>();
			List<IEnumerator> waits = null;
			IEnumerator singleWait = null;
			try
			{
				ResolveScope(inAction.Scope, inContext, targets);
				for (int i = 0; i < targets.Count; i++)
				{
					object target = GetTarget(info, targets[i], inContext);
					if (target == null)
						continue;

					IEnumerator wait = Invoke(info, target, inContext, args) as IEnumerator;
					if (wait == null)
						continue;

					if (singleWait == null)
					{
						singleWait = wait;
					}
					else
					{
						if (waits == null)
						{
							waits = environment != null ? environment.AllocRoutineList() : new List<IEnumerator>();
							waits.Add(singleWait);
						}
						waits.Add(wait);
					}
				}

				if (waits != null)
					return Routine.Combine(waits.ToArray());
				return singleWait;
			}
			finally
			{
				if (environment != null)
				{
					environment.FreeEntityList(targets);
					if (waits != null)
						environment.FreeRoutineList(waits);
				}
			}
		}

		private object Invoke(RSInvokableInfo inInfo, object inTarget, IScriptContext inContext, object[] inArgs)
		{
			try
			{
				return inInfo.Invoke(inTarget, inContext, inArgs);
			}
			catch (Exception e)
			{
				LogError(inContext, "Exception running '{0}' for entity '{1}': {2}", inInfo.Id, m_Entity.Name, e.Message);
				Debug.LogException(e);
				return null;
			}
		}

		private object GetTarget(RSInvokableInfo inInfo, IRSRuntimeEntity inEntity, IScriptContext inContext)
		{
			object target;
			if (inInfo.OwnerKind == RSOwnerKind.Entity)
				target = inInfo.OwnerType.IsInstanceOfType(inEntity) ? inEntity : null;
			else
				target = inEntity.GetRSComponent(inInfo.OwnerType);

			if (IsNull(target))
			{
				LogWarn(inContext, "Entity '{0}' has no {1} for '{2}'", inEntity.Name, inInfo.OwnerType.Name, inInfo.Id);
				return null;
			}
			return target;
		}

		private bool TryResolveArguments(RSInvokableInfo inInfo, RSResolvableValueData[] inArgs, IScriptContext inContext, object inArgument, out object[] outArgs)
		{
			RSParameterInfo[] parameters = inInfo.Parameters;
			outArgs = new object[parameters.Length];
			for (int i = 0; i < parameters.Length; i++)
			{
				RSParameterInfo param = parameters[i];
				object value;
				if (inArgs != null && i < inArgs.Length && inArgs[i] != null)
					value = Resolve(inArgs[i], param.Type, inContext, inArgument);
				else
					value = param.Default;

				if (param.NotNull && IsNull(value))
				{
					LogError(inContext, "Argument '{0}' of '{1}' on entity '{2}' is null", param.Name, inInfo.Id, m_Entity.Name);
					return false;
				}
				outArgs[i] = value;
			}
			return true;
		}

		private bool TryResolveArguments(RSInvokableInfo inInfo, RSNestedValueData[] inArgs, IScriptContext inContext, object inArgument, out object[] outArgs)
		{
			RSParameterInfo[] parameters = inInfo.Parameters;
			outArgs = new object[parameters.Length];
			for (int i = 0; i < parameters.Length; i++)
			{
				RSParameterInfo param = parameters[i];
				object value;
				if (inArgs != null && i < inArgs.Length && inArgs[i] != null)
					value = Resolve(inArgs[i].Mode, inArgs[i].Value, inArgs[i].Scope, param.Type, inContext, inArgument);
				else
					value = param.Default;

				if (param.NotNull && IsNull(value))
				{
					LogError(inContext, "Argument '{0}' of '{1}' on entity '{2}' is null", param.Name, inInfo.Id, m_Entity.Name);
					return false;
				}
				outArgs[i] = value;
			}
			return true;
		}

		#endregion // Actions

		#region Values

		/// <summary>
		/// Resolves a value to the given type (null: the value's own type).
		/// </summary>
		private object Resolve(RSResolvableValueData inValue, Type inType, IScriptContext inContext, object inArgument)
		{
			if (inValue.Mode == ResolvableValueMode.Query)
			{
				object result;
				if (!TryEvaluateQueryFirst(inValue, inContext, inArgument, out result))
					return inType != null && inType.IsValueType ? Activator.CreateInstance(inType) : null;
				return ConvertTo(result, inType, inContext);
			}
			return Resolve(inValue.Mode, inValue.Value, inValue.Scope, inType, inContext, inArgument);
		}

		private object Resolve(ResolvableValueMode inMode, RSValue inValue, EntityScopeData inScope, Type inType, IScriptContext inContext, object inArgument)
		{
			switch (inMode)
			{
				case ResolvableValueMode.Argument:
					return ConvertTo(inArgument, inType, inContext);

				case ResolvableValueMode.Entity:
				{
					RSEnvironment environment = inContext as RSEnvironment;
					List<IRSRuntimeEntity> entities = environment != null ? environment.AllocEntityList() : new List<IRSRuntimeEntity>();
					try
					{
						ResolveScope(inScope, inContext, entities);
						return ConvertTo(entities.Count > 0 ? entities[0] : null, inType, inContext);
					}
					finally
					{
						if (environment != null)
							environment.FreeEntityList(entities);
					}
				}

				default:
					return ConvertTo(inValue, inType, inContext);
			}
		}

		/// <summary>
		/// Converts a value (a constant, an entity, a query result, a trigger argument) to the given type.
		/// </summary>
		static private object ConvertTo(object inValue, Type inType, IScriptContext inContext)
		{
			if (inValue is RSValue)
			{
				RSValue value = (RSValue) inValue;
				if (inType != null && value.Type == RSValueType.Entity && typeof(IRSEntity).IsAssignableFrom(inType))
					inValue = FindEntity(value.AsEntity, inContext);
				else
					return value.ToObject(inType);
			}
			else if (inValue is RSEntityId && inType != null && typeof(IRSEntity).IsAssignableFrom(inType))
			{
				inValue = FindEntity((RSEntityId) inValue, inContext);
			}

			if (IsNull(inValue))
				return inType != null && inType.IsValueType ? Activator.CreateInstance(inType) : null;

			if (inType == null || inType == typeof(object) || inType.IsInstanceOfType(inValue))
				return inValue;

			IRSRuntimeEntity entity = inValue as IRSRuntimeEntity;
			if (entity != null)
			{
				if (typeof(IRSRuntimeComponent).IsAssignableFrom(inType))
				{
					object component = entity.GetRSComponent(inType);
					return IsNull(component) ? null : component;
				}
				if (inType == typeof(RSEntityId))
					return entity.Id;
			}

			RSValue converted;
			if (RSValue.TryFromObject(inValue, out converted))
				return converted.ToObject(inType);

			throw new InvalidCastException("Cannot convert " + inValue.GetType().FullName + " to " + inType.FullName);
		}

		static private IRSRuntimeEntity FindEntity(RSEntityId inId, IScriptContext inContext)
		{
			if (inId == RSEntityId.Null || inContext == null || inContext.Entities == null)
				return null;
			return inContext.Entities.Lookup.EntityWithId(inId);
		}

		static private bool IsNull(object inObject)
		{
			if (inObject == null)
				return true;
			UnityEngine.Object unityObj = inObject as UnityEngine.Object;
			return !ReferenceEquals(unityObj, null) && !unityObj;
		}

		#endregion // Values

		#region Queries

		private bool TryEvaluateQueryFirst(RSResolvableValueData inQuery, IScriptContext inContext, object inArgument, out object outResult)
		{
			outResult = null;

			RSQueryInfo info = inContext.Library.GetQuery(inQuery.Query);
			if (info == null)
			{
				LogError(inContext, "Unknown query '{0}' in table of entity '{1}'", inQuery.Query, m_Entity.Name);
				return false;
			}

			object[] args;
			if (!TryResolveArguments(info, inQuery.QueryArguments, inContext, inArgument, out args))
				return false;

			if (info.OwnerKind == RSOwnerKind.Global)
			{
				outResult = Invoke(info, null, inContext, args);
				return true;
			}

			RSEnvironment environment = inContext as RSEnvironment;
			List<IRSRuntimeEntity> targets = environment != null ? environment.AllocEntityList() : new List<IRSRuntimeEntity>();
			try
			{
				ResolveScope(inQuery.Scope, inContext, targets);
				for (int i = 0; i < targets.Count; i++)
				{
					object target = GetTarget(info, targets[i], inContext);
					if (target != null)
					{
						outResult = Invoke(info, target, inContext, args);
						return true;
					}
				}
				return false;
			}
			finally
			{
				if (environment != null)
					environment.FreeEntityList(targets);
			}
		}

		#endregion // Queries

		#region Conditions

		private bool CheckConditions(RSRuleData inRule, IScriptContext inContext, object inArgument)
		{
			RSConditionData[] conditions = inRule.Conditions;
			if (conditions == null || conditions.Length == 0)
				return true;

			bool bAny = inRule.ConditionSubset == Subset.Any;
			for (int i = 0; i < conditions.Length; i++)
			{
				if (conditions[i] == null)
					continue;

				bool bPass = CheckCondition(conditions[i], inContext, inArgument);
				if (bAny && bPass)
					return true;
				if (!bAny && !bPass)
					return false;
			}
			return !bAny;
		}

		private bool CheckCondition(RSConditionData inCondition, IScriptContext inContext, object inArgument)
		{
			RSResolvableValueData query = inCondition.Query;
			if (query == null)
				return false;

			if (query.Mode != ResolvableValueMode.Query)
				return Compare(Resolve(query, null, inContext, inArgument), inCondition, inContext, inArgument);

			RSQueryInfo info = inContext.Library.GetQuery(query.Query);
			if (info == null)
			{
				LogError(inContext, "Unknown query '{0}' in table of entity '{1}'", query.Query, m_Entity.Name);
				return false;
			}

			object[] args;
			if (!TryResolveArguments(info, query.QueryArguments, inContext, inArgument, out args))
				return false;

			if (info.OwnerKind == RSOwnerKind.Global)
				return Compare(Invoke(info, null, inContext, args), inCondition, inContext, inArgument);

			RSEnvironment environment = inContext as RSEnvironment;
			List<IRSRuntimeEntity> targets = environment != null ? environment.AllocEntityList() : new List<IRSRuntimeEntity>();
			try
			{
				ResolveScope(query.Scope, inContext, targets);

				bool bAny = inCondition.MultiQuerySubset == Subset.Any;
				int checkedCount = 0;
				for (int i = 0; i < targets.Count; i++)
				{
					object target = GetTarget(info, targets[i], inContext);
					if (target == null)
						continue;

					++checkedCount;
					bool bPass = Compare(Invoke(info, target, inContext, args), inCondition, inContext, inArgument);
					if (bAny && bPass)
						return true;
					if (!bAny && !bPass)
						return false;
				}
				return !bAny && checkedCount > 0;
			}
			finally
			{
				if (environment != null)
					environment.FreeEntityList(targets);
			}
		}

		private bool Compare(object inLeft, RSConditionData inCondition, IScriptContext inContext, object inArgument)
		{
			if (IsNull(inLeft))
				inLeft = null;

			object right = null;
			if (inCondition.Target != null)
			{
				Type targetType = inLeft == null || IsNumber(inLeft) ? null : inLeft.GetType();
				right = Resolve(inCondition.Target, targetType, inContext, inArgument);
				if (IsNull(right))
					right = null;
			}

			switch (inCondition.Operator)
			{
				case CompareOperator.EqualTo:
					return AreEqual(inLeft, right);
				case CompareOperator.NotEqualTo:
					return !AreEqual(inLeft, right);
			}

			int comparison;
			if (!TryCompare(inLeft, right, out comparison))
				return false;

			switch (inCondition.Operator)
			{
				case CompareOperator.LessThan: return comparison < 0;
				case CompareOperator.LessThanOrEqualTo: return comparison <= 0;
				case CompareOperator.GreaterThan: return comparison > 0;
				case CompareOperator.GreaterThanOrEqualTo: return comparison >= 0;
				default: return false;
			}
		}

		static private bool IsNumber(object inValue)
		{
			return inValue is int || inValue is float || inValue is double || inValue is long || inValue is short || inValue is byte || inValue is uint || inValue is ushort;
		}

		static private bool AreEqual(object inLeft, object inRight)
		{
			if (inLeft == null || inRight == null)
				return inLeft == inRight;
			if (IsNumber(inLeft) && IsNumber(inRight))
				return Convert.ToDouble(inLeft) == Convert.ToDouble(inRight);
			return inLeft.Equals(inRight);
		}

		static private bool TryCompare(object inLeft, object inRight, out int outComparison)
		{
			outComparison = 0;
			if (inLeft == null || inRight == null)
				return false;

			if (IsNumber(inLeft) && IsNumber(inRight))
			{
				outComparison = Convert.ToDouble(inLeft).CompareTo(Convert.ToDouble(inRight));
				return true;
			}

			IComparable comparable = inLeft as IComparable;
			if (comparable != null && inLeft.GetType() == inRight.GetType())
			{
				outComparison = comparable.CompareTo(inRight);
				return true;
			}
			return false;
		}

		#endregion // Conditions

		#region Scopes

		/// <summary>
		/// Adds the live entities of a scope to the list.
		/// </summary>
		private void ResolveScope(EntityScopeData inScope, IScriptContext inContext, List<IRSRuntimeEntity> outEntities)
		{
			IRSEntityLookup<IRSRuntimeEntity> lookup = inContext.Entities != null ? inContext.Entities.Lookup : null;

			switch (inScope.Type)
			{
				case EntityScopeType.Self:
					AddEntity(m_Entity, outEntities);
					break;

				case EntityScopeType.Global:
					break;

				case EntityScopeType.Id:
					if (lookup != null)
						AddEntity(lookup.EntityWithId(inScope.Id), outEntities);
					break;

				case EntityScopeType.Name:
					if (lookup != null)
						AddEntities(lookup.EntitiesWithName(inScope.Search), inScope.UseFirst, outEntities);
					break;

				case EntityScopeType.Group:
					if (lookup != null)
						AddEntities(lookup.EntitiesWithGroup(inScope.Group), inScope.UseFirst, outEntities);
					break;

				case EntityScopeType.Prefab:
					if (lookup != null)
						AddEntities(lookup.EntitiesWithPrefab(inScope.Search), inScope.UseFirst, outEntities);
					break;

				case EntityScopeType.Link:
				{
					IRSRuntimeEntityLinkSet<IRSRuntimeEntity> links = m_Entity.Links;
					if (links != null)
						AddEntities(links.EntitiesWithLink(inScope.Search ?? string.Empty), inScope.UseFirst, outEntities);
					break;
				}
			}
		}

		static private void AddEntities(IEnumerable<IRSRuntimeEntity> inEntities, bool inbFirstOnly, List<IRSRuntimeEntity> outEntities)
		{
			foreach (var entity in inEntities)
			{
				if (AddEntity(entity, outEntities) && inbFirstOnly)
					return;
			}
		}

		static private bool AddEntity(IRSRuntimeEntity inEntity, List<IRSRuntimeEntity> outEntities)
		{
			if (IsNull(inEntity) || !inEntity.IsAlive() || outEntities.Contains(inEntity))
				return false;
			outEntities.Add(inEntity);
			return true;
		}

		#endregion // Scopes

		#region Logging

		static private void LogError(IScriptContext inContext, string inFormat, params object[] inArgs)
		{
			if (inContext != null && inContext.Logger != null)
				inContext.Logger.Error(inFormat, inArgs);
		}

		static private void LogWarn(IScriptContext inContext, string inFormat, params object[] inArgs)
		{
			if (inContext != null && inContext.Logger != null)
				inContext.Logger.Warn(inFormat, inArgs);
		}

		#endregion // Logging
	}
}
