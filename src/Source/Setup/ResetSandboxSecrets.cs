/*
 * After confirmation, clears sandbox script-system state for each configured scene GUID, resets
 * sandbox progression and loads the main menu. With no confirm panel, nothing happens.
 */
using BeauUtil;
using I2.Loc;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Lorbetor {
    public class ResetSandboxSecrets : MonoBehaviour {
        [SerializeField] private LocalizedString m_Message;
        [SerializeField] private string[] m_SandboxSceneGuids = null;

        public void ShowResetConfirmation() {
            ConfirmPanel panel = ConfirmPanelGetter.current;
            if (panel != null) {
                panel.Open((inConfirmed) => {
                    if (inConfirmed) {
                        Scene activeScene = SceneManager.GetActiveScene();
                        // When the active scene's name contains "MainMenu", each GUID's persisted
                        // data is deleted at once. Elsewhere, each GUID is passed to
                        // AddRSSystemToReset instead.
                        if (activeScene.name.Contains("MainMenu")) {
                            foreach (string guid in m_SandboxSceneGuids) {
                                Scripting.RSSystem.DeletePersistData(guid);
                            }
                        } else {
                            foreach (string guid in m_SandboxSceneGuids) {
                                Scripting.RSSystem.AddRSSystemToReset(guid);
                            }
                        }
                        ProgressionManager.ResetSandbox();
                        Singleton<SceneLoader>.I.LoadMainMenu();
                    }
                }, m_Message);
            }
        }
    }
}
