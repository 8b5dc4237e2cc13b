/*
 * Drives a chain of telescoping ConfigurableJoint segments along their x axis from input signals.
 * StartPower checks that every segment has a live joint, picks an initial input state and sets
 * each joint's limit, anchor and drive. On each power step, OnPower reads the tip joint's position
 * to choose a target. Depending on the part's properties, the target follows the input, oscillates
 * on a cosine or goes to an end stop. OnPower then limits the speed, writes the targets across the
 * segments in proportion, drives the audio and publishes readouts. m_InputState carries the
 * previous step's state so that the step after a release can be told apart.
 */
using System.Linq;
using Beaudio;
using BeauRoutine;
using Lorbetor;
using UnityEngine;

namespace Lorbetor
{
	public class Piston : ControllableBase
	{
		/// <summary>
		/// The average speed of a cosine sweep is 2/π of its peak, so dividing by this makes the
		/// maxVelocity property the peak speed of an oscillation.
		/// </summary>
		const float k_AveOscVelFactor = 2.0f / Mathf.PI;
		const float k_BrakeForceFactor = 1e3f;
		const float k_MaxAudioVelocty = 100.0f;
		const float k_MinForce = 20.0f;
		/// <summary>
		/// Position tolerance used both for counting as home and for resyncing idle segments.
		/// </summary>
		const float k_JointUpdateThreshold = 0.05f;

		/// <summary>
		/// Signal ids handed to the detector, one for each hold, toggle, on or off action in each
		/// direction.
		/// </summary>
		const int k_ForwardHoldSignal = 0;
		const int k_ReverseHoldSignal = 1;
		const int k_ForwardToggleSignal = 2;
		const int k_ReverseToggleSignal = 3;
		const int k_ForwardOnSignal = 4;
		const int k_ReverseOnSignal = 5;
		const int k_OffSignal = 6;

		[Tooltip("Starting from the thickest segment to thinnest segment (e.i. the tip)"), SerializeField] private MultiPartJointBase[] m_DriveJoints = null;

		private SevenWaySignalDetector m_SignalDetector = new SevenWaySignalDetector(
			k_ForwardToggleSignal, k_ForwardOnSignal, k_ForwardHoldSignal,
			k_ReverseToggleSignal, k_ReverseOnSignal, k_ReverseHoldSignal,
			k_OffSignal
		);

		private SevenWaySignalDetector.State m_InputState = SevenWaySignalDetector.State.Off;

		private AudioObject m_AudioObject;
		private AudioHandle m_AudioHandle;

		private Property<float> m_Force, m_Velocity, m_AccelTime;
		private Property<bool> m_StartOn, m_Return, m_Oscillate, m_MapToInput;
		// Player for the engine output from ASR when extending and just ASR RELEASE when retracting
		private BeaudioASRPlayer m_Player;

		public BeaudioASRPlayer audioPlayer { get { return m_Player; } }

		/// <summary>
		/// The oscillation phase and its ramp factor, from 0 to 1; both are reset at each
		/// StartPower.
		/// </summary>
		private float m_OscillateTime = 0.0f;
		private float m_OscillationAccel = 0.0f;
		private float m_RangePerSegment;

		[SerializeField, ReadOnly] private float m_MeasuredPosition;

		/// <summary>
		/// Computed once per power session; while false, OnPower does nothing.
		/// </summary>
		private bool m_CanActuate;

		#region ControllableBase

		public override ControllableBase.Class type { get { return ControllableBase.Class.Piston; } }

