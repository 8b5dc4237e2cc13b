/*
 * Keeps an on flag for a controller part that is true exactly while its robot is not frozen.
 */
using UnityEngine;

namespace Lorbetor
{
    public class Microcontroller : Part
    {
        public bool isOn { get; set; }

        void Awake()
        {
            onRobotFrozenChanged += OnRobotFrozenChanged;
        }

        void OnRobotFrozenChanged(bool inFrozen)
        {
            isOn = !inFrozen;
        }
    }
}
