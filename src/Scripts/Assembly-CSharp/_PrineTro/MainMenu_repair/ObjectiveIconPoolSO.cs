/*
 * Asset-menu ScriptableObject pool type for ChallengeUIObjective_Anim icons, adding no members.
 */
using BeauPools;
using UnityEngine;

namespace Lorbetor
{
    [CreateAssetMenu(menuName = "BeauPools/Create Objective Icon Pool")]
    public class ObjectiveIconPoolSO : ScriptableObjectPool<ChallengeUIObjective_Anim>
    {
    }
}
