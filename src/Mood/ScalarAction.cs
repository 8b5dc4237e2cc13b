/*
 * Lists the scalar actions: bump, face touch, grab hold and witnessing a knockout.
 */
namespace Lorbetor.Humans.HumanTypes.Mood {

    public enum ScalarAction {
        Bump,
        FaceTouch,
        GrabHold,
        WitnessKnockout
    }
}
