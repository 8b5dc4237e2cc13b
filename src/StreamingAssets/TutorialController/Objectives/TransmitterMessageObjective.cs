/*
 * Completes when the received transmitter ID belongs to the configured category. Other IDs are
 * ignored and listening continues.
 */
using Lorbetor;
using Lorbetor.LorbetorCode;
using BeauUtil;
using UnityEngine;
using UnityEngine.UI;
using BeauCast;
using TMPro;

namespace Lorbetor
{
    public class TransmitterMessageObjective : MessageArgsObjective<TransmitterID>
    {
        [SerializeField] private TransmitterCategory m_TransmitterCategory;

        protected override void OnMessage(TransmitterID inId)
        {
            if (TransmitterUtil.GetCategoryForID(inId) == m_TransmitterCategory)
            {
                Complete();
            }
        }
    }
}