		protected override void OnInit()
		{
			m_AudioObject = AudioObject.Require(this);

			m_Force = part.properties.Get<float>("force");
			m_Velocity = part.properties.Get<float>("maxVelocity");
			m_AccelTime = part.properties.Get<float>("accelerationTime");
			m_StartOn = part.properties.Get<bool>("startOn");
			m_Return = part.properties.Get<bool>("returnToOrigin");
			m_Oscillate = part.properties.Get<bool>("oscillate");
			m_MapToInput = part.properties.Get<bool>("mapToInput");
			m_Player = BeaudioASRPlayer.Create(
				AudioEventID.Null,
				AudioEventID.rb_piston_engine_start,
				AudioEventID.rb_piston_engine_release,
				new BeaudioASRPlayer.FadeSettings()
				{
					attackTime = 0f,
					releaseTime = 0.5f
				},
				m_AudioObject
			);

			// Live force edits reach joints that already exist, with the same floor as
			// ConfigureDriveJoints: a force of 5 becomes 20.
			m_Force.OnValueChanged += delegate(float maxForce)
			{
				for (int i = 0; i < m_DriveJoints.Length; i++)
				{
					ConfigurableJoint liveJoint = m_DriveJoints[i].liveJoint;
					if (liveJoint != null)
					{
						JointDrive drive = liveJoint.xDrive;
						drive.maximumForce = Mathf.Max(maxForce, k_MinForce);
						liveJoint.xDrive = drive;
					}
				}
			};
		}

		protected override void OnShutdown()
		{
		}

		protected override void StartPower()
		{
			m_CanActuate = CanActuate();

			if (!m_CanActuate)
			{
				return;
			}

			m_OscillateTime = 0.0f;
			m_OscillationAccel = 0.0f;

			// True when any input is mapped to a hold signal. In that case, and when a script
			// references the part, startOn is ignored and the piston starts off.
			bool referenced = m_ActuatorData.signals.FindIndex(s => s.signal == k_ForwardHoldSignal || s.signal == k_ReverseHoldSignal) != -1;
			m_InputState = m_StartOn.Value && !referenced && !scriptHook.isReferenced ? SevenWaySignalDetector.State.Forward : SevenWaySignalDetector.State.Off;
			// Seeds the detector so its first Detect compares against this starting state.
			m_SignalDetector.Reset(m_InputState);

			if (m_DriveJoints.Length == 0)
			{
				Debug.LogError(string.Format("[{0}] No Drive Joint assigned to Piston.", GetType()), this);
			}

			ConfigureDriveJoints();
		}

