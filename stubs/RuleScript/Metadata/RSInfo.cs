// Replacement of RuleScript's metadata about triggers, queries, actions, parameters and components, written from how Lorbetor calls it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using RuleScript.Data;
using RuleScript.Runtime;

namespace RuleScript.Metadata
{
	/// <summary>
	/// A trigger found by the library scan.
	/// </summary>
	public sealed class RSTriggerInfo
	{
		public readonly string Id;
		public readonly RSTriggerId TriggerId;
		public readonly string Name;
		public readonly string Description;
		public readonly bool Global;
		public readonly Type ParameterType;
		public readonly string ParameterName;

		internal RSTriggerInfo(RSTriggerAttribute inAttribute, RSTriggerId inTriggerId)
		{
			Id = inAttribute.Id;
			TriggerId = inTriggerId;
			Name = inAttribute.Name ?? inAttribute.Id;
			Description = inAttribute.Description;
			Global = inAttribute.Global;
			ParameterType = inAttribute.ParameterType;
			ParameterName = inAttribute.ParameterName;
		}
	}

	/// <summary>
	/// What a query or action is called on.
	/// </summary>
	public enum RSOwnerKind : byte
	{
		/// <summary>A static method: called on nothing.</summary>
		Global,

		/// <summary>A method of the entity type.</summary>
		Entity,

		/// <summary>A method of a component type, called on the entity's component of that type.</summary>
		Component
	}

	/// <summary>
	/// A parameter of a query or action.
	/// </summary>
	public sealed class RSParameterInfo
	{
		public readonly string Name;
		public readonly string Description;
		public readonly Type Type;
		public readonly bool NotNull;
		public readonly object Default;

		internal RSParameterInfo(ParameterInfo inParameter)
		{
			RSParameterAttribute attr = inParameter.GetCustomAttribute<RSParameterAttribute>();
			Name = attr != null && !string.IsNullOrEmpty(attr.Name) ? attr.Name : inParameter.Name;
			Description = attr != null ? attr.Description : null;
			NotNull = attr != null && attr.NotNull;
			Type = inParameter.ParameterType;

			object defaultValue = inParameter.HasDefaultValue ? inParameter.DefaultValue : null;
			if (defaultValue == null || defaultValue == DBNull.Value || defaultValue == Missing.Value)
				defaultValue = Type.IsValueType ? Activator.CreateInstance(Type) : null;
			else if (Type.IsEnum && defaultValue.GetType() != Type)
				defaultValue = Enum.ToObject(Type, defaultValue);
			Default = defaultValue;
		}
	}

	/// <summary>
	/// A query or action found by the library scan.
	/// </summary>
	public abstract class RSInvokableInfo
	{
		public readonly string Id;
		public readonly string Name;
		public readonly string Description;
		public readonly MethodInfo Method;
		public readonly RSOwnerKind OwnerKind;
		public readonly Type OwnerType;
		public readonly RSParameterInfo[] Parameters;
		public readonly Type ReturnType;

		// for each method parameter: the rule argument index, or -1 for the script context
		private readonly int[] m_ArgumentMap;

		internal RSInvokableInfo(string inId, string inName, string inDescription, MethodInfo inMethod, RSOwnerKind inOwnerKind)
		{
			Id = inId;
			Name = inName ?? inId;
			Description = inDescription;
			Method = inMethod;
			OwnerKind = inOwnerKind;
			OwnerType = inMethod.DeclaringType;
			ReturnType = inMethod.ReturnType;

			ParameterInfo[] methodParams = inMethod.GetParameters();
			m_ArgumentMap = new int[methodParams.Length];
			List<RSParameterInfo> parameters = new List<RSParameterInfo>(methodParams.Length);
			for (int i = 0; i < methodParams.Length; i++)
			{
				if (methodParams[i].ParameterType == typeof(IScriptContext))
				{
					m_ArgumentMap[i] = -1;
				}
				else
				{
					m_ArgumentMap[i] = parameters.Count;
					parameters.Add(new RSParameterInfo(methodParams[i]));
				}
			}
			Parameters = parameters.ToArray();
		}

		/// <summary>
		/// Calls the method on the given target (null for global methods), with the given arguments
		/// (one per entry in Parameters; the script context is passed where the method asks for it).
		/// </summary>
		public object Invoke(object inTarget, IScriptContext inContext, object[] inArguments)
		{
			object[] args = new object[m_ArgumentMap.Length];
			for (int i = 0; i < args.Length; i++)
			{
				int argIdx = m_ArgumentMap[i];
				if (argIdx < 0)
					args[i] = inContext;
				else if (inArguments != null && argIdx < inArguments.Length)
					args[i] = inArguments[argIdx];
				else
					args[i] = Parameters[argIdx].Default;
			}

			try
			{
				return Method.Invoke(OwnerKind == RSOwnerKind.Global ? null : inTarget, args);
			}
			catch (TargetInvocationException e)
			{
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
		}
	}

	/// <summary>
	/// A query: rules read its value.
	/// </summary>
	public sealed class RSQueryInfo : RSInvokableInfo
	{
		internal RSQueryInfo(RSQueryAttribute inAttribute, MethodInfo inMethod, RSOwnerKind inOwnerKind)
			: base(inAttribute.Id, inAttribute.Name, inAttribute.Description, inMethod, inOwnerKind)
		{ }
	}

	/// <summary>
	/// An action: rules run it. If it returns an IEnumerator, the rule waits for it as a routine.
	/// </summary>
	public sealed class RSActionInfo : RSInvokableInfo
	{
		public readonly bool IsRoutine;

		internal RSActionInfo(RSActionAttribute inAttribute, MethodInfo inMethod, RSOwnerKind inOwnerKind)
			: base(inAttribute.Id, inAttribute.Name, inAttribute.Description, inMethod, inOwnerKind)
		{
			IsRoutine = typeof(IEnumerator).IsAssignableFrom(inMethod.ReturnType);
		}
	}

	/// <summary>
	/// A component type: its id and its persisted fields.
	/// </summary>
	public sealed class RSComponentInfo
	{
		public readonly Type Type;
		public readonly string Id;
		public readonly string Name;
		public readonly RSPersistFieldInfo[] PersistFields;

		internal RSComponentInfo(Type inType)
		{
			Type = inType;

			RSComponentAttribute attr = inType.GetCustomAttribute<RSComponentAttribute>(false);
			Id = attr != null ? attr.Id : inType.FullName;
			Name = attr != null && !string.IsNullOrEmpty(attr.Name) ? attr.Name : inType.Name;

			List<RSPersistFieldInfo> fields = new List<RSPersistFieldInfo>();
			for (Type t = inType; t != null && t != typeof(object); t = t.BaseType)
			{
				foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					RSPersistFieldAttribute fieldAttr = field.GetCustomAttribute<RSPersistFieldAttribute>();
					if (fieldAttr != null)
						fields.Add(new RSPersistFieldInfo(field, string.IsNullOrEmpty(fieldAttr.Id) ? field.Name : fieldAttr.Id));
				}
			}
			PersistFields = fields.ToArray();
		}
	}

	/// <summary>
	/// A field marked [RSPersistField].
	/// </summary>
	public sealed class RSPersistFieldInfo
	{
		public readonly FieldInfo Field;
		public readonly string Id;

		internal RSPersistFieldInfo(FieldInfo inField, string inId)
		{
			Field = inField;
			Id = inId;
		}
	}
}
