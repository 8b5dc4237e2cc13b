/*
 * One row of a credits column section, exposing its ordered text fields, which CreditsLoader fills
 * by slot and hides beyond the column count.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Lorbetor
{
    public class CreditColumnRow : MonoBehaviour
    {
        [SerializeField]
        List<TextMeshProUGUI> row;

        public List<TextMeshProUGUI> contributors { get { return row; } }
    }
}