		protected override float OnPower(float inPower)
		{
			if (!m_CanActuate)
			{
				return 0f;
			}

			// ***Start Calculation of Speed***
			float deltaTime = Time.fixedDeltaTime;

			float scalar;
			var currentState = m_SignalDetector.Detect(signalListener, out scalar);
			bool engaged = currentState != 0;
			bool wasEngaged = m_InputState != 0;

			// The last segment is the tip, and its position and limit stand for the whole piston.
			ConfigurableJoint toUpdate = m_DriveJoints[m_DriveJoints.Length - 1].liveJoint;
			float position = GetPosition(m_DriveJoints.Last());
			// The range is symmetric about zero, and +max is home, the pose targeted at power-up.
			float max = toUpdate.linearLimit.limit;
			float min = -max;

			// Return is active only while released and more than the tolerance short of max.
			bool bringBackHome = m_Return.Value && engaged == false && position < max - k_JointUpdateThreshold;
			bool shouldOscillate = false;
			bool mapToInput = false;

			float targetPos, srcMaxVelocity, prevTargetVel, currTargetVel, positionThreshold;
			if(engaged)
			{
				float range = max * 2;

				shouldOscillate = m_Oscillate.Value;
				mapToInput = m_MapToInput.Value;

				if (mapToInput)
				{
					// The input magnitude picks the position: a scalar of 0 gives max, and 0.25
					// with max 2 gives Lerp(-2,2,0.75) = 1.
					targetPos = Mathf.Lerp(min, max, 1.0f - Mathf.Abs(scalar));
				}
				else if (shouldOscillate)
				{
					// A zero speed would divide by zero below, so the piston holds where it is.
					if (m_Velocity.Value == 0)
					{
						scalar = 0f;
						targetPos = Mathf.Clamp(position, min, max);
					}
					else
					{
						// The time for one half sweep: a range of 4 at a speed of 2 takes
						// 4/(2·0.637) ≈ 3.14 s.
						float duration = range / (m_Velocity.Value * k_AveOscVelFactor);

						float accelDur = m_AccelTime.Value;
						if (accelDur > 0)
						{
							// Ramps the phase rate from 0 up to full over accelerationTime
							// seconds; the input scalar sets its direction and rate.
							m_OscillationAccel = Mathf.Min(1f, m_OscillationAccel + deltaTime / accelDur);
							m_OscillateTime -= deltaTime * scalar * m_OscillationAccel;
						}
						else
						{
							m_OscillateTime -= deltaTime * scalar;
						}
						// Because the phase starts at 0, cos starts at 1, which maps to max, so
						// oscillation begins from home.
						scalar = Mathf.Cos(m_OscillateTime / duration * Mathf.PI);

						float posFactor = (scalar + 1.0f) * 0.5f;
						targetPos = min + posFactor * range;
					}
				}
				else
				{
					// The input sign picks the end stop: a negative scalar gives max, otherwise
					// min; the speed cap below scales by |scalar|.
					targetPos = (scalar < 0f) ? max : min;
				}
			}
			else
			{
				targetPos = m_Return.Value ? max : Mathf.Clamp(position, min, max);
			}

			float difference = targetPos - position;
			if (bringBackHome || shouldOscillate || mapToInput)
			{
				srcMaxVelocity = m_Velocity.Value;
			}
			else
			{
				// For plain drive, the input strength caps the speed, so a scalar of 0.5 allows
				// half of maxVelocity.
				srcMaxVelocity = Mathf.Abs(scalar) * m_Velocity.Value;
			}
			// Read back from the tip joint with the swap sign undone, so acceleration continues
			// from the last commanded velocity.
			prevTargetVel = toUpdate.targetVelocity.x * (toUpdate.swapBodies ? -1 : 1);
			// The velocity needed to reach the target in a single step, before any limits.
			currTargetVel = difference / deltaTime;

			if (!shouldOscillate || !engaged)
			{
				float accelTime = m_AccelTime.Value;
				if (engaged || bringBackHome)
				{
					if (accelTime > 0)
					{
						float maxDeltaVel = m_Velocity.Value * (deltaTime / accelTime);
						// Limits the change to maxVelocity·dt/accelerationTime each step: a speed
						// of 5, a time of 0.5 and a step of 0.02 allow 0.2 per step, so full speed
						// takes 25 steps.
						currTargetVel = Mathf.MoveTowards(prevTargetVel, currTargetVel, maxDeltaVel);
					}
				}

				// Eases into the target: within 0.1 units the cap shrinks linearly, so a
				// difference of 0.05 halves it.
				srcMaxVelocity *= Mathf.Min(Mathf.Abs(difference), 0.1f) / 0.1f;
			}

			currTargetVel = Mathf.Clamp(currTargetVel, -srcMaxVelocity, srcMaxVelocity);

			float currentVel = GetVelocity(m_DriveJoints.Last());

			// Set target here
			if (bringBackHome || engaged)
			{
				float updatedPos = position + currTargetVel * deltaTime;
				updatedPos = Mathf.Clamp(updatedPos, min, max);
				for (int i = 0; i < m_DriveJoints.Length; i++)
				{
					float outputPos, outputSpeed;
					if (i == m_DriveJoints.Length - 1)
					{
						outputPos = Mathf.Lerp(0f, updatedPos, (i + 1f) / m_DriveJoints.Length);
						outputSpeed = Mathf.Lerp(0f, currTargetVel, (i + 1f) / m_DriveJoints.Length);
					}
					else
					{
						outputPos = Mathf.Lerp(0f, position, (i + 1f) / m_DriveJoints.Length);
						outputSpeed = Mathf.Lerp(0f, currentVel, (i + 1f) / m_DriveJoints.Length);
					}

					ConfigurableJoint joint = m_DriveJoints[i].liveJoint;
					float swap = joint.swapBodies ? -1f : 1f;

					// The sign is flipped for joints with swapped bodies, because their axis runs
					// the other way.
					joint.targetPosition = new Vector3(outputPos * swap, 0f, 0f);
					joint.targetVelocity = new Vector3(outputSpeed * swap, 0f, 0f);
				}
			}
			else if (wasEngaged || m_Return.Value == true && !bringBackHome)
			{
				// NOTE: This case is a bit strange in the first place. Previously just moved to next objective but
				// now we move it ourselves...
				float updatedPos = m_Return.Value ? max : position;
				updatedPos = Mathf.Clamp(updatedPos, min, max);
				for (int i = 0; i < m_DriveJoints.Length; i++)
				{
					ConfigurableJoint joint = m_DriveJoints[i].liveJoint;
					float outputPos = Mathf.Lerp(0f, updatedPos, (i + 1f) / m_DriveJoints.Length);
					float swap = joint.swapBodies ? -1f : 1f;

					joint.targetPosition = new Vector3(outputPos * swap, 0f, 0f);
					joint.targetVelocity = Vector3.zero;
				}
			}
			else if (Mathf.Abs(position - m_DriveJoints.Last().liveJoint.targetPosition.x) > k_JointUpdateThreshold)
			{
				// Idle with the tip target drifted from the measured position, so the segments
				// before the tip are resynced to where they actually are.
				for (int i = 0; i < m_DriveJoints.Length - 1; ++i)
				{
					ConfigurableJoint joint = m_DriveJoints[i].liveJoint;
					float outputPos = Mathf.Lerp(0f, position, (i + 1f) / m_DriveJoints.Length);
					float swap = joint.swapBodies ? -1f : 1f;

					joint.targetPosition = new Vector3(outputPos * swap, 0f, 0f);
					joint.targetVelocity = (Vector3.right * GetVelocity(m_DriveJoints[i]));
				}
			}

			// ***End Calculation of Speed***

			// ***Audio Handling***
			const float minValue = 0.005f;
			// Compares the measured speed with the commanded speed, so sound plays only while the
			// piston is actually following its command.
			bool moving = Mathf.Abs(currentVel / currTargetVel) >= minValue;

			if (engaged && moving)
			{
				// Below a speed of 35, extending plays the loop event and retracting plays the ASR
				// player, each stopping the other. Faster oscillation uses only the ASR player.
				if (!shouldOscillate || (shouldOscillate && m_Velocity.Value < 35f))
				{
					if (currTargetVel > 0.1f && !m_AudioHandle.IsPlaying())
					{
						m_AudioHandle = AudioEngine.PostEvent(AudioEventID.rb_piston_loop, m_AudioObject, AudioEventFlags.Default);
						m_Player.Stop();
					}
					else if (currTargetVel < -0.1f && !m_Player.IsPlaying)
					{
						m_AudioHandle.Stop();
						m_Player.Play();
					}
				}
				else if (m_Velocity.Value > k_MinForce && !m_Player.IsPlaying)
				{
					m_Player.Play();
				}
			}
			else
			{
				StopAudioEvent();
				m_Player.Stop();
				m_AudioHandle.Stop();
			}

			// Near-zero commanded speed silences both sources even while engaged.
			if (Mathf.Abs(currTargetVel) <= 0.1f)
			{
				m_Player.Stop();
				m_AudioHandle.Stop();
			}

			if (m_AudioHandle.IsPlaying())
			{
				float currentVelocityMagnitude = GetVelocity(m_DriveJoints.Last());
				// The loop's parameter is the tip velocity divided by 100.
				m_AudioObject.Params.SetRealtime(AudioParameterID.rb_piston_velocity_percentage, currentVelocityMagnitude / k_MaxAudioVelocty);
			}
			// ***End Audio Handling***

			m_InputState = currentState;
			m_MeasuredPosition = position;

			if (scriptHook.isReferenced)
			{
				// Normalised so that home (max) reads 0 and full travel (min) reads 1.
				scriptHook.readoutData["position"] = Mathf.InverseLerp(max, min, position);
				scriptHook.readoutData["velocity"] = GetVelocity(m_DriveJoints.Last());
			}

			// Returns 0 in every path.
			return 0f;
		}

