/*
 * Base for input sources that read buttons and axes by integer code, with a shared dead-zone
 * mapping for axis values.
 */
using UnityEngine;
using BeauUtil;
using UnityEngine.Scripting;

namespace Lorbetor
{
    public abstract class InputDevice : MonoBehaviour
    {
        public const float InnerDeadZone = 0.25f;
        public const float OuterDeadZone = 0.1f;

        protected const float k_PID4 = (Mathf.PI / 4f);
        protected const float k_OneMinusInnerDZ = (1 - InnerDeadZone); // = 0.75
        protected const float k_OneMinuOuterDZ = (1 - OuterDeadZone); // = 0.9
        public abstract bool Get(int inCode);
        public abstract float GetAxis(int inCode);
        public float GetAxisWithDeadZone(int inCode)
        {
            return ApplyDeadZone(GetAxis(inCode));
        }

        public static float ApplyDeadZone(float axisValue)
        {
            float axisValueMag = Mathf.Abs(axisValue);
            if (axisValueMag < InnerDeadZone)
            {
                return 0;
            }

            // Below a magnitude of 0.25 the axis reads zero. Above it, the value is rescaled so
            // that 0.9 already gives full output, and the sign is kept. Example: 0.5 gives (0.5 /
            // 0.9 − 0.25) / 0.75 ≈ 0.407.
            return Mathf.Sign(axisValue) * ((Mathf.Min(axisValueMag / k_OneMinuOuterDZ, 1) - InnerDeadZone) / k_OneMinusInnerDZ);
        }
    }
}
