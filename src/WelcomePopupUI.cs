/*
 * Dismisses the welcome popup and sets its dismissed flag, which MainMenuUIAnim checks so that
 * later menu shows don't turn the popup back on.
 */
using UnityEngine;
using UnityEngine.UI;
using BeauRoutine;
using Lorbetor.Console;
using Beaudio;

public class WelcomePopupUI : MonoBehaviour
{
    public Animator popupAnimator;

    public void DismissPopup()
    {
        popupAnimator.SetTrigger("toOff");
        popupAnimator.SetBool("dismissed", true);
        popupAnimator.SetBool("isOn", false);
    }
}
