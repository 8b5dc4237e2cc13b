/*
 * A UI Button that exposes its serialized Text label as read-only.
 */
using UnityEngine;
using UnityEngine.UI;

public class LabeledButton : Button
{
    [SerializeField] private Text m_Label = null;

    public Text label { get { return m_Label; } }
}
