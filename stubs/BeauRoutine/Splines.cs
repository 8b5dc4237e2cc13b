// Replacement of BeauRoutine's Splines namespace, which Lorbetor imports and uses nothing from.
namespace BeauRoutine.Splines
{
	/// <summary>
	/// Holds the namespace (a namespace with no type does not exist for the compiler).
	/// </summary>
	static internal class SplinesNamespace
	{
	}
}
