/*
 * Exposes a rule-table action that passes this entity's penalty id and magnitude to whichever
 * penalty manager answers the UseManager broadcast on the root messenger.
 */
using BeauCast;
using Lorbetor.Scripting;
using RuleScript;
using UnityEngine;

namespace Lorbetor.Penalty
{
	/// <summary>
	/// A penalty that belongs to one scene, on a scripted entity: its rule table invokes it.
	/// </summary>
	[RSComponent("scene-specific-penalty")]
	public class SceneSpecificPenalty : RSComponent
	{
		[SerializeField] private PenaltyData m_Data;

		public PenaltyData data { get { return m_Data; } }

		[RSAction("SceneSpecificPenalty:Invoke", Name = "Lorbetor/Penalty/Invoke", Description = "Invokes this penalty")]
		public void Invoke([RSParameter(Description = "How bad was this action from 0 to 1", Name = "Magnitude")] float magnitude)
		{
			// The data is copied to a local, so the callback uses the data held at the moment of
			// the call.
			PenaltyData penalty = m_Data;
			Messenger.Root.Broadcast(PenaltyManager.Message.UseManager, (manager) => manager.InvokePenalty(penalty.id, magnitude));
		}
	}
}
