/*
 * Pairs a reaction behaviour with a flag saying whether it is on.
 */
using UnityEngine;

namespace Lorbetor.Humans.HumanTypes
{
    [System.Serializable]
    public struct HumanReactionField
    {
        public bool enabled;
        public HumanReactionBehaviour reaction;
    }
}
