// Replacement of RuleScript's trigger extensions on entities, written from how Lorbetor calls it.
using System.Collections.Generic;
using RuleScript.Data;

namespace RuleScript.Runtime
{
	static public class RSRuntimeExtensions
	{
		/// <summary>
		/// Fires a trigger on the entity: the rules of its own table that listen to it run.
		/// A locked entity ignores triggers unless forced.
		/// </summary>
		static public void Trigger(this IRSRuntimeEntity inEntity, RSTriggerId inTriggerId, object inArgument = null, bool inbForce = false)
		{
			if (inEntity == null || inTriggerId == RSTriggerId.Null)
				return;

			RSRuntimeRuleTable table = inEntity.RuleTable;
			if (table != null)
				table.Evaluate(inTriggerId, inArgument, inbForce);
		}

		/// <summary>
		/// Returns if the entity's rule table has rules for the given trigger.
		/// </summary>
		static public bool IsListeningForTrigger(this IRSRuntimeEntity inEntity, RSTriggerId inTriggerId)
		{
			if (inEntity == null)
				return false;

			RSRuntimeRuleTable table = inEntity.RuleTable;
			return table != null && table.IsListening(inTriggerId);
		}

		/// <summary>
		/// Fires a trigger on every entity of the entity's scene whose rule table listens to it.
		/// </summary>
		static public void Broadcast(this IRSRuntimeEntity inEntity, RSTriggerId inTriggerId, object inArgument = null, bool inbForce = false)
		{
			if (inEntity == null || inTriggerId == RSTriggerId.Null)
				return;

			IRSRuntimeEntityMgr manager = inEntity.Manager;
			if (manager == null)
				return;

			RSEnvironment environment = manager.Context as RSEnvironment;
			if (environment != null)
			{
				environment.Broadcast(inTriggerId, inArgument, inbForce);
				return;
			}

			List<IRSRuntimeEntity> listeners = new List<IRSRuntimeEntity>(manager.EntitiesForTrigger(inTriggerId));
			foreach (var listener in listeners)
			{
				RSRuntimeRuleTable table = listener.RuleTable;
				if (table != null)
					table.Evaluate(inTriggerId, inArgument, inbForce);
			}
		}
	}
}
