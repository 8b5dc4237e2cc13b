/*
 * Maps transmitter ids to their category and hand color, and packs a transmitter and an input code
 * into one signal id. The hand checks and the color math rely on the Left and Right ids forming
 * one unbroken range, Left1 through Right5.
 */
namespace Lorbetor {
    /// <summary>
    /// Helpers for transmitter ids, categories and colors.
    /// </summary>
    static public class TransmitterUtil {
        /// <summary>
        /// Returns the category the given transmitter belongs to.
        /// </summary>
        static public TransmitterCategory GetCategoryForID(TransmitterID inID) {
            // The Left range is tested before the Right one, and the switch only sees ids outside
            // both ranges.
            if (inID >= TransmitterID.Left1 && inID <= TransmitterID.Left5)
                return TransmitterCategory.Left;
            if (inID >= TransmitterID.Right1 && inID <= TransmitterID.Right5)
                return TransmitterCategory.Right;

            switch (inID) {
                // Keyboard and Custom share the Keyboard category; any id not named here falls to
                // Unknown.
                case TransmitterID.Keyboard:
                case TransmitterID.Custom:
                    return TransmitterCategory.Keyboard;
                case TransmitterID.MouseSignal:
                    return TransmitterCategory.Mouse;
                default:
                    return TransmitterCategory.Unknown;
            }
        }

        /// <summary>
        /// Returns if the given transmitter is held in a hand.
        /// </summary>
        static public bool IsHandID(TransmitterID inID) {
            return inID >= TransmitterID.Left1 && inID <= TransmitterID.Right5;
        }

        /// <summary>
        /// Returns if the given category is a hand category.
        /// </summary>
        static public bool IsHandCategory(TransmitterCategory inCategory) {
            // Hand is accepted here even though GetCategoryForID never returns it.
            return inCategory == TransmitterCategory.Left || inCategory == TransmitterCategory.Right || inCategory == TransmitterCategory.Hand;
        }

        /// <summary>
        /// Returns the color of the given hand transmitter.
        /// </summary>
        static public TransmitterColor GetColorForID(TransmitterID inID) {
            // The color is the id's offset from Left1, so Left1 gives color 0. A non-hand id gives
            // the default color and does not throw.
            return IsHandID(inID) ? (TransmitterColor) (inID - TransmitterID.Left1) : default(TransmitterColor);
        }

        /// <summary>
        /// Returns the hand transmitter with the given color.
        /// </summary>
        static public TransmitterID GetIDForColor(TransmitterColor inColor) {
            // This is the inverse of GetColorForID for hand ids. It does no range check, so any
            // color value is turned into an id.
            return (TransmitterID) ((int) TransmitterID.Left1 + (int) inColor);
        }


        /// <summary>
        /// Returns the id of a signal source: an input code on a transmitter.
        /// Equal to the hash code of a SignalData with the same transmitter and input code.
        /// </summary>
        static public int GetSignalID(TransmitterID inID, int inInputCode) {
            // The transmitter fills the top 8 bits and the input code is masked to its low 24
            // bits; for example, id 3 and code 0x41 give 0x03000041. Higher bits of the code are
            // dropped, so two codes that differ only there give the same id.
            return ((int) inID << 24) | (inInputCode & 0xFFFFFF);
        }
    }
}
