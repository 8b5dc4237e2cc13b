/*
 * Moves and turns this transform as a free-flying camera, using real time between frames so
 * movement ignores Time.timeScale.
 */
using UnityEngine;
using BeauUtil;

namespace Lorbetor
{

    public class VRFallbackCamera : MonoBehaviour
    {

        public float speed = 4;
        public float shiftSpeed = 16;

        float realTime;

        void OnEnable()
        {
            // Resetting the timestamp on enable keeps the first Update after re-enabling from
            // using the whole disabled span as its step.
            realTime = Time.realtimeSinceStartup;
        }

        private void Update()
        {
            float tempTime = Time.realtimeSinceStartup;
            float t = tempTime - realTime;
            realTime = tempTime;

            // Translation runs only when HotKeyManager's check with a null context passes; the
            // mouse rotation below is not gated by it.
            if (HotKeyManager.I.IsContextCurrentAndActive(null))
            {
                // Returning here skips the rotation too while Alt is held.
                if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
                    return;

                float zMove = 0;
                if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow))
                    zMove += 1;
                if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow))
                    zMove -= 1;
                float xMove = 0;
                if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow))
                    xMove += 1;
                if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))
                    xMove -= 1;

                float speedToUse = speed;

                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                {
                    speedToUse = shiftSpeed;
                }

                // Diagonals are not normalized: W+D at speed 4 over 0.02 s gives (0.08, 0, 0.08)
                // local, about 1.41 times the straight distance.
                var move = new Vector3(xMove, 0, zMove) * speedToUse * t;
                transform.position += transform.TransformDirection(move);
            }

            if (Input.GetMouseButton(1))
            {
                float sensitivity = 4;
                // Negating Mouse Y makes upward mouse motion pitch the view up.
                transform.localEulerAngles = transform.localEulerAngles + new Vector3 (-Input.GetAxis("Mouse Y") , Input.GetAxis("Mouse X")) * sensitivity;
            }
        }

    }
}
