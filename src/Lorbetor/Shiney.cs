/*
 * Catches a baby's attention. When a collider under a HumanBabyController enters this trigger and
 * that baby has no stare target, the baby is made to stare at this object. Leaving the trigger
 * does nothing.
 */
using UnityEngine;
using Lorbetor.Humans;

namespace Lorbetor
{
    public class Shiney : MonoBehaviour
    {
        HumanBabyController _baby;
        private void OnTriggerEnter(Collider other)
        {
            if (other.GetComponentInParent<HumanBabyController>())
            {
                _baby = other.GetComponentInParent<HumanBabyController>();
                // An existing stare target is kept, so the first shiny object the baby reaches
                // holds its gaze.
                if (!_baby.stareTarget)
                {
                    _baby.stareTarget = this.transform;
                    _baby.isStaring = true;
                    Debug.Log("ooOOOOooOOo SHINEY!");

                }
            }
        }

        private void OnTriggerExit(Collider other)
        {
           
        }
    }

}
