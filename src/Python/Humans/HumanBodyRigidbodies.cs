/*
 * Groups the serialized rigidbodies of a human body and appends them to caller-owned lists, either
 * the feet alone or head, back, pelvis and then the feet.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lorbetor.Humans
{
    /// <summary>
    /// The rigidbodies of a human's body (the hands' are on their HumanHand)
    /// </summary>
    [Serializable]
    public class HumanBodyRigidbodies
    {
        public Rigidbody headRb;
        public Rigidbody backRb;
        public Rigidbody pelvisRb;
        public Rigidbody footLeftRb;
        public Rigidbody footRightRb;

        /// <summary>
        /// Adds the limbs (the feet) to the list
        /// </summary>
        public void GetAppendages(List<Rigidbody> outList)
        {
            // Appends without clearing the list or checking for null, so unassigned fields add
            // nulls and repeated calls add duplicates.
            outList.Add(footLeftRb);
            outList.Add(footRightRb);
        }

        /// <summary>
        /// Adds every body rigidbody to the list
        /// </summary>
        public void GetAllBodies(List<Rigidbody> outList)
        {
            outList.Add(headRb);
            outList.Add(backRb);
            outList.Add(pelvisRb);
            // Reuses GetAppendages, so the feet always come last.
            GetAppendages(outList);
        }
    }
}
