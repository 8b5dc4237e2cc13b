/*
 * Enums shared by the hand input code: input codes, pad directions, hands and VR platforms.
 */
namespace Lorbetor
{
    /// <summary>
    /// Input codes of a hand transmitter.
    /// </summary>
    public enum HandInputCode
    {
        /// <summary>
        /// The explicit values matter because HandInputDevice casts plain ints to these codes in
        /// Get and GetAxis.
        /// </summary>
        None = 0,
        Up = 1,
        Down = 2,
        Left = 3,
        Right = 4,
        Trigger = 5,
        Button1 = 6,
        Button2 = 7,
        MenuButton = 8
    }

    /// <summary>
    /// Direction pressed on a track pad or joystick.
    /// </summary>
    public enum TrackPadDir
    {
        None,
        Up,
        Down,
        Left,
        Right
    }

    /// <summary>
    /// Which hand something is for. Left and Right index a rig's pair of hands.
    /// </summary>
    public enum Handedness
    {
        Left = 0,
        Right = 1,
        Both = 2,
        Unassigned = 3,
        Default = 4,

        /// <summary>
        /// An alias with the same value as Both, so either name compares equal.
        /// </summary>
        BOTH = Both
    }

    /// <summary>
    /// VR runtime a hand input device is made for.
    /// </summary>
    public enum VRPlatform
    {
        Any,
        SteamVR,
        Oculus
    }
}
