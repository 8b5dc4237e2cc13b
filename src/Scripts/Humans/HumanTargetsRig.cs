/*
 * Drives a human's physical body through joint targets and per-step forces. Init must run first:
 * it caches the ConfigurableJoints on the hand, pole and foot targets, records the starting base
 * and waist local poses, and precomputes force sets for the normal and limp situations. Callers
 * then lock or free the arm and foot targets, reset poses through the HumanPoseController, and
 * choose a force situation. ApplyForces is then called each physics step and pushes the head,
 * back, feet and pelvis rigidbodies according to that situation.
 */
using UnityEngine;
using Beau.Components;
using Beau.Debugging;
using PhysicsPreprocessing;
using System.Collections.Generic;
using System;
using Lorbetor.Humans.HumanTypes;
using Beau;

namespace Lorbetor.Humans
{
	public class HumanTargetsRig : MonoBehaviour
	{
		[SerializeField] private HumanConfigurables m_Config = null;
		[SerializeField] private HumanBody m_Body = null;
		[SerializeField] private HumanBodyForceTargets m_ForceTargets = default;
		
		public Transform handRTarget = null;
		public Transform handRPole = null;

		public Transform handLTarget = null;
		public Transform handLPole = null;

		public Transform footRTarget = null;
		public Transform footLTarget = null;

		public Transform waistTarget = null;
		public Transform bipedalBase = null;

		private TransformPose m_BasePose;
		private TransformPose m_WaistPose;

		[SerializeField] private HumanPoseController m_PoseController = null;
		private ForceSituation m_Situation;

		private HumanBodyRigidbodies rigidbodies => m_Body.rigidbodies;
		public Transform headPosition => m_ForceTargets.headPos;
		
		/// <summary>
		/// Constant upward accelerations for the head and back, set from config in Init and applied
		/// in every situation, limp included.
		/// </summary>
		private Vector3 k_backStraightForceVec;
		private Vector3 k_headForceVec;
		/// <summary>
		/// Holds force sets for normal and limp only; sitting is computed fresh each time because
		/// it depends on the body's current orientation.
		/// </summary>
		private Dictionary<ForceSituation, HumanBodyForces> m_PreCalculatedBodyForces = new Dictionary<ForceSituation, HumanBodyForces>();

		/// <summary>
		/// m_Situation starts as normal, the enum's first value; the normal and limp lookups need
		/// Init to have filled the dictionary.
		/// </summary>
		private HumanBodyForces GetCurrentForces()
		{
			if (m_Situation == ForceSituation.sitting)
			{
				return CalculateSitForces();
			}
			return m_PreCalculatedBodyForces[m_Situation];
		}

		#region Init

		/// <summary>
		/// Default poses for both rigs are written while this object is inactive; ResetPose then
		/// puts the requested arm and leg poses on top and restores the base and waist.
		/// </summary>
		public void SetPoseOnAwake(ArmAnimationKey armKey, LegAnimationKey legKey)
		{
			if (m_PoseController)
			{
				gameObject.SetActive(false);
				m_PoseController.ApplyDefaultPose(HumanPoseController.UpperRigLayer);
				m_PoseController.ApplyDefaultPose(HumanPoseController.LowerRigLayer);
				gameObject.SetActive(true);
			}
			ResetPose(armKey, legKey);
		}

		[Serializable]
		public struct HumanBodyForceTargets
		{
			public Transform handLeftPos;
			public Transform handRightPos;
			public Transform headPos;
			public Transform backStraightPos;
		}

		private bool m_Ititialized;
		private ConfigurableJoint handRJoint = null;
		private ConfigurableJoint handRPoleJoint = null;
		
		private ConfigurableJoint handLJoint = null;
		private ConfigurableJoint handLPoleJoint = null;

		private ConfigurableJoint footLJoint = null;
		private ConfigurableJoint footRJoint = null;
		