		protected override void EndPower()
		{
			StopAudioEvent();
		}

		#endregion // ControllableBase

		private bool CanActuate()
		{
			// Could "hole" in joint chain on save
			for (int i = 0; i < m_DriveJoints.Length; i++)
			{
				if (m_DriveJoints[i].liveJoint == null)
				{
					return false;
				}
			}

			return true;
		}

		private void ConfigureDriveJoints()
		{
			// Used to shift jointPoints closer together
			// Smallest 25%, second 50%, and largest 75%
			// This way each segment is aligned
			float decrementFactor = m_DriveJoints.Length > 1 ? 2 : 1;

			for (int i = 0; i < m_DriveJoints.Length; i++)
			{
				ConfigurableJoint joint = m_DriveJoints[i].liveJoint;

				float swap = joint.swapBodies ? -1f : 1f;
				// Subscaled segment
				float ratio = (part.resizer.size.z * (i + 1) - decrementFactor * ((i + 1f) / m_DriveJoints.Length)) * 0.5f;

				// Scaled by the robot scale so the limit matches world-space travel.
				joint.linearLimit = new SoftJointLimit { limit = ratio * part.robot.scale };

				Vector3 toFurthestPoint = joint.anchor + joint.axis * ratio;

				Transform partA = m_DriveJoints[i].GetPartA().roBit.rigidbody.transform;
				Transform partB = m_DriveJoints[i].GetPartB().roBit.rigidbody.transform;
				// Puts B's connected anchor at the point ratio along the axis from A's anchor,
				// mapped into B's space, so the current pose measures as an offset along the axis.
				joint.connectedAnchor = partB.InverseTransformPoint(partA.TransformPoint(toFurthestPoint));

				// Starts each joint at the positive end of its limit, the home that OnPower
				// returns to.
				joint.targetPosition = new Vector3(joint.linearLimit.limit * swap, 0f);

				JointDrive drive = joint.xDrive;
				drive.positionSpring = 1e30f; // NOTE: Not using actual spring, if we do just set this back to float.PositiveInfinity
				// The damper is tied to the spring at 10% of its value.
				drive.positionDamper = drive.positionSpring * 0.1f;

				drive.maximumForce = Mathf.Max(m_Force.Value, k_MinForce);
				joint.xDrive = drive;
			}
		}

