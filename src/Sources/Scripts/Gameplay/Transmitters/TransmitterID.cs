/*
 * Numbers the transmitters, their input categories and the hand transmitter colors, all stored as
 * bytes. Count marks the end of the real ids, so a loop from Left1 up to Count visits ids 1 to 13,
 * while Invalid reports that no id was found.
 */
namespace Lorbetor {
    /// <summary>
    /// Identifies a transmitter.
    /// Ids 1 to 10 are hand transmitters (five per hand), one per transmitter color.
    /// </summary>
    public enum TransmitterID : byte {
        Null = 0,

        Left1 = 1,
        Left2 = 2,
        Left3 = 3,
        Left4 = 4,
        Left5 = 5,
        Right1 = 6,
        Right2 = 7,
        Right3 = 8,
        Right4 = 9,
        Right5 = 10,

        Keyboard = 11,
        MouseSignal = 12,
        Custom = 13,

        Count = 14,

        Invalid = 255,
        /// <summary>
        /// None is Null under another name, with the same value 0.
        /// </summary>
        None = Null
    }

    /// <summary>
    /// Kind of input a transmitter is driven by.
    /// </summary>
    public enum TransmitterCategory : byte {
        Unknown = 0,
        Left = 1,
        Right = 2,
        Keyboard = 3,
        Mouse = 4,
        Hand = 5,

        LeftHand = Left,
        RightHand = Right
    }

    /// <summary>
    /// Color of a hand transmitter.
    /// </summary>
    public enum TransmitterColor : byte {
        Red = 0,
        Orange = 1,
        Yellow = 2,
        Green = 3,
        Teal = 4,
        Blue = 5,
        Purple = 6,
        Pink = 7,
        White = 8,
        Black = 9
    }
}