		public void Init()
		{
			// Later calls do nothing, so the joints and the base and waist poses recorded here
			// keep their first values.
			if (m_Ititialized) return;
			m_Ititialized = true;

			handRJoint = handRTarget.GetComponent<ConfigurableJoint>();
			// Poles are optional; their joints are fetched only when the pole transform is set.
			handRPoleJoint = handRPole ? handRPole.GetComponent<ConfigurableJoint>() : null;
			
			handLJoint = handLTarget.GetComponent<ConfigurableJoint>();
			handLPoleJoint = handLPole ? handLPole.GetComponent<ConfigurableJoint>() : null;
			
			footLJoint = footLTarget.GetComponent<ConfigurableJoint>();
			footRJoint = footRTarget.GetComponent<ConfigurableJoint>();

			// These starting local poses are what ResetPose restores when resetBaseAndWaist is
			// true.
			m_BasePose = new TransformPose(bipedalBase);
			m_WaistPose = new TransformPose(waistTarget);

			k_headForceVec = Vector3.up * m_Config.headForceMagnitude;
			k_backStraightForceVec = Vector3.up * m_Config.backStraightnessForce;

			m_PreCalculatedBodyForces[ForceSituation.normal] = new HumanBodyForces()
			{
				backForceVec = Vector3.up * m_Config.defaultControlMagnitudes.back,
				footRightForceVec = Vector3.down * m_Config.defaultControlMagnitudes.foot,
				footLeftForceVec = Vector3.down * m_Config.defaultControlMagnitudes.foot,
				pelvisForceVec = Vector3.down * m_Config.defaultControlMagnitudes.pelvis
			};

			// Limp uses an all-zero force set, so only the head and back-straightness forces
			// remain.
			m_PreCalculatedBodyForces[ForceSituation.limp] = new HumanBodyForces();
		}
		#endregion

		/// <summary>
		/// Setting linear motion to Free removes the positional constraint of each hand and pole
		/// joint; EnableArmTargets locks it again. Poles are checked by transform, the same test
		/// used when their joints were fetched.
		/// </summary>
		public void DisableArmTargets()
		{
			handRJoint.xMotion = ConfigurableJointMotion.Free;
			handRJoint.yMotion = ConfigurableJointMotion.Free;
			handRJoint.zMotion = ConfigurableJointMotion.Free;
			if (handRPole)
			{
				handRPoleJoint.xMotion = ConfigurableJointMotion.Free;
				handRPoleJoint.yMotion = ConfigurableJointMotion.Free;
				handRPoleJoint.zMotion = ConfigurableJointMotion.Free;
			}
			
			handLJoint.xMotion = ConfigurableJointMotion.Free;
			handLJoint.yMotion = ConfigurableJointMotion.Free;
			handLJoint.zMotion = ConfigurableJointMotion.Free;
			if (handLPole)
			{
				handLPoleJoint.xMotion = ConfigurableJointMotion.Free;
				handLPoleJoint.yMotion = ConfigurableJointMotion.Free;
				handLPoleJoint.zMotion = ConfigurableJointMotion.Free;
			}	
		}

		public void EnableArmTargets()
		{
			handRJoint.xMotion = ConfigurableJointMotion.Locked;
			handRJoint.yMotion = ConfigurableJointMotion.Locked;
			handRJoint.zMotion = ConfigurableJointMotion.Locked;
			if (handRPole)
			{
				handRPoleJoint.xMotion = ConfigurableJointMotion.Locked;
				handRPoleJoint.yMotion = ConfigurableJointMotion.Locked;
				handRPoleJoint.zMotion = ConfigurableJointMotion.Locked;
			}
			
			handLJoint.xMotion = ConfigurableJointMotion.Locked;
			handLJoint.yMotion = ConfigurableJointMotion.Locked;
			handLJoint.zMotion = ConfigurableJointMotion.Locked;
			if (handLPole)
			{
				handLPoleJoint.xMotion = ConfigurableJointMotion.Locked;
				handLPoleJoint.yMotion = ConfigurableJointMotion.Locked;
				handLPoleJoint.zMotion = ConfigurableJointMotion.Locked;
			}
		}
		
		/// <summary>
		/// Besides freeing the foot joints, this records Light in the given foot-weight arbiter as
		/// a permanent neutral-priority state; EnableFootTargets does the reverse with Heavy.
		/// </summary>
		public void DisableFootTargets(StateArbiter<FootWeight> inFootState)
		{
			footRJoint.xMotion = ConfigurableJointMotion.Free;
			footRJoint.yMotion = ConfigurableJointMotion.Free;
			footRJoint.zMotion = ConfigurableJointMotion.Free;
			
			footLJoint.xMotion = ConfigurableJointMotion.Free;
			footLJoint.yMotion = ConfigurableJointMotion.Free;
			footLJoint.zMotion = ConfigurableJointMotion.Free;

			inFootState.AddPermanentState(FootWeight.Light, StateArbiter.Priority.Neutral);
		}

