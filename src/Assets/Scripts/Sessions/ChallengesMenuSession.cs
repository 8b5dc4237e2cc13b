/*
 * Session that opens the challenge-select UI when it begins and deactivates the UI GameObjects
 * when it ends; aborting does nothing.
 */
namespace Lorbetor {
    public sealed class ChallengesMenuSession : ISession {
        private ChallengesUI m_DesktopUI;
        private ChallengesUI m_VRUI;

        public ChallengesMenuSession(ChallengesUI inDesktopUI, ChallengesUI inVRUI) {
            m_DesktopUI = inDesktopUI;
            m_VRUI = inVRUI;
        }

        void ISession.BeginSession() {
            // The desktop UI is optional and is skipped when it is missing or destroyed; the VR UI
            // is always opened.
            if (m_DesktopUI) {
                m_DesktopUI.Open();
            }
            m_VRUI.Open();
        }

        void ISession.EndSession() {
            if (m_DesktopUI) {
                m_DesktopUI.gameObject.SetActive(false);
            }
            m_VRUI.gameObject.SetActive(false);
        }

        void ISession.AbortSession() { }
    }
}
