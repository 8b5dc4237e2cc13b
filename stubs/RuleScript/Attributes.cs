// Replacement of RuleScript's attributes (components, triggers, queries, actions, parameters, persisted fields), written from how Lorbetor calls it.
using System;

namespace RuleScript
{
	/// <summary>
	/// Marks a class as a RuleScript component, with a stable id (used to match persisted data).
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
	public class RSComponentAttribute : Attribute
	{
		public readonly string Id;

		public string Name { get; set; }
		public string Description { get; set; }

		public RSComponentAttribute(string inId)
		{
			Id = inId;
		}
	}

	/// <summary>
	/// Marks a static RSTriggerId field as a trigger. The library assigns the field its id when it scans.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
	public class RSTriggerAttribute : Attribute
	{
		public readonly string Id;

		public string Name { get; set; }
		public string Description { get; set; }
		public bool Global { get; set; }
		public Type ParameterType { get; set; }
		public string ParameterName { get; set; }

		public RSTriggerAttribute(string inId)
		{
			Id = inId;
		}
	}

	/// <summary>
	/// Marks a method as a query: rules read its return value in conditions and arguments.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = false)]
	public class RSQueryAttribute : Attribute
	{
		public readonly string Id;

		public string Name { get; set; }
		public string Description { get; set; }

		public RSQueryAttribute(string inId)
		{
			Id = inId;
		}
	}

	/// <summary>
	/// Marks a method as an action that rules can run. An action returning an IEnumerator runs as a routine.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = false)]
	public class RSActionAttribute : Attribute
	{
		public readonly string Id;

		public string Name { get; set; }
		public string Description { get; set; }

		public RSActionAttribute(string inId)
		{
			Id = inId;
		}
	}

	/// <summary>
	/// Describes a parameter of a query or action.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter, Inherited = false, AllowMultiple = false)]
	public class RSParameterAttribute : Attribute
	{
		public string Name { get; set; }
		public string Description { get; set; }

		/// <summary>
		/// If set, the query or action is not run when this argument resolves to null.
		/// </summary>
		public bool NotNull { get; set; }

		public RSParameterAttribute() { }

		public RSParameterAttribute(string inName)
		{
			Name = inName;
		}
	}

	/// <summary>
	/// Short form of RSParameter.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter, Inherited = false, AllowMultiple = false)]
	public class RSParamAttribute : RSParameterAttribute
	{
		public RSParamAttribute() { }

		public RSParamAttribute(string inName) : base(inName) { }
	}

	/// <summary>
	/// Marks a component field as part of the entity's persisted state.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
	public class RSPersistFieldAttribute : Attribute
	{
		public readonly string Id;

		public RSPersistFieldAttribute() { }

		public RSPersistFieldAttribute(string inId)
		{
			Id = inId;
		}
	}
}
