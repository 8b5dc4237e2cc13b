/*
 * Makes one button broadcast the play-intro command on the root messenger. The click listener is
 * added once in Awake.
 */
using BeauCast;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor {
    public class PlayLevelUI : MonoBehaviour {
        #region Inspector

        [SerializeField] private Button m_PlayButton = null;

        #endregion // Inspector

        private void Awake() {
            m_PlayButton.onClick.AddListener(OnPlayClicked);
        }

        private void OnPlayClicked() {
            Messenger.Root.Broadcast(ChallengeManager.Message.Cmd_PlayIntro);
        }
    }
}
