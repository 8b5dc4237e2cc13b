/*
 * Lists the leg animation states, with None as the default zero value.
 */
namespace Lorbetor.Humans.HumanTypes
{
    public enum LegAnimationKey
    {
        None,
        Stand,
        Adjust,
        Walk,
        Sit,
        Retreat,
        Dance,
        Run,
        Shutdown,
        Limp
    }
}
