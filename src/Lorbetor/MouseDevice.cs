/*
 * Maps mouse input codes to Unity's mouse axes and buttons. Get reports the movement direction or
 * whether a button is held. GetAxis scales movement into [0, 1] and returns buttons as 0 or 1.
 */
using UnityEngine;

namespace Lorbetor
{
    public class MouseDevice : InputDevice
    {
        /// <summary>
        /// Divisor for raw mouse deltas: a Mouse Y of 25 gives a MoveUp axis of 0.5, and 50 or more
        /// clamps to 1.
        /// </summary>
        private const float k_Sensitivity = 50;

        public override bool Get(int inCode)
        {
            switch ((MouseInputCode) inCode)
            {
                // Any nonzero movement in the direction counts, however small.
                case MouseInputCode.MoveUp: return Input.GetAxis("Mouse Y") > 0;
                case MouseInputCode.MoveDown: return Input.GetAxis("Mouse Y") < 0;
                case MouseInputCode.MoveLeft: return Input.GetAxis("Mouse X") < 0;
                case MouseInputCode.MoveRight: return Input.GetAxis("Mouse X") > 0;
                case MouseInputCode.LMB: return Input.GetMouseButton(0);
                case MouseInputCode.RMB: return Input.GetMouseButton(1);
                case MouseInputCode.MMB: return Input.GetMouseButton(2);
                default: return false;
            }
        }

        public override float GetAxis(int inCode)
        {
            switch ((MouseInputCode)inCode)
            {
                case MouseInputCode.MoveUp: return Mathf.Clamp(Input.GetAxis("Mouse Y") / k_Sensitivity, 0, 1);
                // Negating before the clamp keeps both directions non-negative. Moving down
                // registers on MoveDown while MoveUp clamps to 0.
                case MouseInputCode.MoveDown: return Mathf.Clamp(-Input.GetAxis("Mouse Y") / k_Sensitivity, 0, 1);
                case MouseInputCode.MoveLeft: return Mathf.Clamp(-Input.GetAxis("Mouse X") / k_Sensitivity, 0, 1);
                case MouseInputCode.MoveRight: return Mathf.Clamp(Input.GetAxis("Mouse X") / k_Sensitivity, 0, 1);
                case MouseInputCode.LMB: return Input.GetMouseButton(0) ? 1 : 0;
                case MouseInputCode.RMB: return Input.GetMouseButton(1) ? 1 : 0;
                case MouseInputCode.MMB: return Input.GetMouseButton(2) ? 1 : 0;
                default: return 0;
            }
        }
    }
}
