/*
 * Drives a physics arm with three joints (shoulder, elbow and a support strut) toward a goal point
 * each time Actuate is called. Awake caches the default pole and subscribes to transmitter start
 * and stop messages. SetPowered then resets the goal and collects the transmitters already
 * transmitting, and the message handlers keep that list current. Actuate sets each joint's drive
 * strength from the power input and picks a goal: the mean of the listed transmitters' goals, or
 * the stored default goal. It solves a two-bone chain and turns each bone's desired orientation
 * into a joint target rotation and angular velocity. The default goal follows the reached wrist
 * point, so the arm holds its last pose when input stops.
 */
using System;
using BeauCast;
using BeauRoutine;
using Beaudio;
using BeauUtil;
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Lorbetor
{
	[Obsolete]
	public class IKArmControl : MonoBehaviour
	{
		[SerializeField] private IKArm m_Part;

		[Space]
		[SerializeField, FormerlySerializedAs("force")] private float m_Force = 10000;
		/// <summary>
		/// Upper bound, in degrees per second, on the target angular velocity UpdateJoint gives
		/// each joint.
		/// </summary>
		[SerializeField, FormerlySerializedAs("maxAngularVelocity")] private float m_MaxAngularVelocity = 200;
		/// <summary>
		/// Gap angle in degrees below which UpdateJoint scales the speed cap down linearly; at or
		/// above it the full cap applies.
		/// </summary>
		[SerializeField, FormerlySerializedAs("rampAngle")] private float m_RampAngle = 15;

		[Space]
		[SerializeField] private Transform m_Root = null;
		[SerializeField] private Part m_UpperArm = null;
		[SerializeField] private MultiPartJointBase m_ShoulderJoint = null;
		[SerializeField] private Part m_ForeArm = null;
		[SerializeField] private MultiPartJointBase m_ElbowJoint = null;
		[SerializeField] private Part m_Support = null;
		[SerializeField] private MultiPartJointBase m_SupportJoint = null;

		[Space]
		[SerializeField] private Transform m_Wrist = null;
		/// <summary>
		/// SetPowered(false) restores this from m_DefaultPole.
		/// </summary>
		[SerializeField, Tooltip("In root space")] private Vector3 m_Pole = new Vector3();
		/// <summary>
		/// Lengths are unscaled; Actuate multiplies them by the robot scale before solving.
		/// </summary>
		[SerializeField] private float m_UpperArmLength = 1;
		[SerializeField] private float m_ForeArmLength = 1;

		/// <summary>
		/// Goal in root space used when no transmitter is driving the arm; Actuate overwrites it
		/// with the reached wrist point while transmitters drive.
		/// </summary>
		private Vector3 m_DefaultGoal;
		private Vector3 m_DefaultPole;

		private Messenger m_Messenger;

		private AudioHandle m_AudioHandle;
		private AudioObject m_AudioObject;

		/// <summary>
		/// Transmitters currently steering the arm: filled by SetPowered and the start message,
		/// emptied by the stop message and by powering off.
		/// </summary>
		private List<IIKTransmitter> m_Transmitters = new List<IIKTransmitter>(4);

		/// <summary>
		/// World-space goal for the current step.
		/// </summary>
		private Vector3 m_ActiveGoal;

		private void Awake()
		{
			m_DefaultGoal = m_Root.InverseTransformVector(m_Wrist.position);
			// Keeping the inspector pole lets SetPowered(false) put it back.
			m_DefaultPole = m_Pole;

			m_Messenger = Messenger.Require(this);
			// The handlers check only that the robot exists and is not frozen, not whether the arm
			// is powered.
			m_Messenger.Register<Transmitter>(Transmitter.Message.StartedTransmitting, OnStartedTransmitting);
			m_Messenger.Register<Transmitter>(Transmitter.Message.StoppedTransmitting, OnStoppedTransmitting);

			m_AudioObject = AudioObject.Require(this);
		}

		public void SetPowered(bool inPowered)
		{
			// Powering on needs either the microcontroller setting off or at least one script hub
			// on the robot; if neither holds, the goal and transmitter list are left unchanged.
			if (inPowered && (!GameSettings.properties.requireMicrocontrollers.Value || m_Part.robot.scriptHubs.Count > 0))
			{
				// Set to default
				m_DefaultGoal = new Vector3(0, 0, m_UpperArmLength + m_ForeArmLength);
				// The default goal is the point straight along the root's forward axis at full
				// reach, e.g. lengths 1 and 1 give (0, 0, 2) in root space; the active goal is
				// that point in world space.
				m_ActiveGoal = m_Root.TransformPoint(m_DefaultGoal);

				// Start using existing transmitters
				ReadOnlyCollection<Transmitter> activeTransmitters = m_Part.robot.manager.transmitterManager.activeTransmitters;
				// Only transmitters already in the Transmitting state are added here; later ones
				// arrive through OnStartedTransmitting.
				for (int i = 0, cnt = activeTransmitters.Count; i < cnt; i++)
				{
					if (activeTransmitters[i].state == Transmitter.State.Transmitting)
					{
						TryAddInputs(activeTransmitters[i]);
					}
				}
			}
			else if (!inPowered)
			{
				m_Pole = m_DefaultPole;
				StopAudioEvent();
				// Clearing here means the next power-on rebuilds the list from the transmitter
				// manager.
				m_Transmitters.Clear();
			}
		}

		/// <summary>
		/// Applies one layer to the colliders of every RoBit on the robot.
		/// </summary>
		private void SetColliderLayer(int layer)
		{
			IList<RoBit> roBits = m_Part.robot.roBits;
			for (int i = 0; i < roBits.Count; i++)
			{
				roBits[i].SetColliderLayer(layer);
			}
		}

		/// <summary>
		/// Called with the power input; returns the sum of the shoulder torque and elbow force
		/// magnitudes reported by the joints.
		/// </summary>
		public float Actuate(float inPower)
		{
			ConfigurableJoint shoulder = m_ShoulderJoint.liveJoint;
			// Drive strength is set before solving so all three joints share the same power
			// scaling.
			SetJointDrive(shoulder, inPower);

			ConfigurableJoint elbow = m_ElbowJoint.liveJoint;
			SetJointDrive(elbow, inPower);

			ConfigurableJoint support = m_SupportJoint.liveJoint;
			SetJointDrive(support, inPower);

			Transform shoulderTransform = m_UpperArm.cachedTransform;
			Transform elbowTransform = m_ForeArm.cachedTransform;
			Transform supportTransform = m_Support.cachedTransform;

			// Arm lengths follow the robot scale, e.g. scale 2 turns lengths 1 and 1 into 2 and 2.
			float scale = m_Part.robot.scale;
			float upperLength = m_UpperArmLength * scale;
			float foreLength = m_ForeArmLength * scale;

			HotKeyManager hotKeyManager = HotKeyManager.I;

			// Transmitter goals count only while the hotkey context is current and active;
			// otherwise the arm heads back toward the stored default goal.
			if (m_Transmitters.Count == 0 || !hotKeyManager.IsContextCurrentAndActive())
			{
				// Default goal
				m_ActiveGoal = m_Root.TransformPoint(m_DefaultGoal);
			}
			else
			{
				// Hide robot
				SetColliderLayer(2);

				// Average target locations
				Vector3 active = new Vector3();
				// The collider layer is 2 only while GetIKGoal runs and returns to 0 right after;
				// each list entry has equal weight, so goals (0,0,0) and (2,0,4) give (1,0,2).
				for (int i = 0; i < m_Transmitters.Count; i++)
				{
					active += m_Transmitters[i].GetIKGoal();
				}
				// The count is nonzero in this branch, so the division is defined.
				active /= m_Transmitters.Count;
				m_ActiveGoal = active;

				// Show robot
				SetColliderLayer(0);
			}

			Vector3 shoulderPos = shoulderTransform.position;
			// The pole is stored in root space and turned into a world point so it moves with the
			// robot.
			Vector3 pole = m_Root.TransformPoint(m_Pole);
			// SimpleIK yields the upper arm's forward and up directions, which feed both the
			// shoulder target and the elbow position below.
			SimpleIK.Solve(shoulderPos, upperLength, foreLength, m_ActiveGoal, pole, out Vector3 fore, out Vector3 up);

			// Update shoulder
			UpdateJoint(shoulder, m_Root, shoulderTransform, ref fore, ref up, m_MaxAngularVelocity);

			// Get effector position
			Quaternion shoulderRot = Quaternion.LookRotation(fore, up);
			// The elbow is computed from the solved shoulder direction rather than read from the
			// forearm transform.
			Vector3 elbowPos = shoulderPos + shoulderRot * Vector3.forward * upperLength;

			// Update elbow
			Vector3 foreArmForward = m_ActiveGoal - elbowPos;
			// The forearm points straight from the computed elbow to the goal, so an out-of-reach
			// goal leaves the effector short along that line.
			foreArmForward.Normalize();
			// The forearm reuses the upper arm's up direction, so both bones share one up
			// reference.
			Vector3 foreArmUp = shoulderRot * Vector3.up;
			UpdateJoint(elbow, shoulderTransform, elbowTransform, ref foreArmForward, ref foreArmUp, m_MaxAngularVelocity);

			Vector3 effectorPos = elbowPos + Quaternion.LookRotation(foreArmForward, foreArmUp) * Vector3.forward * foreLength;

			// Update Support
			Vector3 supportForward = effectorPos - shoulderPos;
			// The support strut spans from shoulder to effector, so its direction is that vector
			// normalised.
			float supportMagnitude = supportForward.magnitude;
			supportForward /= supportMagnitude;

			// The support reuses the solver's up vector from the shoulder step.
			UpdateJoint(support, m_Root, supportTransform, ref supportForward, ref up, m_MaxAngularVelocity);

			// DEBUG
			Debug.DrawLine(shoulderPos, m_ActiveGoal, Color.blue);
			Debug.DrawLine(shoulderPos, elbowPos, Color.red);
			Debug.DrawLine(elbowPos, effectorPos, Color.red);

			// Update default
			if (m_Transmitters.Count != 0 && hotKeyManager.IsContextCurrentAndActive())
			{
				// Storing the reached point in root space means that when transmitters stop or the
				// context ends, the default goal keeps the arm where it was.
				m_DefaultGoal = m_Root.InverseTransformPoint(effectorPos);
			}

			// Return power
			return shoulder.currentTorque.magnitude + elbow.currentForce.magnitude;
		}

		/// <summary>
		/// Turns a desired world forward and up pair into a joint target rotation relative to root
		/// and sets a target angular velocity toward it; look and up are only read.
		/// </summary>
		private void UpdateJoint(ConfigurableJoint joint, Transform root, Transform refTransform,
			ref Vector3 look, ref Vector3 up, float maxVel)
		{
			Quaternion target = Quaternion.Inverse(Quaternion.LookRotation(root.InverseTransformVector(look),
				root.InverseTransformVector(up)));
			Quaternion local = Quaternion.LookRotation(root.InverseTransformVector(refTransform.forward), root.InverseTransformVector(refTransform.up));
			// diff combines the inverse desired orientation with the current one, both in root
			// space, so its angle is how far the bone still has to turn.
			Quaternion diff = target * local;

			diff.ToAngleAxis(out float gapAngle, out Vector3 gapAxis);
			// ToAngleAxis gives angles from 0 to 360, so a gap over 180 is taken the short way:
			// 350 degrees becomes 10 about the negated axis.
			if (gapAngle > 180f || gapAngle < -180f)
			{
				gapAxis = -gapAxis;
				gapAngle = 360f - gapAngle;
			}

			// The speed cap ramps with the gap: with ramp 15 and cap 200, a 5 degree gap allows
			// about 66.7 degrees per second.
			maxVel *= Mathf.Min(Mathf.Abs(gapAngle), m_RampAngle) / m_RampAngle;
			// The wanted speed closes the gap in one step and is clamped to the cap: 5 degrees
			// over 0.02 s is 250, clamped to 66.7.
			float angVel = Mathf.Clamp(gapAngle / Time.deltaTime, -maxVel, maxVel);

			// Joint angular velocity is in radians per second, hence Deg2Rad.
			joint.targetAngularVelocity = gapAxis * (angVel * Mathf.Deg2Rad);
			joint.targetRotation = target;
		}

		/// <summary>
		/// E.g. force 10000 and power 0.5 give a force cap of 5000, a damper of 10000 and a spring
		/// of 100.
		/// </summary>
		private void SetJointDrive(ConfigurableJoint joint, float inPower)
		{
			// JointDrive is a struct, so it is copied, edited and written back for the change to
			// reach the joint.
			JointDrive drive = joint.slerpDrive;
			drive.maximumForce = m_Force * inPower;
			drive.positionDamper = m_Force;
			drive.positionSpring = m_Force * 0.01f;
			joint.slerpDrive = drive;
		}

		private void StopAudioEvent()
		{
			// Unity's bool test skips this when the audio object is missing or destroyed.
			if (m_AudioObject)
			{
				m_AudioHandle.Stop(0.25f);
				m_AudioObject.Params.SetRealtime(-202991116, 0, 0.25f);
			}
		}

		private void OnStartedTransmitting(Transmitter inTransmitter)
		{
			// Messages are ignored while the robot is missing or frozen.
			if (m_Part.robot && !m_Part.robot.isFrozen)
			{
				TryAddInputs(inTransmitter);
			}
		}

		private void OnStoppedTransmitting(Transmitter inTransmitter)
		{
			if (m_Part.robot && !m_Part.robot.isFrozen)
			{
				TryRemoveInputs(inTransmitter);
			}
		}

		private void TryAddInputs(Transmitter inTransmitter)
		{
			// Only transmitters that implement IIKTransmitter supply a goal; others are ignored.
			if (inTransmitter is IIKTransmitter transmitter)
			{
				m_Transmitters.Add(transmitter);
			}
		}

		private void TryRemoveInputs(Transmitter inTransmitter)
		{
			if (inTransmitter is IIKTransmitter transmitter)
			{
				// List.Remove drops only the first matching entry.
				m_Transmitters.Remove(transmitter);
			}
		}

		private void OnDrawGizmos()
		{
			if (m_Root)
			{
				// Drawing in root space lets the pole and default goal, both stored in root space,
				// be drawn at their raw values.
				Gizmos.matrix = m_Root.localToWorldMatrix;
				Gizmos.color = Color.magenta;
				Gizmos.DrawSphere(m_Pole, 0.1f);

				Gizmos.color = Color.green;
				Gizmos.DrawSphere(m_DefaultGoal, 0.1f);
			}
		}
	}
}
