/*
 * Modes for how Impact triggers use contacts and whether rolling or sliding applies.
 */
namespace Impact.Triggers
{
	public enum ImpactTriggerContactMode
	{
		Single = 0,
		SingleAverage = 1,
		Multiple = 2
	}

	public enum RollMode
	{
		Normal = 0,
		None = 1
	}

	public enum SlideMode
	{
		Normal = 0,
		None = 1
	}
}
