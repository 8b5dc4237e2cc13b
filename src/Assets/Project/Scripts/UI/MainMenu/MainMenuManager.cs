using Algebraic;
using BeauCast;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// The main menu scene's receiver: takes the parameter the scene was loaded with and hands it to the menu.
    /// </summary>
    public class MainMenuManager : MonoBehaviour
    {
        public static class Message
        {
            static public readonly MsgType<Option<MainMenuSceneParameter>> SceneActivation = MsgType.Declare<Option<MainMenuSceneParameter>>("MainMenuManager.SceneActivation").Immediate().Force();
        }

        private Messenger m_Messenger;
        private Option<MainMenuSceneParameter> m_SceneParameter = Unit.unit;

        /// <summary>
        /// The parameter the main menu was loaded with, if it has been activated.
        /// </summary>
        public Option<MainMenuSceneParameter> sceneParameter
        {
            get { return m_SceneParameter; }
        }

        private void Awake()
        {
            m_Messenger = Messenger.Require(this)
                .Register<ISceneParameter>(SceneLoader.Message.Activated, OnSceneActivated);
        }

        private void OnSceneActivated(ISceneParameter inParameter)
        {
            if (inParameter is MainMenuSceneParameter)
                m_SceneParameter = new Option<MainMenuSceneParameter>((MainMenuSceneParameter) inParameter);
            else
                m_SceneParameter = Unit.unit;

            m_Messenger.Broadcast(Message.SceneActivation, m_SceneParameter);
        }
    }
}
