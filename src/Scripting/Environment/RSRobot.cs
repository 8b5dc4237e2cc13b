/*
 * Holds a runtime Robot reference for a scripted entity and answers script queries about its
 * parts. The reference is not serialized. It is set from outside through the Robot property and
 * cleared when the component stops executing, so queries made after a stop see no robot and return
 * false. Both queries scan the parts list in order and return at the first match.
 */
using RuleScript;
using RuleScript.Data;
using RuleScript.Runtime;

using UnityEngine;

namespace Lorbetor.Scripting
{
        [RSComponent("robot")]
        [DisallowMultipleComponent]
        [AddComponentMenu("Scripting/Environment/RS Robot")]
        public class RSRobot : RSComponent
        {
                /// <summary>
                /// Never saved with the scene or prefab, so it is empty until the Robot setter
                /// runs.
                /// </summary>
                [System.NonSerialized] private Robot m_Robot;

                public Robot Robot
                {
                        get { return m_Robot; }
                        set { AssignRobot(value); }
                }

                /// <summary>
                /// Both the setter and StopExecuting go through this method. Assigning the same
                /// reference again returns early.
                /// </summary>
                private void AssignRobot(Robot inRobot)
                {
                        if (m_Robot == inRobot)
                                return;

                        m_Robot = inRobot;
                }

                public override void StartExecuting()
                {
                        base.StartExecuting();
                }

                public override void StopExecuting()
                {
                        base.StopExecuting();
                        // Cleared after base.StopExecuting, so a stopped component keeps no robot.
                        AssignRobot(null);
                }

                #region Queries

                [RSQuery("robot:has-part-prefab", Name = "Lorbetor/Robot/Has Part with Prefab", Description = "Returns if the robot has a part whose prefab id matches the given prefab id")]
                public bool HasPartWithPrefab([RSParam("Prefab Id")] string inPartPrefabId)
                {
                        // With no robot assigned, the answer is false rather than an exception.
                        if (m_Robot == null)
                                return false;

                        foreach (var part in m_Robot.parts)
                        {
                                // The part's metadata id is compared with the requested id using
                                // the comparison rules of ScriptUtils.StringMatch.
                                if (ScriptUtils.StringMatch(part.metadata.id, inPartPrefabId))
                                        return true;
                        }

                        return false;
                }

                [RSQuery("robot:has-part-type", Name = "Lorbetor/Robot/Has Part with Type", Description = "Returns if the robot has a part whose type matches the given type")]
                public bool HasPartWithType([RSParam("Part Type")] PartType inPartType)
                {
                        if (m_Robot == null)
                                return false;

                        foreach (var part in m_Robot.parts)
                        {
                                // Part types must be exactly equal as enum values.
                                if (part.partType == inPartType)
                                        return true;
                        }

                        return false;
                }

                #endregion // Queries
        }
}
