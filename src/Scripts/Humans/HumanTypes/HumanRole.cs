/*
 * Defines a human's role, judge or actor, and the body locations of impact meters.
 */
namespace Lorbetor.Humans.HumanTypes
{

    public enum HumanRole
    {
        Judge,
        Actor
    }

    public enum ImpactMeterLocation
    {
        Head,
        Hand,
        Spine,
        Feet
    }

}
