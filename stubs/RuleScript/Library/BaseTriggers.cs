// Replacement of RuleScript's built-in entity triggers, written from how Lorbetor calls it.
using RuleScript.Data;

namespace RuleScript.Library
{
	/// <summary>
	/// Triggers every entity fires about its own lifecycle.
	/// </summary>
	static public class BaseTriggers
	{
		[RSTrigger("entity:initialized", Name = "Entity/On Initialized", Description = "Triggers when the entity has been initialized")]
		static public readonly RSTriggerId Entity_Initialized;

		[RSTrigger("entity:activated", Name = "Entity/On Activated", Description = "Triggers when the entity becomes active")]
		static public readonly RSTriggerId Entity_Activated;

		[RSTrigger("entity:deactivated", Name = "Entity/On Deactivated", Description = "Triggers when the entity becomes inactive")]
		static public readonly RSTriggerId Entity_Deactivated;

		[RSTrigger("entity:active-changed", Name = "Entity/On Active Changed", Description = "Triggers when the entity's active state changes", ParameterType = typeof(bool), ParameterName = "Active")]
		static public readonly RSTriggerId Entity_ActiveChanged;

		[RSTrigger("entity:destroyed", Name = "Entity/On Destroyed", Description = "Triggers when the entity is destroyed")]
		static public readonly RSTriggerId Entity_Destroyed;
	}
}
