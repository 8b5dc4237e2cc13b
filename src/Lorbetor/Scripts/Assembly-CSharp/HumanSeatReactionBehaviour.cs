/*
 * Makes the seat tag on this human's pelvis point back to its owning human, so that seat trigger
 * zones can work out which human touched them from the collider alone.
 */
using Lorbetor.Humans.HumanTypes;
using UnityEngine;

namespace Lorbetor.Humans
{
    public class HumanSeatReactionBehaviour : HumanReactionBehaviour
    {
        #region Inspector
        
        [SerializeField, HideInInspector]
        private HumanSeatTag m_PelvisTag;

        public override void Init(HumanAdultController inHuman)
        {
            base.Init(inHuman);
            
            m_PelvisTag.Init(inHuman);
        }
        
        #endregion // Inspector
    }
}
