// Replacement of RuleScript's RSLibrary, written from how Lorbetor calls it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using RuleScript.Data;
using RuleScript.Runtime;
using UnityEngine;

namespace RuleScript.Metadata
{
	/// <summary>
	/// Everything rules can name: the triggers, queries, actions and components found by scanning
	/// the loaded assemblies for RuleScript's attributes.
	/// </summary>
	public sealed class RSLibrary
	{
		private const int TypesPerAsyncStep = 64;
		private const BindingFlags MemberFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		private readonly Type m_EntityType;

		private readonly Dictionary<string, RSTriggerInfo> m_TriggersByName = new Dictionary<string, RSTriggerInfo>(StringComparer.Ordinal);
		private readonly Dictionary<RSTriggerId, RSTriggerInfo> m_TriggersById = new Dictionary<RSTriggerId, RSTriggerInfo>();
		private readonly Dictionary<string, RSQueryInfo> m_Queries = new Dictionary<string, RSQueryInfo>(StringComparer.Ordinal);
		private readonly Dictionary<string, RSActionInfo> m_Actions = new Dictionary<string, RSActionInfo>(StringComparer.Ordinal);
		private readonly Dictionary<Type, RSComponentInfo> m_Components = new Dictionary<Type, RSComponentInfo>();
		private readonly Dictionary<string, RSComponentInfo> m_ComponentsById = new Dictionary<string, RSComponentInfo>(StringComparer.Ordinal);

		private bool m_Scanned;

		/// <param name="inEntityType">The game's entity type: queries and actions it declares are called on the entity itself.</param>
		public RSLibrary(Type inEntityType)
		{
			m_EntityType = inEntityType;
		}

		public Type EntityType { get { return m_EntityType; } }

		/// <summary>
		/// If the assemblies have been scanned.
		/// </summary>
		public bool IsLoaded { get { return m_Scanned; } }

		#region Scan

		/// <summary>
		/// Scans the loaded assemblies that use RuleScript.
		/// </summary>
		public void ScanAssemblies()
		{
			IEnumerator scan = ScanAssembliesAsync();
			while (scan.MoveNext()) { }
		}

		/// <summary>
		/// Scans the loaded assemblies that use RuleScript, a few types per step.
		/// </summary>
		public IEnumerator ScanAssembliesAsync()
		{
			if (m_Scanned)
				yield break;

			int typeCount = 0;
			foreach (var assembly in AssembliesToScan())
			{
				foreach (var type in TypesOf(assembly))
				{
					try
					{
						ScanType(type);
					}
					catch (Exception e)
					{
						Debug.LogWarningFormat("[RSLibrary] Unable to scan type {0}: {1}", type.FullName, e);
					}
					if (++typeCount % TypesPerAsyncStep == 0)
						yield return null;
				}
			}

			m_Scanned = true;
		}

		static private IEnumerable<Assembly> AssembliesToScan()
		{
			Assembly self = typeof(RSLibrary).Assembly;
			string selfName = self.GetName().Name;

			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			List<Assembly> result = new List<Assembly>();
			foreach (var assembly in assemblies)
			{
				if (assembly == self)
				{
					result.Add(assembly);
					continue;
				}
				if (assembly.IsDynamic)
					continue;

				foreach (var reference in assembly.GetReferencedAssemblies())
				{
					if (reference.Name == selfName)
					{
						result.Add(assembly);
						break;
					}
				}
			}
			return result;
		}

		static private Type[] TypesOf(Assembly inAssembly)
		{
			try
			{
				return inAssembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				List<Type> types = new List<Type>();
				foreach (var type in e.Types)
				{
					if (type != null)
						types.Add(type);
				}
				return types.ToArray();
			}
		}

		private void ScanType(Type inType)
		{
			if (inType.ContainsGenericParameters)
				return;

			if (inType.IsDefined(typeof(RSComponentAttribute), false))
				GetComponent(inType);

			foreach (var field in inType.GetFields(MemberFlags | BindingFlags.Static))
			{
				RSTriggerAttribute triggerAttr = field.GetCustomAttribute<RSTriggerAttribute>();
				if (triggerAttr != null && field.FieldType == typeof(RSTriggerId))
					AddTrigger(triggerAttr, field);
			}

			foreach (var method in inType.GetMethods(MemberFlags | BindingFlags.Static | BindingFlags.Instance))
			{
				RSQueryAttribute queryAttr = method.GetCustomAttribute<RSQueryAttribute>();
				if (queryAttr != null)
				{
					RSOwnerKind kind;
					if (TryGetOwnerKind(method, out kind))
						Add(m_Queries, queryAttr.Id, new RSQueryInfo(queryAttr, method, kind), "query");
				}

				RSActionAttribute actionAttr = method.GetCustomAttribute<RSActionAttribute>();
				if (actionAttr != null)
				{
					RSOwnerKind kind;
					if (TryGetOwnerKind(method, out kind))
						Add(m_Actions, actionAttr.Id, new RSActionInfo(actionAttr, method, kind), "action");
				}
			}
		}

