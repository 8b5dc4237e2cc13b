/*
 * Material contract: tag mask, preloading, and interaction results written into a caller-supplied
 * array.
 */
using Impact.Interactions;

namespace Impact.Materials
{
	public interface IImpactMaterial
	{
		ImpactTagMask MaterialTagsMask { get; }
		int GetInteractionResultsNonAlloc<T>(T data, IInteractionResult[] results) where T : IInteractionData;
		void Preload();
	}
}
