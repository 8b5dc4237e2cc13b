/*
 * Lists hand interaction states, numbered 0 to 3 from none to held.
 */
namespace Lorbetor {
	/// <summary>
	/// State of the interaction between a hand and what it hovers.
	/// </summary>
	public enum InteractableState {
		None = 0,
		Hover,
		Down,
		Held,
	}
}
