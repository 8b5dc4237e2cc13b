/*
 * Maps controller axis names onto hand transmitter input codes; each member takes its code's
 * value, so the two enums convert by a plain cast either way.
 */
namespace Lorbetor {
    /// <summary>
    /// Input layout of a hand transmitter's controller.
    /// </summary>
    static public class TransmitterController {
        /// <summary>
        /// Controller axes, as input codes of a hand transmitter.
        /// </summary>
        public enum Axis {
            LeftJoystickUp = HandInputCode.Up,
            LeftJoystickDown = HandInputCode.Down,
            LeftJoystickLeft = HandInputCode.Left,
            LeftJoystickRight = HandInputCode.Right,
            TriggerR = HandInputCode.Trigger,
            LeftMenu = HandInputCode.MenuButton
        }
    }
}
