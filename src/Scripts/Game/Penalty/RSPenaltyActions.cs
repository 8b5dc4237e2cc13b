/*
 * RuleScript action that lets scripts trigger a global penalty by forwarding it to whichever
 * penalty manager answers UseManager on the root messenger.
 */
using BeauCast;
using RuleScript;

namespace Lorbetor.Penalty
{
	public static class RSPenaltyActions
	{
		[RSAction("SceneSpecificPenalty:InvokeGlobal", Name = "Lorbetor/Penalty/InvokeGlobalPenalty", Description = "Call when a penalty is triggered.")]
		public static void Invoke([RSParameter(Description = "The penalty to trigger")] GlobalPenalty penalty,
			[RSParameter(Description = "How bad was this action from 0 to 1", Name = "Magnitude")] float
				magnitude)
		{
			Messenger.Root.Broadcast(PenaltyManager.Message.UseManager, a => a.InvokePenalty(penalty, magnitude));
		}
	}
}
