/*
 * Interaction contracts: an interaction turns data into a result that is processed against an
 * object, and continuous results also tick in FixedUpdate and can be kept alive by a newer result.
 */
using System;
using Impact.Objects;

namespace Impact.Interactions
{
	public interface IContinuousInteractionResult : IInteractionResult, IDisposable
	{
		long Key { get; set; }
		bool IsAlive { get; }
		void FixedUpdate();
		void KeepAlive(IInteractionResult newResult);
	}

	public interface IImpactInteraction
	{
		IInteractionResult GetInteractionResult<T>(T interactionData) where T : IInteractionData;
		void Preload();
	}

	public interface IInteractionResult : IDisposable
	{
		bool IsValid { get; }
		void Process(IImpactObject parent);
	}

	public enum InteractionIntervalType
	{
		Time = 0,
		Distance = 1
	}
}
