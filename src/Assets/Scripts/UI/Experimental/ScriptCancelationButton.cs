/*
 * When the required Button is clicked, calls CancelScripts on the RobotManager's script manager;
 * if no RobotManager singleton exists at that moment, the click does nothing.
 */
using BeauUtil;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    /// <summary>
    /// Button shown while leaving live mode: ends the robot scripts at once instead of waiting for them to quit.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class ScriptCancelationButton : MonoBehaviour
    {
        private void Awake()
        {
            GetComponent<Button>().onClick.AddListener(CancelScripts);
        }

        private void CancelScripts()
        {
            if (Singleton<RobotManager>.Exists)
                Singleton<RobotManager>.I.scriptManager.CancelScripts();
        }
    }
}
