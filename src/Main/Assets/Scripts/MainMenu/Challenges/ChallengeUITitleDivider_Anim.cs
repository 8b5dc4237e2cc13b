using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// The divider above a group of challenges that aren't available yet.
    /// </summary>
    public class ChallengeUITitleDivider_Anim : MonoBehaviour
    {
    }
}
