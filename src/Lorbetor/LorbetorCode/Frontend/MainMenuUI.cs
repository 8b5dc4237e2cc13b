/*
 * Front-end main menu controller: it wires the challenge and options buttons to BeauCast
 * broadcasts through a Messenger obtained in Awake, and hands showing and hiding to
 * MainMenuUIAnim. Choosing challenges hides the menu and sends the show-challenges command to
 * MainMenuManager after a delay. Open reactivates the menu and animates it back in.
 */
using BeauCast;
using BeauRoutine;
using UnityEngine;
using UnityEngine.UI;
using Lorbetor;

public class MainMenuUI : MonoBehaviour
{
    public static class Message
    {
        static public readonly MsgType Options = MsgType.Declare("MainMenuUI.Options")
            .Discard()
            .Immediate();

        static public readonly MsgType VRConifg = MsgType.Declare("MainMenuUI.VRConifg")
            .Discard()
            .Immediate()
            .Force();
    }

    private const float k_OutFadeDur = 0.5f;
    private const float k_InFadeDur = 0.3f;

    [SerializeField] private MainMenuUIAnim m_Anim = null;
    [SerializeField] private Button m_ChallengeButton = null;
    [SerializeField] private Button m_OptionsButton = null;
    [SerializeField] private Camera m_Camera = null;

    private Messenger m_Messenger;

    public Camera menuCamera { get { return m_Camera; } }

    private void Awake()
    {
        m_ChallengeButton.onClick.AddListener(OnChallengeButtonClick);
        m_OptionsButton.onClick.AddListener(OnOptionsButtonClick);
        m_Messenger = Messenger.Require(this);
    }

    private void OnChallengeButtonClick()
    {
        // The command goes out 0.6 s after the hide animation starts, and ExecuteWhileDisabled
        // keeps that delay running even if this object is disabled in the meantime.
        Routine.StartDelay(this, () => m_Messenger.Broadcast(MainMenuManager.Message.Cmd_ShowChallenges), 0.6f)
            .ExecuteWhileDisabled();

        m_Anim.HideMenu();
    }

    private void OnOptionsButtonClick()
    {
        m_Messenger.Broadcast(Message.Options);
    }

    public void Open()
    {
        gameObject.SetActive(true);
        m_Anim.ShowMenu();
    }

    public void VRConfigOpen() {
        m_Messenger.Broadcast(Message.VRConifg);
    }
}
