/*
 * Names four facial moods: happy, neutral, sad and angry.
 */
namespace Lorbetor.Humans.HumanTypes {

    public enum OldVoicedFacialAnimationKey {
        Happy,
        Neutral,
        Sad,
        Angry
    }
}
