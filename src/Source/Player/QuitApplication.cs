/*
 * Opens the current confirm panel with the localized message and quits the application only if the
 * player confirms. With no panel, it logs and returns.
 */
using UnityEngine;
using I2.Loc;

namespace Lorbetor {
    public class QuitApplication : MonoBehaviour {
        [SerializeField] private LocalizedString m_Message;

        public void Quit() {
            ConfirmPanel panel = ConfirmPanelGetter.current;
            if (panel == null) {
                Debug.Log("[QuitApplication] Current confirm panel is null.");
                return;
            }
            panel.Open(panel.transform.parent, (inConfirmed) => {
                if (inConfirmed) {
                    Application.Quit();
                }
            }, m_Message);
        }
    }
}
