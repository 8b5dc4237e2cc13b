// Replacement of RuleScript's runtime interfaces (context, logger, runtime entities, components and managers, links, persistence), written from how Lorbetor calls it.
using System;
using System.Collections.Generic;
using BeauData;
using BeauRoutine;
using BeauUtil;
using RuleScript.Data;
using RuleScript.Metadata;
using UnityEngine;

namespace RuleScript.Runtime
{
	/// <summary>
	/// What queries and actions see of the running environment.
	/// </summary>
	public interface IScriptContext
	{
		IRSDebugLogger Logger { get; }
		IRSRuntimeEntityMgr Entities { get; }
		RSLibrary Library { get; }
	}

	/// <summary>
	/// Receives RuleScript's log messages.
	/// </summary>
	public interface IRSDebugLogger
	{
		void Log(string inLog);
		void Log(string inLogFormat, params object[] inArgs);
		void Warn(string inWarning);
		void Warn(string inWarningFormat, params object[] inArgs);
		void Error(string inError);
		void Error(string inErrorFormat, params object[] inArgs);
	}

	/// <summary>
	/// A running entity: its components, its rule table, its lifecycle.
	/// </summary>
	public interface IRSRuntimeEntity : IRSEntity
	{
		new IRSRuntimeEntityMgr Manager { get; }
		new IRSRuntimeEntityLinkSet<IRSRuntimeEntity> Links { get; }

		/// <summary>
		/// The object that hosts the routines of the entity's rules.
		/// </summary>
		MonoBehaviour ProxyObject { get; }

		/// <summary>
		/// The phase in which the entity's rule routines update.
		/// </summary>
		RoutinePhase ExecutionPhase { get; }

		/// <summary>
		/// The entity's running rule table.
		/// </summary>
		RSRuntimeRuleTable RuleTable { get; }

		bool IsAlive();

		/// <summary>
		/// A locked entity runs no rules, unless a trigger is forced.
		/// </summary>
		bool IsLocked();

		IRSRuntimeComponent GetRSComponent(Type inType);
		IReadOnlyList<IRSRuntimeComponent> GetRSComponents();

		void InitializeTable();
		void DestroyTable();

		void OnPreInitialize();
		void OnInitialize();
		void OnPostInitialize();
		void OnDestroyed();
	}

	/// <summary>
	/// A component of a running entity.
	/// </summary>
	public interface IRSRuntimeComponent : IRSComponent
	{
		new IRSRuntimeEntity Entity { get; }
	}

	/// <summary>
	/// Keeps the running entities of a scene and which triggers each listens to.
	/// </summary>
	public interface IRSRuntimeEntityMgr : IRSEntityMgr
	{
		new IRSEntityLookup<IRSRuntimeEntity> Lookup { get; }
		IScriptContext Context { get; set; }

		bool IsReady();

		IEnumerable<IRSRuntimeEntity> EntitiesForTrigger(RSTriggerId inTrigger);
		void RegisterTriggers(IRSRuntimeEntity inEntity, IEnumerable<RSTriggerId> inTriggers);
		void DeregisterTriggers(IRSRuntimeEntity inEntity, IEnumerable<RSTriggerId> inTriggers);
	}

	/// <summary>
	/// Named links from one running entity to others.
	/// </summary>
	public interface IRSRuntimeEntityLinkSet<out T> : IRSEntityLinkSet where T : IRSRuntimeEntity
	{
		new T EntityWithLink(StringSlice inLinkId);
		new IEnumerable<T> EntitiesWithLink(StringSlice inLinkId);
	}

	/// <summary>
	/// State that a component or entity persists beyond its [RSPersistField] fields.
	/// </summary>
	public interface IRSCustomPersistData : ISerializedObject, ISerializedVersion, ICopyCloneable<IRSCustomPersistData>
	{
	}

	/// <summary>
	/// A component or entity with custom persisted state.
	/// </summary>
	public interface IRSCustomPersistDataProvider
	{
		void GetCustomPersistData(ref IRSCustomPersistData ioObject, int inFlags);
		void RestoreCustomPersistData(IRSCustomPersistData inObject, int inFlags, IScriptContext inContext);
	}

	/// <summary>
	/// A component told around its entity being persisted and restored.
	/// </summary>
	public interface IRSPersistListener
	{
		void OnPrePersist();
		void OnPostPersist();
		void OnPreRestore(IScriptContext inContext);
		void OnPostRestore(IScriptContext inContext);
	}
}
