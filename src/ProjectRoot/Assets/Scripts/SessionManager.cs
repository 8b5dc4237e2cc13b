namespace Lorbetor {
    /// <summary>
    /// Runs one session at a time: a transition ends the current session, then begins the next.
    /// </summary>
    public class SessionManager {
        private ISession m_Current;

        /// <summary>
        /// The session running, if any.
        /// </summary>
        public ISession current {
            get { return m_Current; }
        }

        /// <summary>
        /// Ends the current session and begins the given one (none if null).
        /// A session may transition again while it begins.
        /// </summary>
        public void Transition(ISession inNext) {
            ISession previous = m_Current;
            m_Current = null;
            if (previous != null) {
                previous.EndSession();
            }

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
