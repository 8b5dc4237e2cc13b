/*
 * Turns each VR tool audio event into an id by hashing "Play_" followed by its member name, so
 * PartClone_Start becomes the hash of Play_PartClone_Start and renaming a member changes its id.
 */
namespace Lorbetor.Settings {
    /// <summary>
    /// Audio events of the VR tools.
    /// </summary>
    public enum AudioIds {
        PartClone_Start,
        UI_Freeze_Lock,
        UI_Freeze_Unlock
    }

    static public class AudioIdsExt {
        /// <summary>
        /// Returns the event id of the given audio event.
        /// </summary>
        static public int Id(this AudioIds inId) {
            return AudioHash.Of("Play_" + inId.ToString());
        }
    }
}
