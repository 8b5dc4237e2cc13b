/*
 * Reads keys by KeyCode value through HotKeyManager's raw input. If the manager singleton is null,
 * it falls back to Unity's Input.GetKey.
 */
using UnityEngine;
using BeauUtil;

namespace Lorbetor
{
    public class KeyboardDevice : InputDevice
    {
        public override bool Get(int inCode)
        {
            return Singleton<HotKeyManager>.I?.GetRawInput((KeyCode) inCode) ?? Input.GetKey((KeyCode) inCode);
        }

        public override float GetAxis(int inCode)
        {
            return Singleton<HotKeyManager>.I?.GetRawInput((KeyCode) inCode) ?? Input.GetKey((KeyCode) inCode) ? 1 : 0;
        }
    }
}
