/*
 * Extension helpers on `IBuildJoint`: one tears down the physics joint a build joint currently
 * owns, and one toggles collision between every collider pair of its two parts.
 */
using UnityEngine;

namespace Lorbetor
{
    public static class IBuildJointExt
    {
        static public void ClearLiveJoint(this IBuildJoint inJoint)
        {
            // Casting to `object` skips Unity's overloaded null check, so a reference to an
            // already destroyed joint still reaches `Destroy` and gets cleared.
            if ((object)inJoint.liveJoint != null)
            {
                GameObject.Destroy(inJoint.liveJoint);
                inJoint.liveJoint = null;
            }
        }

        /// <summary>
        /// Uses the subpart-preferring parts. Every collider on A is paired with every collider on
        /// B, and pairs with a missing or destroyed collider are skipped.
        /// </summary>
        static public void SetIgnoreCollisions(this IBuildJoint inBuildJoint, bool ignore)
        {
            Part partA = inBuildJoint.GetPartA(true);
            Part partB = inBuildJoint.GetPartB(true);

            for (int i = 0; i < partA.colliders.Length; i++)
            {
                for (int r = 0; r < partB.colliders.Length; r++)
                {
                    if (partA.colliders[i] && partB.colliders[r])
                    {
                        Physics.IgnoreCollision(partA.colliders[i], partB.colliders[r], ignore);
                    }
                }
            }
        }
    }
}
