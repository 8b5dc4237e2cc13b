/*
 * Names the two discrete actions, drop and grab.
 */
namespace Lorbetor.Humans.HumanTypes.Mood
{

    public enum DiscreteAction
    {
        Drop,
        Grab
    }
}
