/*
 * Results-screen session: it reads the earlier high score when it is built, opens the results UI
 * with that score, then picks music by challenge type. Closing the UI fires OnClose for whoever
 * created the session.
 */
using BeauCast;
using BeauUtil;
using Lorbetor.Progression;
using UnityEngine;
using UnityEngine.Events;

namespace Lorbetor {
    public sealed class ResultsSession : ISession {
        public UnityEvent OnClose = new UnityEvent();
        private ObjectiveResults m_Results;
        private Campaign m_Campaign;
        private ChallengeMetadata m_Challenge;
        private int previousScore;

        public ResultsSession(ObjectiveResults inResults, Campaign campaign, ChallengeMetadata challenge) {
            m_Results = inResults;
            m_Campaign = campaign;
            m_Challenge = challenge;

            // Read in the constructor, before the caller saves the new results, so this is the
            // high score from earlier runs. It is 0 without a campaign or without saved progress.
            previousScore = campaign != null && Singleton<ProgressionManager>.I.data.GetChallenge(campaign.id, challenge.id, out ChallengeProgressData data) ? data.highScore : 0;
        }

        void ISession.BeginSession() {
            PlayerManager.activePlayer.playerUI.resultsUI?.Open(m_Results, m_Campaign, m_Challenge, previousScore);

            // Sandbox runs skip the results pause: the music stops and the main menu loads right
            // away.
            if (m_Challenge.challengeTag != ChallengeTag.Sandbox) {
                Messenger.Root.Broadcast(MusicManager.Message.Cmd_PlayOutro);
            } else {
                Messenger.Root.Broadcast(MusicManager.Message.Cmd_StopMusic);
                Messenger.Root.Broadcast(ChallengeManager.Message.Cmd_LoadMainMenu);
            }
        }

        void ISession.EndSession() {
            PlayerManager.activePlayer.playerUI.resultsUI?.Close();
            OnClose.Invoke();
        }

        void ISession.AbortSession() {

        }
    }
}
