// Replacement of RuleScript's RSEnvironment, written from how Lorbetor calls it.
using System.Collections;
using System.Collections.Generic;
using RuleScript.Data;
using RuleScript.Metadata;

namespace RuleScript.Runtime
{
	/// <summary>
	/// The running rule environment of a scene: the library, the entities, the tables and the logger.
	/// It is the script context that queries and actions receive, and it dispatches broadcast triggers.
	/// </summary>
	public sealed class RSEnvironment : IScriptContext
	{
		private RSLibrary m_Library;
		private IRSRuntimeEntityMgr m_Entities;
		private IRSRuleTableMgr m_Tables;
		private IRSDebugLogger m_Logger;

		private readonly Stack<List<IRSRuntimeEntity>> m_EntityListPool = new Stack<List<IRSRuntimeEntity>>();
		private readonly Stack<List<IEnumerator>> m_RoutineListPool = new Stack<List<IEnumerator>>();

		public RSEnvironment(RSLibrary inLibrary, IRSRuntimeEntityMgr inEntities, IRSRuleTableMgr inTables, IRSDebugLogger inLogger)
		{
			m_Library = inLibrary;
			m_Entities = inEntities;
			m_Tables = inTables;
			m_Logger = inLogger;

			if (m_Entities != null)
				m_Entities.Context = this;
		}

		public RSLibrary Library { get { return m_Library; } }
		public IRSRuntimeEntityMgr Entities { get { return m_Entities; } }
		public IRSRuleTableMgr Tables { get { return m_Tables; } }
		public IRSDebugLogger Logger { get { return m_Logger; } }

		/// <summary>
		/// Fills the pools of scratch lists used while rules run.
		/// </summary>
		public void PrewarmPools(int inEntityListCount, int inRoutineListCount)
		{
			while (m_EntityListPool.Count < inEntityListCount)
				m_EntityListPool.Push(new List<IRSRuntimeEntity>(8));
			while (m_RoutineListPool.Count < inRoutineListCount)
				m_RoutineListPool.Push(new List<IEnumerator>(4));
		}

		/// <summary>
		/// Fires a trigger on every entity whose rule table listens to it.
		/// </summary>
		public void Broadcast(RSTriggerId inTriggerId, object inArgument = null, bool inbForce = false)
		{
			if (m_Entities == null || inTriggerId == RSTriggerId.Null)
				return;

			List<IRSRuntimeEntity> listeners = AllocEntityList();
			try
			{
				foreach (var entity in m_Entities.EntitiesForTrigger(inTriggerId))
					listeners.Add(entity);

				for (int i = 0; i < listeners.Count; i++)
				{
					RSRuntimeRuleTable table = listeners[i].RuleTable;
					if (table != null)
						table.Evaluate(inTriggerId, inArgument, inbForce);
				}
			}
			finally
			{
				FreeEntityList(listeners);
			}
		}

		/// <summary>
		/// Stops the environment: its entities' triggers no longer run rules.
		/// </summary>
		public void Destroy()
		{
			if (m_Entities != null && m_Entities.Context == this)
				m_Entities.Context = null;

			m_Entities = null;
			m_Tables = null;
			m_Library = null;
			m_Logger = null;
			m_EntityListPool.Clear();
			m_RoutineListPool.Clear();
		}

		#region Pools

		internal List<IRSRuntimeEntity> AllocEntityList()
		{
			return m_EntityListPool.Count > 0 ? m_EntityListPool.Pop() : new List<IRSRuntimeEntity>(8);
		}

		internal void FreeEntityList(List<IRSRuntimeEntity> inList)
		{
			inList.Clear();
			m_EntityListPool.Push(inList);
		}

		internal List<IEnumerator> AllocRoutineList()
		{
			return m_RoutineListPool.Count > 0 ? m_RoutineListPool.Pop() : new List<IEnumerator>(4);
		}

		internal void FreeRoutineList(List<IEnumerator> inList)
		{
			inList.Clear();
			m_RoutineListPool.Push(inList);
		}

		#endregion // Pools
	}
}
