/*
 * Gives rule scripts access to a Unity Rigidbody. Queries read its speed, velocity, sleep state
 * and whether it is simulated, and a contact query defers to an optional RobotContactDetector.
 * Actions set velocity or speed, apply forces and torques, and switch the simulation on or off.
 * CacheRefs fills all three references from the same object. After script state is restored, the
 * persist listener copies the entity transform's pose onto the rigidbody and then resets the
 * LiveRigidbody cache, so the body continues from the restored pose. The other persist hooks are
 * empty.
 */
using BeauUtil;
using RuleScript;
using RuleScript.Data;
using RuleScript.Runtime;
using UnityEngine;

namespace Lorbetor.Scripting
{
        [RSComponent("rigidbody")]
        [DisallowMultipleComponent]
        [RequireComponent(typeof(LiveRigidbody))]
        [AddComponentMenu("Scripting/Environment/RS Rigidbody")]
        public sealed class RSRigidbody : RSComponent, IRSPersistListener
        {
                [SerializeField, HideInEditor] private Rigidbody m_Rigidbody = null;
                [SerializeField, HideInEditor] private LiveRigidbody m_LiveRigidbody = null;
                /// <summary>
                /// This detector may be absent, so IsInContactWithRobot checks it before use.
                /// </summary>
                [SerializeField, HideInEditor] private RobotContactDetector m_RobotContactDetector = null;

                #region IRSComponent

                public override void StartExecuting()
                {
                        base.StartExecuting();
                }

                #endregion

                #region Init

                protected override void CacheRefs()
                {
                        base.CacheRefs();
                        RSUtils.CacheComponentRef(this, ref m_Rigidbody);
                        RSUtils.CacheComponentRef(this, ref m_LiveRigidbody);
                        RSUtils.CacheComponentRef(this, ref m_RobotContactDetector);
                }

                #endregion // Init

                #region Queries

                [RSQuery("rigidbody:speed", Name = "Rigidbody/Speed", Description = "Returns the current speed of the rigidbody")]
                private float GetSpeed()
                {
                        // Speed is the length of the velocity vector. For example, a velocity of
                        // (3, 4, 0) gives 5.
                        return m_Rigidbody.velocity.magnitude;
                }

                [RSQuery("rigidbody:velocity", Name = "Rigidbody/Velocity", Description = "Returns the current velocity of the rigidbody")]
                private Vector3 GetVelocity()
                {
                        return m_Rigidbody.velocity;
                }

                [RSQuery("rigidbody:angular-speed", Name = "Rigidbody/Angular Speed", Description = "Returns the angular speed of the rigidbody")]
                private float GetAngularSpeed()
                {
                        return m_Rigidbody.angularVelocity.magnitude;
                }

                [RSQuery("rigidbody:angular-velocity", Name = "Rigidbody/Angular Velocity", Description = "Returns the angular velocity of the rigidbody")]
                private Vector3 GetAngularVelocity()
                {
                        return m_Rigidbody.angularVelocity;
                }

                [RSQuery("rigidbody:is-live", Name = "Rigidbody/Is Live", Description = "Returns if the rigidbody is currently simulated")]
                private bool IsLive()
                {
                        // Live means non-kinematic: a kinematic body ignores forces and is moved
                        // only by setting its pose.
                        return !m_Rigidbody.isKinematic;
                }

                [RSQuery("rigidbody:is-sleeping", Name = "Rigidbody/Is Sleeping", Description = "Returns if the rigidbody is currently sleeping")]
                private bool IsSleeping()
                {
                        return m_Rigidbody.IsSleeping();
                }

                [RSQuery("rigidbody:is-in-contact-with-robot", Name = "Rigidbody/Is In Contact With Robot", Description = "Returns if the rigidbody is currently in contact with a robot")]
                private bool IsInContactWithRobot(IScriptContext inContext)
                {
                        // A missing detector answers false and logs a warning through the script
                        // context's logger, but only when both the context and its logger are
                        // present.
                        if (m_RobotContactDetector.IsReferenceNull())
                        {
                                inContext?.Logger?.Warn("No RobotContactDetector on this rigidbody");
                                return false;
                        }

                        return m_RobotContactDetector.InContact();
                }

                #endregion // Queries

                #region Actions

