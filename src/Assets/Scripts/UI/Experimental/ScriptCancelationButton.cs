using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    /// <summary>
    /// Shown while live mode waits on the robots' scripts to finish: clicking it cancels the scripts.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class ScriptCancelationButton : MonoBehaviour
    {
        [SerializeField] private Button m_Button = null;

        private void Awake()
        {
            if (!m_Button)
                m_Button = GetComponent<Button>();
            m_Button.onClick.AddListener(OnClick);
        }

        private void OnClick()
        {
            if (RobotManager.Exists)
                RobotManager.I.scriptManager.CancelScripts();
        }
    }
}
