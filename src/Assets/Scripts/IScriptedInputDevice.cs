/*
 * Declares a scripted input device that is queried by integer control code. Any with no code
 * checks every control, and the calls that take a code read one control as an active flag, a
 * pressed flag or a float value.
 */
using UnityEngine;

namespace robocode {
    public interface IScriptedInputDevice {

        /// <summary>
        /// Returns if any control on the device is active.
        /// </summary>
        bool Any();

        /// <summary>
        /// Returns if any control with the given code is active.
        /// </summary>
        bool Any(int inCode);

        /// <summary>
        /// Returns the value of the control with the given code.
        /// </summary>
        float GetValue(int inCode);

        /// <summary>
        /// Returns if the control with the given code is pressed.
        /// </summary>
        bool Get(int inCode);

    }
}
