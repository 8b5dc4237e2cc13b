/*
 * Slides the main menu panel up from below its anchor and fades its child texts in with a stagger,
 * then reverses this to hide it. Texts named nomovetext are left out of the per-text animation.
 * After showing, it turns on a popup through popupAnimator unless that animator's dismissed flag
 * is set, which WelcomePopupUI does. Hiding clears isOn and fires toOff.
 */
using System.Collections;
using System.Collections.Generic;
using BeauRoutine;
using BeauRoutine.Extensions;
using UnityEngine;
using UnityEngine.UI;

public class MainMenuUIAnim : MonoBehaviour
{
    Text[] m_texts;

    float m_rectHeight;
    Vector2 m_defaultPos;

    RectTransform m_rt;
    Routine m_animRoutine;
    List<GameObject> m_textObjects = new List<GameObject>();
    float paddingRight = 14f;
    public Animator popupAnimator;
    void Awake()
    {
        m_rt = GetComponent<RectTransform>();
        m_defaultPos = m_rt.anchoredPosition;
        m_texts = GetComponentsInChildren<Text>(true);
        // Keeps animator parameters such as dismissed when the popup is deactivated, so a
        // dismissed popup stays off on later shows.
        popupAnimator.keepAnimatorControllerStateOnDisable = true;
        foreach (var text in m_texts)
        {
            if (text.name != "nomovetext") m_textObjects.Add(text.gameObject);
        }
    }

    [ContextMenu("Hide")]
    public void HideMenu()
    {
        // Replace stops any running show or hide before starting this one, so only one of them
        // runs at a time.
        m_animRoutine.Replace(this, HideMenuAnim()).SetPhase(RoutinePhase.RealtimeUpdate);
        popupAnimator.SetBool("isOn", false);
    }

    [ContextMenu("Show")]
    public void ShowMenu()
    {
        HideMenuInstant();
        m_animRoutine.Replace(this, ShowMenuAnim()).SetPhase(RoutinePhase.RealtimeUpdate);
    }

    void HideMenuInstant()
    {
        
        if (m_rt)
        {
            Vector2 temp = m_rt.anchoredPosition;
            // Setting y to minus the panel height moves the panel below its anchor, and the texts
            // start transparent.
            temp.y = -m_rt.rect.height;
            m_rt.anchoredPosition = temp;
            foreach (GameObject o in m_textObjects) 
                o.GetComponent<Text>().SetAlpha(0);
        }
    }

    IEnumerator ShowMenuAnim()
    {
        HideMenuInstant();

        yield return m_rt.AnchorPosTo(new Vector2(m_defaultPos.x, m_defaultPos.y), 0.2f, Axis.XY).Ease(Curve.QuadOut);
        yield return Routine.ForEachParallel(m_textObjects, AnimateTextObjectIn);
        if (!popupAnimator.GetBool("dismissed"))
        {
            popupAnimator.SetTrigger("toOn");
            popupAnimator.SetBool("isOn", true);
        }
    }

    IEnumerator HideMenuAnim()
    {
        yield return Routine.ForEachParallel(m_textObjects, AnimateTextObjectOut);
        yield return m_rt.AnchorPosTo(new Vector2(m_defaultPos.x, -m_rt.rect.height), 0.2f, Axis.XY).Ease(Curve.QuadIn);
        popupAnimator.SetTrigger("toOff");
    }

    IEnumerator AnimateTextObjectIn(int index, GameObject o)
    {
        o.GetComponent<RectTransform>().anchoredPosition = new Vector2 (-75f, 0f);
        // Staggers entry by 0.1 s per index, so the third text (index 2) starts 0.2 s after the
        // first. Each text slides from x -75 to -paddingRight.
        yield return index * 0.1f;
        yield return Routine.Combine(
            o.GetComponent<Text>().FadeTo(1f, 0.4f),
            o.GetComponent<RectTransform>().AnchorPosTo(Vector2.zero - new Vector2(paddingRight, 0f), 0.2f, Axis.XY).Ease(Curve.CubeOut)
        );
    }

    IEnumerator AnimateTextObjectOut(int index, GameObject o)
    {
        yield return index * -0.1f;
        yield return Routine.Combine(
            o.GetComponent<Text>().FadeTo(0f, 0.2f),
            o.GetComponent<RectTransform>().AnchorPosTo(new Vector2(-75f, 0f), 0.2f, Axis.XY).Ease(Curve.QuadIn)
        );
    }
}