		public void EnableFootTargets(StateArbiter<FootWeight> inFootState)
		{
			footRJoint.xMotion = ConfigurableJointMotion.Locked;
			footRJoint.yMotion = ConfigurableJointMotion.Locked;
			footRJoint.zMotion = ConfigurableJointMotion.Locked;
			
			footLJoint.xMotion = ConfigurableJointMotion.Locked;
			footLJoint.yMotion = ConfigurableJointMotion.Locked;
			footLJoint.zMotion = ConfigurableJointMotion.Locked;

			inFootState.AddPermanentState(FootWeight.Heavy, StateArbiter.Priority.Neutral);
		}

		public void ResetPose(ArmAnimationKey armKey, LegAnimationKey legKey, bool resetBaseAndWaist = true)
		{
			// Arm and leg keys are cast to pose IDs in the rig libraries; a key with no matching
			// or fitting pose leaves that rig unchanged.
			m_PoseController?.ApplyPose((int) armKey, HumanPoseController.UpperRigLayer);
			m_PoseController?.ApplyPose((int) legKey, HumanPoseController.LowerRigLayer);
			if (resetBaseAndWaist)
			{
				m_BasePose.Apply(bipedalBase);
				m_WaistPose.Apply(waistTarget);
			}
		}

		public void SetSitForces()
		{
			// Only switches the situation; while sitting, the forces are recomputed on every
			// ApplyForces call.
			m_Situation = ForceSituation.sitting;
		}
		private HumanBodyForces CalculateSitForces()
		{
			Transform pelvisRbTransform = rigidbodies.pelvisRb.transform;
			var sitControlMagnitudes = m_Config.sitControlMagnitudes;
			// Example back force: with a back magnitude of 20 and the back tilted 30 degrees from
			// vertical, the push is up times (20 + 30) / 10 = 5, so leaning further pushes harder.
			// Feet push up plus the pelvis's forward direction, which for a level pelvis is about
			// 1.41 times the foot magnitude. The pelvis pushes down and a quarter as much
			// backward.
			return new HumanBodyForces()
			{
				backForceVec = Vector3.up * (sitControlMagnitudes.back + Vector3.Angle(rigidbodies.backRb.transform.up, Vector3.up)) / 10f,
				footRightForceVec = (Vector3.up + pelvisRbTransform.forward) * sitControlMagnitudes.foot,
				footLeftForceVec = (Vector3.up + pelvisRbTransform.forward) * sitControlMagnitudes.foot,
				pelvisForceVec = (Vector3.down + -pelvisRbTransform.forward / 4) * sitControlMagnitudes.pelvis
			};
		}

		public void SetLimpForces()
		{
			m_Situation = ForceSituation.limp;
		}

		public void SetDefaultForces()
		{
			m_Situation = ForceSituation.normal;
		}
		
		/// <summary>
		/// Every force uses ForceMode.Acceleration, so mass is ignored. The back receives the
		/// situation's back vector plus the constant straightness force, applied at
		/// backStraightPos.
		/// </summary>
		public void ApplyForces()
		{
			var headPosition = m_ForceTargets.headPos.position;
			var leftHandPosition = m_ForceTargets.handLeftPos.position;
			var rightHandPosition = m_ForceTargets.handRightPos.position;
			
			
			var forces = GetCurrentForces();

			rigidbodies.headRb.AddForceAtPosition(k_headForceVec, headPosition, ForceMode.Acceleration);
			rigidbodies.backRb.AddForceAtPosition(forces.backForceVec + k_backStraightForceVec, 
				m_ForceTargets.backStraightPos.position, ForceMode.Acceleration);
			
			rigidbodies.footRightRb.AddForce(forces.footRightForceVec, ForceMode.Acceleration);
			rigidbodies.footLeftRb.AddForce(forces.footLeftForceVec, ForceMode.Acceleration);
			
			rigidbodies.pelvisRb.AddForce(forces.pelvisForceVec, ForceMode.Acceleration);
		}

		public void ApplyHeadForce(Vector3 inImpulse)
		{
			// The vector is applied as a mass-independent acceleration at the head position.
			rigidbodies.headRb.AddForceAtPosition(inImpulse, headPosition.position, ForceMode.Acceleration);
		}

		private enum ForceSituation
		{
			normal,
			sitting,
			limp
		}

		#region Structs
		/// <summary>
		/// Per-situation accelerations for the feet, pelvis and back, added on top of the constant
		/// head and back-straightness forces.
		/// </summary>
		public struct HumanBodyForces
		{
			public Vector3 footRightForceVec;
			public Vector3 footLeftForceVec;
			public Vector3 pelvisForceVec;
			public Vector3 backForceVec;
		}
		#endregion
	}
}