		private bool TryGetOwnerKind(MethodInfo inMethod, out RSOwnerKind outKind)
		{
			Type owner = inMethod.DeclaringType;
			if (inMethod.IsStatic)
				outKind = RSOwnerKind.Global;
			else if (m_EntityType != null && owner.IsAssignableFrom(m_EntityType))
				outKind = RSOwnerKind.Entity;
			else if (typeof(IRSRuntimeComponent).IsAssignableFrom(owner))
				outKind = RSOwnerKind.Component;
			else
			{
				outKind = RSOwnerKind.Global;
				Debug.LogWarningFormat("[RSLibrary] {0}.{1} is neither static nor on the entity or a component; skipped", owner.FullName, inMethod.Name);
				return false;
			}
			return true;
		}

		private void AddTrigger(RSTriggerAttribute inAttribute, FieldInfo inField)
		{
			RSTriggerId id = (RSTriggerId) inField.GetValue(null);
			if (id == RSTriggerId.Null)
			{
				id = RSTriggerId.CreateFromString(inAttribute.Id);
				AssignStaticField(inField, id);
			}

			RSTriggerInfo info = new RSTriggerInfo(inAttribute, id);
			Add(m_TriggersByName, inAttribute.Id, info, "trigger");
			if (!m_TriggersById.ContainsKey(id))
				m_TriggersById.Add(id, info);
		}

		/// <summary>
		/// Writes a static field, readonly ones included (reflection refuses those once their type is initialized).
		/// </summary>
		static private void AssignStaticField(FieldInfo inField, RSTriggerId inValue)
		{
			if (!inField.IsInitOnly)
			{
				inField.SetValue(null, inValue);
				return;
			}

			DynamicMethod setter = new DynamicMethod("RSLibrary_Set_" + inField.Name, null, new Type[] { typeof(RSTriggerId) }, typeof(RSLibrary).Module, true);
			ILGenerator il = setter.GetILGenerator();
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Stsfld, inField);
			il.Emit(OpCodes.Ret);
			((Action<RSTriggerId>) setter.CreateDelegate(typeof(Action<RSTriggerId>)))(inValue);
		}

		static private void Add<T>(Dictionary<string, T> ioMap, string inId, T inInfo, string inKind)
		{
			if (string.IsNullOrEmpty(inId))
				return;

			if (ioMap.ContainsKey(inId))
			{
				Debug.LogWarningFormat("[RSLibrary] Duplicate {0} id '{1}'", inKind, inId);
				return;
			}
			ioMap.Add(inId, inInfo);
		}

		#endregion // Scan

		#region Lookup

		public RSTriggerInfo GetTrigger(string inId)
		{
			RSTriggerInfo info;
			if (inId != null && m_TriggersByName.TryGetValue(inId, out info))
				return info;
			return null;
		}

		public RSTriggerInfo GetTrigger(RSTriggerId inId)
		{
			RSTriggerInfo info;
			m_TriggersById.TryGetValue(inId, out info);
			return info;
		}

		/// <summary>
		/// Returns the id of the trigger with the given string id.
		/// </summary>
		public RSTriggerId GetTriggerId(string inId)
		{
			RSTriggerInfo info = GetTrigger(inId);
			return info != null ? info.TriggerId : RSTriggerId.CreateFromString(inId);
		}

		public RSQueryInfo GetQuery(string inId)
		{
			RSQueryInfo info;
			if (inId != null && m_Queries.TryGetValue(inId, out info))
				return info;
			return null;
		}

		public RSActionInfo GetAction(string inId)
		{
			RSActionInfo info;
			if (inId != null && m_Actions.TryGetValue(inId, out info))
				return info;
			return null;
		}

		/// <summary>
		/// Returns the info for a component type (scanned or not).
		/// </summary>
		public RSComponentInfo GetComponent(Type inType)
		{
			RSComponentInfo info;
			if (!m_Components.TryGetValue(inType, out info))
			{
				info = new RSComponentInfo(inType);
				m_Components.Add(inType, info);
				if (!m_ComponentsById.ContainsKey(info.Id))
					m_ComponentsById.Add(info.Id, info);
			}
			return info;
		}

		public RSComponentInfo GetComponent(string inId)
		{
			RSComponentInfo info;
			if (inId != null && m_ComponentsById.TryGetValue(inId, out info))
				return info;
			return null;
		}

		public IEnumerable<RSTriggerInfo> AllTriggers() { return m_TriggersByName.Values; }
		public IEnumerable<RSQueryInfo> AllQueries() { return m_Queries.Values; }
		public IEnumerable<RSActionInfo> AllActions() { return m_Actions.Values; }
		public IEnumerable<RSComponentInfo> AllComponents() { return m_Components.Values; }

		#endregion // Lookup
	}
}
