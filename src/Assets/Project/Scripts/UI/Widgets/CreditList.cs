/*
 * Asset holding the ordered credits entries that CreditsLoader builds from first to last.
 */
using UnityEngine;

namespace Lorbetor
{
    [CreateAssetMenu(menuName = "Lorbetor/Credits/Credit List", fileName = "CreditList")]
    public class CreditList : ScriptableObject
    {
        [SerializeField]
        public CreditInfo[] m_Info;
    }
}
