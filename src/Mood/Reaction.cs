/*
 * Lists four reactions: saying stop, sweating, entering shutdown mode and waking up.
 */
namespace Lorbetor.Humans.HumanTypes.Mood {

    public enum Reaction {
        SayStop,
        Sweat,
        ShutdownMode,
        WakeUp
    }
}
