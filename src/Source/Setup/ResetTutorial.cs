/*
 * After confirmation, resets tutorial progression, turns off robot autosave, then loads the main
 * menu. All three calls run only when the player confirms, and with no confirm panel nothing
 * happens.
 */
using BeauUtil;
using I2.Loc;
using UnityEngine;

namespace Lorbetor {
    public class ResetTutorial : MonoBehaviour {
        [SerializeField] private LocalizedString m_Message;

        public void ShowResetConfirmation() {
            ConfirmPanel panel = ConfirmPanelGetter.current;
            if (panel != null) {
                panel.Open((inConfirmed) => {
                    if (inConfirmed) {
                        ProgressionManager.ResetTutorial();
                        Singleton<RobotManager>.I.SetAutosaveEnabled(false);
                        Singleton<SceneLoader>.I.LoadMainMenu();
                    }
                }, m_Message);
            }
        }
    }
}
