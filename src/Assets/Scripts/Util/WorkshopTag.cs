/*
 * Holds a text label, a toggle and a Guid ID, empty by default; no behaviour.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;



public class WorkshopTag : MonoBehaviour
{
    [SerializeField] public TextMeshProUGUI m_Text  = null;
    [SerializeField] public Toggle          m_toggle = null;
    public Guid ID = Guid.Empty;

}
