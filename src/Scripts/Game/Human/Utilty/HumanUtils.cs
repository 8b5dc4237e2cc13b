/*
 * Extension helpers for human characters: applying drag values to a rigidbody, picking random
 * array elements, and mapping old facial animation keys onto the current enum. It also has a
 * line-of-sight test, which is exposed to RuleScript as a query. CanSeeRobot runs that test
 * against every part of each unfrozen robot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Object = UnityEngine.Object;
using UnityEngine;
using Lorbetor.Scripting;
using RuleScript;

namespace Lorbetor.Humans.HumanTypes
{
    static public class HumanUtils
    {
        #region Drag

        static public void SetDrag(this Rigidbody inBody, DragValue inValue)
        {
            inBody.drag = inValue.drag;
            inBody.angularDrag = inValue.angularDrag;
        }

        #endregion

        #region Array helpers

        static public T GetRandom<T>(this T[] A)
        {
            // An empty array would make the index draw below fail, so it logs a warning and yields
            // default(T) instead.
            if (!A.Any())
            {
                Debug.LogWarning($"[{nameof(HumanUtils)}] Array {A} is unexpectedly empty");
                return default(T);
            }

            return A[UnityEngine.Random.Range(0, A.Length)];
        }

        static public bool IndexInBounds<T>(this T[] A, int i) => i >= 0 && i < A.Length;

        static public IEnumerable<T> GetNonRepeatingRandomElements<T>(this T[] A, int maxLength)
        {
            int count = A.Length;
            if(count < 1)
            {
                // Empty input returns null, not an empty sequence, so callers must check for it; a
                // single element is returned once, whatever maxLength is.
                return null;
            }
            else if (count == 1)
            {
                return new[] {A[0]};
            }
            else
            {
                // Draws from 0 to count-2 and moves any draw at or above the previous index up by
                // one. Neighbours never repeat, yet every index stays reachable: with count 3,
                // draws of 1, 1, 0 give indices 1, 2, 0.
                var l = Enumerable.Repeat(0, maxLength).Select(_ => UnityEngine.Random.Range(0, count - 1)).ToArray();

                for (int i = 1; i < maxLength; i++)
                {
                    if (l[i] >= l[i - 1])
                        l[i]++;
                }

                return l.Select(i => A[i]);
            }
        }
        #endregion

        public static SpokenFacialAnimationKey UpdateKey(OldVoicedFacialAnimationKey serializedKey)
        {
            //I moved all of the keys around, so this method just updates them.  Keeps everything consistent between
            //old serialized data and the new stuff.
            return (SpokenFacialAnimationKey)((int)serializedKey + 9);
        }
        
        [RSQuery("human:can-see", Name = "Env/Human/Gaze/Can See", Description = "The Human has a line of sight to the target.")]
        static bool CanSee([RSParameter("Human")] RSEntity inHuman, [RSParameter("Target")] RSEntity inTarget)
        {
	        return inHuman.GetRSComponent<RSHuman>().human.CanSee(inTarget.gameObject);
        }
        
        public static bool CanSee(this HumanAdultController inHuman, GameObject inTarget)
        {
	        if (inHuman.isAsleep)
	        {
		        return false;
	        }
	        Transform headTransform = inHuman.IOBehaviours.targetsRig.headPosition;
            Vector3 offset = inTarget.transform.position - headTransform.position;
            float magnitude = offset.magnitude;
            
            // Targets more than 65 degrees off the head transform's negated forward axis count as
            // out of view.
            if (Vector3.Angle(-headTransform.transform.forward, offset) > 65.0f)
            {
	            return false;
            }
            
            //Check Ray against map
            if (Physics.Raycast(headTransform.position, offset, magnitude,
                LayerMask.GetMask("Enviroment"), QueryTriggerInteraction.Ignore))
            {
	            // Any hit on the Enviroment layer along the head-to-target segment blocks sight,
	            // whatever it hit.
	            return false;
            }

            RaycastHit hit;
            //Check Ray against open world
            if (Physics.Raycast(headTransform.position, offset, out hit, magnitude, ~0, QueryTriggerInteraction.Ignore))
            {
	            // A hit on any layer blocks sight unless it is the target, a child of the target,
	            // a parent of the target, or within one unit of the target's distance. For
	            // example, a target 10 away with a hit at 9.4 is still visible.
	            if ((hit.transform != inTarget.transform && !hit.transform.IsChildOf(inTarget.transform) && !inTarget.transform.IsChildOf(hit.transform)
	                 && Mathf.Abs(hit.distance - magnitude) > 1f))
	            {
		            return false;
	            }
            }
            return true;
        }

        public static bool CanSeeRobot(this HumanAdultController inHuman)
        {
	        return BeauUtil.Singleton<RobotManager>.I.unfrozenRobots.SelectMany(a => a.roBits).Any(a => inHuman.CanSee(a.gameObject));
        }
    }
}
