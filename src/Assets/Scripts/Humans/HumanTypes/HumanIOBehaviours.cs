/*
 * Bundles the body, particle system, speech bubble and targets rig components of one human into
 * one serializable value.
 */
using UnityEngine;

namespace Lorbetor.Humans.HumanTypes
{
    [System.Serializable]
    public struct HumanIOBehaviours
    {
        public HumanBody body;
        public HumanParticleSystem particleSystem;
        public HumanSpeechBubble speechBubble;
        public HumanTargetsRig targetsRig;
    }
}
