namespace Lorbetor {
    /// <summary>
    /// Identifies a transmitter.
    /// The first ten are hand transmitters (five per hand), one per transmitter color.
    /// </summary>
    public enum TransmitterID : byte {
        Left1 = 0,
        Left2 = 1,
        Left3 = 2,
        Left4 = 3,
        Left5 = 4,
        Right1 = 5,
        Right2 = 6,
        Right3 = 7,
        Right4 = 8,
        Right5 = 9,

        Keyboard = 10,
        MouseSignal = 11,
        Custom = 12,

        Count = 13,

        Invalid = 254,
        Null = 255,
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