                [RSAction("rigidbody:set-speed", Name = "Rigidbody/Set Speed", Description = "Sets the current speed of the rigidbody, preserving direction")]
                private void SetSpeed([RSParam("Speed")] float inSpeed)
                {
                        // Normalizing keeps the direction and drops the length, so scaling gives
                        // the requested speed. For example, (0, 6, 8) becomes (0, 0.6, 0.8), and a
                        // speed of 5 gives (0, 3, 4). A body at rest stays at rest, because Unity
                        // normalizes a near-zero vector to zero.
                        Vector3 velocity = m_Rigidbody.velocity;
                        velocity.Normalize();
                        velocity *= inSpeed;
                        m_Rigidbody.velocity = velocity;
                }

                [RSAction("rigidbody:set-velocity", Name = "Rigidbody/Set Velocity", Description = "Sets the current velocity of the rigidbody")]
                private void SetVelocity([RSParam("Velocity")] Vector3 inVelocity)
                {
                        m_Rigidbody.velocity = inVelocity;
                }

                [RSAction("rigidbody:add-force", Name = "Rigidbody/Add Force", Description = "Adds a force to the rigidbody")]
                private void AddForce([RSParam("Force")] Vector3 inForce, [RSParam("Force Mode")] ForceMode inMode = ForceMode.Impulse)
                {
                        m_Rigidbody.AddForce(inForce, inMode);
                }

                [RSAction("rigidbody:add-force-with-magnitude", Name = "Rigidbody/Add Force With Magnitude", Description = "Adds a force with a specific magnitude to the rigidbody")]
                private void AddForceMagnitude([RSParam("Vector")] Vector3 inVector, [RSParam("Magnitude")] float inMagnitude, [RSParam("Force Mode")] ForceMode inMode = ForceMode.Impulse)
                {
                        // Only the direction of inVector is kept. For example, (2, 0, 0) with
                        // magnitude 10 becomes (10, 0, 0). A zero vector stays zero, so no force
                        // is applied.
                        inVector.Normalize();
                        inVector *= inMagnitude;
                        m_Rigidbody.AddForce(inVector, inMode);
                }

                [RSAction("rigidbody:add-torque", Name = "Rigidbody/Add Torque", Description = "Adds torque to the rigidbody")]
                private void AddTorque([RSParam("Torque")] Vector3 inTorque, [RSParam("Force Mode")] ForceMode inMode = ForceMode.Impulse)
                {
                        m_Rigidbody.AddTorque(inTorque, inMode);
                }

                [RSAction("rigidbody:add-torque-with-magnitude", Name = "Rigidbody/Add Torque With Magnitude", Description = "Adds torque with a specific magnitude to the rigidbody")]
                private void AddTorqueMagnitude([RSParam("Vector")] Vector3 inVector, [RSParam("Magnitude")] float inMagnitude, [RSParam("Force Mode")] ForceMode inMode = ForceMode.Impulse)
                {
                        // Works like AddForceMagnitude: the vector is normalized and then scaled,
                        // so only its direction and the given magnitude matter.
                        inVector.Normalize();
                        inVector *= inMagnitude;
                        m_Rigidbody.AddTorque(inVector, inMode);
                }

                [RSAction("rigidbody:set-live", Name = "Rigidbody/Set Live", Description = "Sets whether or not the rigidbody is simulated")]
                private void SetLive([RSParam("Is Live")] bool inbLive)
                {
                        // Inverts the flag: setting live to false makes the body kinematic, and
                        // IsLive then returns false.
                        m_Rigidbody.isKinematic = !inbLive;
                }

                #endregion // Actions

                #region IRSPersistListener

                /// <summary>
                /// These hooks are empty. Restore is the only persist event that needs action here.
                /// </summary>
                void IRSPersistListener.OnPrePersist() { }
                void IRSPersistListener.OnPostPersist() { }
                void IRSPersistListener.OnPreRestore(IScriptContext inContext) { }
                void IRSPersistListener.OnPostRestore(IScriptContext inContext)
                {
                        // The transform already holds the restored pose, and the rigidbody is
                        // moved to match it before the LiveRigidbody cache is reset.
                        m_Rigidbody.position = Entity.CachedTransform.position;
                        m_Rigidbody.rotation = Entity.CachedTransform.rotation;
                        m_LiveRigidbody.ResetCache();
                }

                #endregion // IRSPersistListener
        }
}
