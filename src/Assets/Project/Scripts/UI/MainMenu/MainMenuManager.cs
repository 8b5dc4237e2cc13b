/*
 * Waits for SceneLoader's Activated message and keeps the parameter when it is a
 * MainMenuSceneParameter. From it the screen is picked: a non-sandbox challenge opens the
 * challenges menu, anything else opens the main menu. For a repair challenge the repair group is
 * muted first and the repair popup shown afterwards. SceneActivation then passes the kept
 * parameter on. The challenges menu runs as a session in m_Sessions: showing the main menu ends
 * it, and destroying this object aborts it.
 */
using Algebraic;
using BeauCast;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// The main menu scene's receiver: takes the parameter the scene was loaded with and hands it to the menu,
    /// then switches between the main menu and the challenges menu. Coming back from a challenge opens the challenges menu
    /// (and the robot repair popup, if the challenge was a repair).
    /// </summary>
    public class MainMenuManager : MonoBehaviour
    {
        public static class Message
        {
            /// <summary>
            /// Arguments of the robot repair popup: the repair challenge played, and if it was completed.
            /// </summary>
            public struct LorbetorRepairArgs
            {
                public bool m_WasCompleted;
                public ChallengeMetadata m_MetaData;

                public LorbetorRepairArgs(bool inWasCompleted, ChallengeMetadata inMetaData)
                {
                    m_WasCompleted = inWasCompleted;
                    m_MetaData = inMetaData;
                }
            }

            static public readonly MsgType<Option<MainMenuSceneParameter>> SceneActivation = MsgType.Declare<Option<MainMenuSceneParameter>>("MainMenuManager.SceneActivation").Immediate().Force();
            static public readonly MsgType Cmd_ShowMainMenu = MsgType.Declare("MainMenuManager.Cmd_ShowMainMenu").Immediate();
            static public readonly MsgType Cmd_ShowChallenges = MsgType.Declare("MainMenuManager.Cmd_ShowChallenges").Immediate();
            static public readonly MsgType<LorbetorRepairArgs> Cmd_ShowLorbetorRepairPopUp = MsgType.Declare<LorbetorRepairArgs>("MainMenuManager.Cmd_ShowLorbetorRepairPopUp").Immediate().Force();
            static public readonly MsgType Cmd_MuteLorbetorRepairGroup = MsgType.Declare("MainMenuManager.Cmd_MuteLorbetorRepairGroup").Immediate().Force();
        }

        #region Inspector

        [SerializeField] private MainMenuUI m_MainMenuUI = null;
        [SerializeField] private ChallengesUI m_DesktopChallengesUI = null;
        [SerializeField] private ChallengesUI m_VRChallengesUI = null;

        #endregion // Inspector

        private Messenger m_Messenger;
        /// <summary>
        /// None until a scene activates; a parameter of any other type sets it back to none.
        /// </summary>
        private Option<MainMenuSceneParameter> m_SceneParameter = Unit.unit;
        private readonly SessionManager m_Sessions = new SessionManager();

        /// <summary>
        /// The parameter the main menu was loaded with, if it has been activated.
        /// </summary>
        public Option<MainMenuSceneParameter> sceneParameter
        {
            get { return m_SceneParameter; }
        }

        private void Awake()
        {
            // The same messenger carries the two commands in and the repair and SceneActivation
            // broadcasts out.
            m_Messenger = Messenger.Require(this)
                .Register<ISceneParameter>(SceneLoader.Message.Activated, OnSceneActivated)
                .Register(Message.Cmd_ShowMainMenu, ShowMainMenu)
                .Register(Message.Cmd_ShowChallenges, ShowChallenges);
        }

        private void OnDestroy()
        {
            // Ends the challenges session, if one is running, when the scene goes away.
            m_Sessions.AbortSession();
        }

        private void OnSceneActivated(ISceneParameter inParameter)
        {
            if (inParameter is MainMenuSceneParameter)
                m_SceneParameter = new Option<MainMenuSceneParameter>((MainMenuSceneParameter) inParameter);
            else
                m_SceneParameter = Unit.unit;

            // Match yields the parameter or a default one; the IsSome check below keeps the
            // default from being acted on.
            MainMenuSceneParameter param = m_SceneParameter.Match((p) => p, default(MainMenuSceneParameter));
            // Sandbox challenges, parameters without a challenge, and other parameter types such
            // as DefaultFromEditorParameter or SplashScreenParameter all land on the main menu.
            if (m_SceneParameter.IsSome() && param.challenge != null && param.challenge.challengeTag != ChallengeTag.Sandbox)
            {
                // A challenge counts as a repair only when the repair group info exists and its
                // Item2 lists the challenge; with no group info nothing is a repair.
                bool isRepair = LorbetorRepairPopUpInfo.m_GroupInfo != null && LorbetorRepairPopUpInfo.m_GroupInfo.Item2.Contains(param.challenge);
                if (isRepair)
                    m_Messenger.Broadcast(Message.Cmd_MuteLorbetorRepairGroup);

                ShowChallenges();

                if (isRepair)
                {
                    // Completion is looked up in the progression data by the parameter's campaign
                    // and challenge.
                    bool completed = ProgressionManager.I.data.ChallengeIsComplete(param.campaign, param.challenge);
                    m_Messenger.Broadcast(Message.Cmd_ShowLorbetorRepairPopUp, new Message.LorbetorRepairArgs(completed, param.challenge));
                }
            }
            else
            {
                ShowMainMenu();
            }

            // sent once the screen is shown: the challenges' campaign list, awake by then, takes the campaign to show
            m_Messenger.Broadcast(Message.SceneActivation, m_SceneParameter);
        }

        private void ShowMainMenu()
        {
            // Transition(null) ends the current session with none to follow; the UI check allows
            // an unassigned inspector field.
            m_Sessions.Transition(null);
            if (m_MainMenuUI)
                m_MainMenuUI.Open();
        }

        private void ShowChallenges()
        {
            // The main menu is only deactivated here, not closed through its own method.
            if (m_MainMenuUI)
                m_MainMenuUI.gameObject.SetActive(false);

            // With the VR UI assigned, the session gets the desktop UI and the VR UI. With only
            // the desktop UI, that one goes in the VR slot and the desktop slot is null. With
            // neither, no transition happens and the current session stays.
            ChallengesUI vrUI = m_VRChallengesUI ? m_VRChallengesUI : m_DesktopChallengesUI;
            ChallengesUI desktopUI = m_VRChallengesUI ? m_DesktopChallengesUI : null;
            if (vrUI)
                m_Sessions.Transition(new ChallengesMenuSession(desktopUI, vrUI));
        }
    }
}
