/*
 * Pairs a label Text with a value Text so both fade together. FadeTo starts the field after half
 * the duration, so 0.4 s fades the label over 0–0.4 s and the field over 0.2–0.6 s.
 */
using BeauRoutine;
using System;
using System.Collections;
using UnityEngine.UI;

[Serializable]
public struct LabelFieldPair
{
    public Text label;
    public Text field;

    public void SetAlpha(float inAlpha)
    {
        label.SetAlpha(inAlpha);
        field.SetAlpha(inAlpha);
    }

    public IEnumerator FadeTo(float inAlpha, float inTime)
    {
        return Routine.Combine(
            label.FadeTo(inAlpha, inTime),
            field.FadeTo(inAlpha, inTime).Delay(inTime * 0.5f)
        );
    }
}