		private float GetPosition(MultiPartJointBase inJoint)
		{
			ConfigurableJoint liveJoint = inJoint.liveJoint;

			Transform partA = inJoint.GetPartA().roBit.rigidbody.transform;
			Transform bodyB = inJoint.GetPartB().roBit.rigidbody.transform;

			Vector3 axis = partA.TransformDirection(liveJoint.axis);
			Vector3 ptA = partA.TransformPoint(liveJoint.anchor);
			Vector3 ptB = bodyB.TransformPoint(liveJoint.connectedAnchor);

			// A signed offset of B's connected anchor from A's anchor, measured along A's
			// world-space joint axis.
			return Vector3.Dot((ptB - ptA), axis);
		}

		private float GetVelocity(MultiPartJointBase inJoint)
		{
			ConfigurableJoint liveJoint = inJoint.liveJoint;

			Rigidbody bodyA = inJoint.GetPartA().roBit.rigidbody;
			Rigidbody bodyB = inJoint.GetPartB().roBit.rigidbody;

			Vector3 axis = bodyA.transform.TransformDirection(liveJoint.axis);
			Vector3 relativeVel = bodyB.velocity - bodyA.velocity;

			// B's velocity relative to A, projected on the same axis as GetPosition.
			return Vector3.Dot(relativeVel, axis);
		}

		private void StopAudioEvent()
		{
			m_Player.Stop();

			// The loop and its velocity parameter fade out over 0.25 s, and only while the audio
			// object still exists.
			if (m_AudioObject)
			{
				m_AudioHandle.Stop(0.25f, Curve.Linear);
				m_AudioObject.Params.SetRealtime(AudioParameterID.rb_piston_velocity_percentage, 0.0f, 0.25f, Curve.Linear);
			}
		}
	}
}
