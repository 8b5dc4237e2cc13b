/*
 * Shows a green-screen root and loads a turntable preview of the current build robot while the
 * greenScreen setting is on. Awake subscribes to the setting and applies its current value at
 * once, and OnDestroy unsubscribes.
 */
using System;
using UnityEngine;

namespace Lorbetor
{
    public class GreenScreenUI : MonoBehaviour
    {
        [SerializeField] private GameObject root;
        [SerializeField] private Turntable turntable;

        private BeauRoutine.Routine m_LoadRoutine;

        private void Awake()
        {
            BoolProperty prop = GameSettings.properties.greenScreen;
            prop.OnValueChanged += OnToggle;
            OnToggle(prop.Value);
        }

        private void OnDestroy()
        {
            GameSettings.properties.greenScreen.OnValueChanged -= OnToggle;
        }

        private void OnToggle(bool isOn)
        {
            root.SetActive(isOn);
            if (isOn)
            {
                Robot robot = RobotManager.I.buildRobot;
                // Loads only if the turntable is empty and a build robot exists.
                if (!turntable.loaded && robot != null)
                {
                    RobotData robotData = robot.GetData(Playspace.activeBuildZone?.transform);
                    // Replace cancels any earlier load, and the routine is owned by this
                    // component.
                    m_LoadRoutine.Replace(this, turntable.LoadPreview(robotData));
                }
            }
            else
            {
                // A pending load is stopped before clearing, so it cannot fill the turntable after
                // the screen turns off.
                m_LoadRoutine.Stop();
                turntable.Clear();
            }
        }
    }
}
