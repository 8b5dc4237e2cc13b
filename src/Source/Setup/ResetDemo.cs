/*
 * Asks the current confirm panel to confirm the message, and calls SceneLoader.ResetApp only if
 * the player confirms. With no panel, nothing happens.
 */
using UnityEngine;

namespace Lorbetor {
    public class ResetDemo : MonoBehaviour {
        [SerializeField] private string m_Message = "Reset the demo? This will reset all tutorial progress and settings.";

        public void ResetAll() {
            ConfirmPanel panel = ConfirmPanelGetter.current;
            if (panel != null) {
                panel.Open(panel.transform.parent, (inConfirmed) => {
                    if (inConfirmed) {
                        SceneLoader.ResetApp();
                    }
                }, m_Message);
            }
        }
    }
}
