/*
 * Lists what a human can stare at, with None as zero.
 */
namespace Lorbetor.Humans.HumanTypes
{
    public enum StareKey
    {
        None,
        Robot,
        LHand,
        RHand,
        Default,
        LegacyCustom,
    }
}
