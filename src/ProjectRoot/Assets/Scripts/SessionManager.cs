/*
 * Keeps the single running session and swaps it through Transition, which ends the old session
 * before beginning the new one. AbortSession instead drops the current session through its abort
 * path.
 */
namespace Lorbetor {
    /// <summary>
    /// Runs one session at a time: a transition ends the current session, then begins the next.
    /// </summary>
    public class SessionManager {
        private ISession m_Current;
        private bool m_Ending;

        /// <summary>
        /// The session running, if any.
        /// </summary>
        public ISession current {
            get { return m_Current; }
        }

        /// <summary>
        /// Ends the current session and begins the given one (none if null).
        /// A session may transition again while it begins; a transition asked for while a session ends
        /// (a tutorial's abort that plays the challenge) gives way to the one ending it.
        /// </summary>
        public void Transition(ISession inNext) {
            // True only while a previous session's EndSession runs. A transition asked from inside
            // it is dropped, and the outer transition's session begins instead.
            if (m_Ending) {
                return;
            }
            ISession previous = m_Current;
            // Cleared before EndSession, so current is null while a session ends.
            m_Current = null;
            if (previous != null) {
                m_Ending = true;
                previous.EndSession();
                m_Ending = false;
            }

            // Set before BeginSession, so a Transition made from BeginSession sees this session as
            // current and ends it.
            m_Current = inNext;
            if (inNext != null) {
                inNext.BeginSession();
            }
        }

        /// <summary>
        /// Aborts the current session without ending it normally.
        /// </summary>
        public void AbortSession() {
            ISession previous = m_Current;
            m_Current = null;
            if (previous != null) {
                previous.AbortSession();
            }
        }
    }
}
