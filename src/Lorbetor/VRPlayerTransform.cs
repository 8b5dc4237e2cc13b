/*
 * Lets a player move, turn and rescale their VR rig, either with two-hand gestures or by riding
 * along with a chosen robot. While two control hands are held, TransformRoutine first listens for
 * which gesture the hands start (translate, scale or rotate). It then runs one per-frame routine
 * that rewrites m_Transform's pose and the scale property. Separately, SetTarget snapshots the rig
 * and starts a step or smooth follow routine that moves m_PlayerTransform after the target each
 * frame. Awake must run before OnEnable, since InitTargeting fills the settings properties that
 * OnEnable subscribes to.
 */
using UnityEngine;
using System.Collections.Generic;
using BeauRoutine;
using BeauCast;

namespace Lorbetor {
	/// <summary>
	/// Unity component for manipulating the dimensions and geometry of a VR player.
	/// </summary>
	public class VRPlayerTransform : MonoBehaviour {
		/// <summary>
		/// Free applies translate, rotate and scale together; Lock, chosen while a trigger is held,
		/// applies only the one gesture that crossed its threshold first.
		/// </summary>
		public enum Mode {
			Free,
			Lock
		}

		public enum State {
			Idle,
			Listening,
			Transforming,

			/// <summary>
			/// Alias: Inactive and Idle share one value, so a switch cannot list both.
			/// </summary>
			Inactive = Idle
		}

		#region Inspector

		/// <summary>
		/// Per-frame fraction used by smooth following: at 0.8, each frame closes 80% of the
		/// remaining gap to the target.
		/// </summary>
		[SerializeField] private float m_SmoothLerp = 0.8f;
		/// <summary>
		/// Compared against the target rigidbody's angular velocity, which Unity reports in radians
		/// per second; above it, step rotation is held back.
		/// </summary>
		[SerializeField] private float m_AngularVelocityThreshold = 7;
		[Header("Target")]
		[SerializeField] private VRPlayerTargetUI m_TargetUI;

		[Header("Transform")]
		[SerializeField] private LayerMask m_TransformMask;
		/// <summary>
		/// Local scale of the rig at scale 1; step radius and height settings are multiplied by it
		/// too, so a radius setting of 0.5 means 5 units.
		/// </summary>
		[SerializeField] private float m_BaseScale = 10;
		[SerializeField] private float m_MinScaleFactor = 0.1f;
		[SerializeField] private float m_MaxScaleFactor = 10;
		[SerializeField] private float m_TranslateThreshold = 0.1f;
		[SerializeField] private float m_TranslateFactor = 2;
		[SerializeField] private float m_RotateThreshold = 5;
		[SerializeField] private float m_ScaleThreshold = 0.1f;
		/// <summary>
		/// Multiplies all three gesture thresholds in Lock mode, so locked gestures need more hand
		/// movement before they commit.
		/// </summary>
		[SerializeField] private float m_LockThresholdFactor = 2;
		[SerializeField] private float m_LowPassFilter = 0.65f;

		#endregion // Inspector

		#region Settings

		/// <summary>
		/// center is the rigidbody's center of mass in the target's local space. forward is the
		/// player's forward at acquisition, stored target-local so later target turns rotate it.
		/// centerHeight is the center's height above the player origin at that moment.
		/// </summary>
		private struct Target {
			public bool active;
			public Transform transform;
			public Rigidbody rigidbody;
			public Vector3 center;
			public float centerHeight;
			public Vector3 forward;
		}

		private GameSettingsProperties.VRTargetModeProperty m_TargetMode;
		private FloatProperty m_StepRadius;
		private FloatProperty m_StepHeight;
		private BoolProperty m_StepRotation;
		private FloatProperty m_StepAngle;
		private BoolProperty m_StepPivotTarget;

		private BoolProperty m_ShowTargetUI;

		private BoolProperty m_SmoothRotation;
		private BoolProperty m_SmoothPivotTarget;

		/// <summary>
		/// Snapshot of m_Transform's local pose and scale, taken when a target is acquired and
		/// restored when it is cleared.
		/// </summary>
		private Vector3 m_TargetlessPosition;
		private Quaternion m_TargetlessRotation;
		private float m_TargetlessScale;

		private Target m_Target;
		private Routine m_TargetRoutine;

		/// <summary>
		/// Called from Awake; caches the settings properties and starts with the target UI hidden.
		/// </summary>
		private void InitTargeting() {
			if (m_TargetUI != null) {
				m_TargetUI.gameObject.SetActive(false);
			}

			GameSettingsProperties props = GameSettings.properties;
			m_TargetMode = props.vrTargetMode;
			m_StepRadius = props.vrTargetRadius;
			m_StepHeight = props.vrTargetHeight;
			m_StepRotation = props.vrAutoStepTargetRotation;
			m_StepAngle = props.vrTargetAngle;
			m_ShowTargetUI = props.vrTargetUI;
			m_StepPivotTarget = props.vrStepPivotTarget;
			m_SmoothRotation = props.vrSmoothTargetRotation;
			m_SmoothPivotTarget = props.vrSmoothPivotTarget;
		}

		/// <summary>
		/// Subscriptions happen only when a target UI exists. Radius, height and angle are pushed
		/// once right away, so the UI matches the current settings before any change event fires.
		/// </summary>
		private void OnEnable() {
			if (m_TargetUI != null) {
				m_TargetMode.OnValueChanged += OnTargetModeChanged;

				m_StepRadius.OnValueChanged += OnRadiusChanged;
				OnRadiusChanged(m_StepRadius.Value);
				m_StepHeight.OnValueChanged += OnHeightChanged;
				OnHeightChanged(m_StepHeight.Value);

				m_StepRotation.OnValueChanged += OnStepRotationChanged;
				m_StepAngle.OnValueChanged += OnAngleChanged;
				OnAngleChanged(m_StepAngle.Value);

				m_ShowTargetUI.OnValueChanged += OnShowUIChanged;

				UpdateTargetUI();
			}
		}

		/// <summary>
		/// Mirrors OnEnable under the same m_TargetUI check, so every handler added there is
		/// removed.
		/// </summary>
		private void OnDisable() {
			if (m_TargetUI != null) {
				m_TargetMode.OnValueChanged -= OnTargetModeChanged;

				m_StepRadius.OnValueChanged -= OnRadiusChanged;
				m_StepHeight.OnValueChanged -= OnHeightChanged;

				m_StepRotation.OnValueChanged -= OnStepRotationChanged;
				m_StepAngle.OnValueChanged -= OnAngleChanged;

				m_ShowTargetUI.OnValueChanged -= OnShowUIChanged;
			}
		}

		/// <summary>
		/// Swaps the running follow routine for the new mode; any other mode, or no active target,
		/// stops following.
		/// </summary>
		private void OnTargetModeChanged(VRTargetMode inValue) {
			if (m_Target.active && m_TargetMode.Value == VRTargetMode.Step) {
				m_TargetRoutine.Replace(this, StepFollowRoutine());
			} else if (m_Target.active && m_TargetMode.Value == VRTargetMode.Smooth) {
				m_TargetRoutine.Replace(this, SmoothFollowRoutine());
			} else {
				m_TargetRoutine.Stop();
			}

			UpdateTargetUI();
		}

		private void OnStepPositionChanged(bool inValue) {
			UpdateTargetUI();
		}

		private void OnRadiusChanged(float inValue) {
			m_TargetUI.SetRadius(inValue * m_BaseScale);
		}

		private void OnHeightChanged(float inValue) {
			m_TargetUI.SetHeight(inValue * m_BaseScale);
		}

		private void OnStepRotationChanged(bool inValue) {
			UpdateTargetUI();
		}

		private void OnAngleChanged(float inValue) {
			m_TargetUI.SetAngleLimit(inValue);
		}

		private void OnShowUIChanged(bool inValue) {
			UpdateTargetUI();
		}

		/// <summary>
		/// The UI shows only with an active target, the show setting on and Step mode, since only
		/// step following feeds it positions and angles.
		/// </summary>
		private void UpdateTargetUI() {
			if (m_TargetUI != null) {
				bool bVisible = m_Target.active && m_ShowTargetUI.Value && m_TargetMode.Value == VRTargetMode.Step;
				m_TargetUI.gameObject.SetActive(bVisible);
				if (bVisible) {
					m_TargetUI.SetAngleVisible(m_StepRotation.Value);
					m_TargetUI.SetRadiusVisible(true);
				}
			}
		}

		/// <summary>
		/// Passing null, or a robot whose followed transform is inactive in the hierarchy, clears
		/// the target. For RoBits robots the biggest rigidbody is followed rather than the robot
		/// root.
		/// </summary>
		public void SetTarget(Robot inRobot) {
			Transform newTransform = null;
			Rigidbody newRigidbody = null;

			if (inRobot != null) {
				if (inRobot.usingRoBits) {
					newRigidbody = inRobot.FindBiggestRigidbody();
					newTransform = newRigidbody.transform;
				} else {
					newTransform = inRobot.cachedTransform;
					newRigidbody = inRobot.rigidbody;
				}

				if (!newTransform.gameObject.activeInHierarchy) {
					newTransform = null;
				}
			}

			// Returning on the same transform keeps a repeat call from overwriting the targetless
			// snapshot with a pose taken while following.
			if (m_Target.transform == newTransform) {
				return;
			}

			if (newTransform == null) {
				m_TargetRoutine.Stop();

				m_Target.active = false;
				m_Target.transform = null;
				m_Target.rigidbody = null;

				// Following moves m_PlayerTransform, so it is zeroed locally, and m_Transform gets
				// back the pose saved before following began.
				m_PlayerTransform.localPosition = Vector3.zero;
				m_PlayerTransform.localRotation = Quaternion.identity;

				m_Transform.localPosition = m_TargetlessPosition;
				m_Transform.localRotation = m_TargetlessRotation;
				scale = m_TargetlessScale;
			} else {
				m_TargetlessPosition = m_Transform.localPosition;
				m_TargetlessRotation = m_Transform.localRotation;
				m_TargetlessScale = scale;

				m_Target.active = true;
				m_Target.transform = newTransform;
				m_Target.rigidbody = newRigidbody;
				// Stored in local spaces so the values move and turn with the target.
				m_Target.center = newTransform.InverseTransformPoint(newRigidbody.worldCenterOfMass);
				m_Target.forward = m_Target.transform.InverseTransformDirection(m_PlayerTransform.forward);

				// Example: if the center of mass sits 1.2 units above the player origin,
				// centerHeight is 1.2, and the follow routines then keep the player origin 1.2
				// below the center.
				Vector3 targetWorldCenter = m_Target.transform.TransformPoint(m_Target.center);
				Vector3 playspaceLocalCenter = m_PlayerTransform.InverseTransformPoint(targetWorldCenter);
				m_Target.centerHeight = playspaceLocalCenter.y;

				if (m_TargetMode.Value == VRTargetMode.Step) {
					m_TargetRoutine.Replace(this, StepFollowRoutine());
				} else if (m_TargetMode.Value == VRTargetMode.Smooth) {
					m_TargetRoutine.Replace(this, SmoothFollowRoutine());
				}
			}

			UpdateTargetUI();
		}

		/// <summary>
		/// Moves m_PlayerTransform onto the target while putting m_Transform back at its previous
		/// world pose, so the view does not jump when a gesture starts. The w component of
		/// GetTargetPosition is dropped by the conversion to Vector3.
		/// </summary>
		private void CenterTarget() {
			Vector3 currentPosition = m_Transform.position;
			Quaternion currentRotation = m_Transform.rotation;
			m_PlayerTransform.SetPositionAndRotation(GetTargetPosition(), GetTargetRotation());
			m_Transform.SetPositionAndRotation(currentPosition, currentRotation);
		}

		/// <summary>
		/// Each frame may snap the player by a whole step and reports the target position and angle
		/// to the UI; the loop ends by itself once the target is cleared.
		/// </summary>
		private System.Collections.IEnumerator StepFollowRoutine() {
			while (m_Target.active) {
				Vector3 nextPos = UpdateStepPosition();
				// NaN tells the UI there is no angle to show, either because step rotation is off
				// or because UpdateStepRotation cannot step.
				float targetAngle = float.NaN;
				if (m_StepRotation.Value) {
					m_TargetUI.SetAngleLimit(m_StepAngle.Value);
					targetAngle = UpdateStepRotation();
				}
				m_TargetUI.SetTargetPosition(nextPos, targetAngle);
				yield return null;
			}
		}

		private System.Collections.IEnumerator SmoothFollowRoutine() {
			while (m_Target.active) {
				UpdateSmoothPosition();
				if (m_SmoothRotation.Value) {
					UpdateSmoothRotation();
				}
				yield return null;
			}
		}

		/// <summary>
		/// Snaps only when the target leaves a cylinder around the player. Example: a radius
		/// setting of 0.5 with base scale 10 gives radSquared 25. A planar offset of 6 units (36)
		/// triggers a snap, while 4 units (16) does not. The ground-snapped position is returned
		/// even when no snap happens.
		/// </summary>
		private Vector3 UpdateStepPosition() {
			Vector3 targetPoint = m_Target.transform.TransformPoint(m_Target.center);
			Vector3 currentPosition = m_PlayerTransform.position;

			Vector3 planar = new Vector3(targetPoint.x, currentPosition.y, targetPoint.z);

			float radSquared = Mathf.Pow(m_BaseScale * m_StepRadius.Value, 2);
			float height = m_BaseScale * m_StepHeight.Value;
			Vector4 targetPos = GetTargetPosition();
			// The vertical test compares the target center, minus its stored height offset,
			// against the player's height.
			if ((planar - currentPosition).sqrMagnitude >= radSquared || Mathf.Abs(targetPoint.y - m_Target.centerHeight - currentPosition.y) >= height) {
				m_PlayerTransform.position = targetPos;
			}

			return targetPos;
		}

		private Vector3 UpdateSmoothPosition() {
			Vector3 targetPoint = m_Target.transform.TransformPoint(m_Target.center);
			// Keeps the original vertical offset between the player origin and the target center.
			targetPoint.y -= m_Target.centerHeight;
			
			m_PlayerTransform.position = Vector3.Lerp(m_PlayerTransform.position, targetPoint, m_SmoothLerp);

			return targetPoint;
		}

		/// <summary>
		/// Each call turns the player by the fraction m_SmoothLerp of the remaining yaw; example:
		/// 50 degrees off with 0.8 turns 40, leaving 10.
		/// </summary>
		private float UpdateSmoothRotation() {
			float targetAngle = GetTargetAngle();
			m_PlayerTransform.rotation = Quaternion.Slerp(m_PlayerTransform.rotation, Quaternion.AngleAxis(targetAngle, Vector3.up) * m_PlayerTransform.rotation, m_SmoothLerp);

			return targetAngle;
		}

		/// <summary>
		/// Turns by exactly the configured step angle, in the sign of the offset, never by the full
		/// offset. Example: a step angle of 30 with an offset of 45 turns 30, leaving 15 for a
		/// later step.
		/// </summary>
		private float UpdateStepRotation() {
			Vector3 targetDir = m_PlayerTransform.InverseTransformDirection(m_Target.transform.TransformDirection(m_Target.forward));
			Vector3 planarDir = targetDir;
			planarDir.y = 0;

			float targetAngle = Vector3.SignedAngle(Vector3.forward, planarDir, Vector3.up);
			Vector4 targetPos = GetTargetPosition();

			// Stepping is held back while the tracked forward points nearly straight up or down,
			// where its flattened heading is short. It is also held back while the target spins
			// faster than the angular threshold.
			bool bCanStep = Mathf.Abs(targetDir.y) < 0.95f && m_Target.rigidbody.angularVelocity.sqrMagnitude < Mathf.Pow(m_AngularVelocityThreshold, 2);
			if (Mathf.Abs(targetAngle) > m_StepAngle.Value & bCanStep) {
				Quaternion targetRot = Quaternion.AngleAxis(Mathf.Sign(targetAngle) * m_StepAngle.Value, Vector3.up) * m_PlayerTransform.rotation;
				m_PlayerTransform.SetPositionAndRotation(targetPos, targetRot);
			}

			if (!bCanStep) {
				return float.NaN;
			}

			return targetAngle;
		}

		/// <summary>
		/// Yaw in degrees, in the player's frame, from the player's forward to the stored forward
		/// as the target now carries it; turning toward local +x is positive.
		/// </summary>
		private float GetTargetAngle() {
			Vector3 targetDir = m_PlayerTransform.InverseTransformDirection(m_Target.transform.TransformDirection(m_Target.forward));
			targetDir.y = 0;

			return Vector3.SignedAngle(Vector3.forward, targetDir, Vector3.up);
		}

		private Quaternion GetTargetRotation() {
			return Quaternion.AngleAxis(GetTargetAngle(), Vector3.up) * m_PlayerTransform.rotation;
		}

		/// <summary>
		/// Returns the target center lowered by centerHeight in xyz. If a raycast finds environment
		/// ground within the step height, y is snapped down to it; w keeps the unsnapped height.
		/// </summary>
		private Vector4 GetTargetPosition() {
			Vector3 targetPos = m_Target.transform.TransformPoint(m_Target.center);
			Vector3 localTargetPos = targetPos;

			float targetHeight = localTargetPos.y = targetPos.y - m_Target.centerHeight;

			// The ray starts at the target center itself, not the lowered point, and reaches step
			// height times base scale; triggers are ignored.
			if (Physics.Raycast(targetPos, Vector3.down, out RaycastHit hit, m_StepHeight.Value * m_BaseScale, 1 << Layers.environment, QueryTriggerInteraction.Ignore)) {
				localTargetPos.y = hit.point.y;
			}

			return new Vector4(localTargetPos.x, localTargetPos.y, localTargetPos.z, targetHeight);
		}

		#endregion // Settings

		#region Components

		[SerializeField] private VRPlayer m_Player = null;
		[SerializeField] private Camera m_PlayerCamera = null;
		[SerializeField] private GameObject m_Grid = null;
		[SerializeField] private VRPlayerTransformUI m_TransformUI = null;

		private Messenger m_Messenger;
		private Routine m_TransformRoutine;

		/// <summary>
		/// m_Transform is this component's transform, which gestures move; m_PlayerTransform is the
		/// VRPlayer's, which target following moves.
		/// </summary>
		private Transform m_Transform;
		private Transform m_PlayerTransform;

		private void Awake() {
			m_Transform = transform;
			m_PlayerTransform = m_Player.transform;
			m_Messenger = Messenger.Require(this);

			// Scale is stored relative to base scale: a local scale of 10 with base 10 gives 1.
			// The reset values snapshot the startup pose for ResetTransform.
			m_Scale = m_Transform.localScale.x / m_BaseScale;
			m_ResetScale = m_Scale;
			m_ResetPosition = m_Transform.localPosition;
			m_ResetRotation = m_Transform.localRotation;

			if (m_Grid != null) {
				m_Grid.SetActive(false);
			}
			if (m_TransformUI != null) {
				m_TransformUI.Hide();
			}

			InitTargeting();
		}

		/// <summary>
		/// Duplicate hands are ignored. Gesture control starts only when a second distinct hand
		/// arrives, and a third hand changes nothing.
		/// </summary>
		public void AddControlHand(VRHandBase inHand) {
			if (!m_Hands.Contains(inHand)) {
				m_Hands.Add(inHand);
				if (m_Hands.Count == 2) {
					if (Playspace.liveMode) {
						Playspace.SetPaused(true, false, m_LowPassFilter);
					}
					
					ConfigureHand(m_Hands[0]);
					ConfigureHand(m_Hands[1]);

					// The camera mask is saved so RemoveControlHand can restore it when the
					// transform view ends.
					m_LayerMask = m_PlayerCamera.cullingMask;
					m_PlayerCamera.cullingMask = m_TransformMask;

					if (m_Grid != null) {
						m_Grid.SetActive(true);
					}
					if (m_TransformUI != null) {
						m_TransformUI.Show(m_Hands);
					}

					// Recentering first means the gesture pivots start from a player already
					// sitting on the target.
					if (m_Target.active) {
						CenterTarget();	
					}

					transformLock = VRTransformLock.None;
					m_TransformRoutine.Replace(this, TransformRoutine());
				}
			}
		}
		
		/// <summary>
		/// Control ends when the count drops from two to one; both the removed hand and the
		/// remaining one are restored from their saved state.
		/// </summary>
		public void RemoveControlHand(VRHandBase inHand) {
			if (m_Hands.Remove(inHand)) {
				if (m_Hands.Count == 1) {
					Playspace.SetPaused(false, false, null);
					
					RestoreHand(inHand);
					RestoreHand(m_Hands[0]);

					m_PlayerCamera.cullingMask = m_LayerMask;

					if (m_Grid != null) {
						m_Grid.SetActive(false);
					}
					if (m_TransformUI != null) {
						m_TransformUI.Hide();
					}

					m_TransformRoutine.Stop();
					transformState = State.Idle;

					transformLock = VRTransformLock.None;
					transformMode = Mode.Free;

					m_Messenger.Broadcast(VRPlayer.Message.TransformStateChanged, transformState);
				}
			}
		}

		/// <summary>
		/// Keeps the rig's height and horizontal distance from its parent origin, but moves it to
		/// sit that far behind along the reset rotation. Example: local position (3,2,4) has height
		/// 2 and planar distance 5, so it becomes m_ResetRotation * (0,2,-5). Restarting the
		/// gesture routine makes it take its baseline from the new pose.
		/// </summary>
		public void ResetRotation() {
			if (m_Hands.Count == 2) {
				m_TransformRoutine.Replace(this, TransformRoutine());
			} else {
				m_TransformRoutine.Stop();
			}
			
			Vector3 diff = m_Transform.localPosition;
			float height = diff.y;
			diff.y = 0;
			m_Transform.localPosition = m_ResetRotation * new Vector3(0, height, -diff.magnitude);
			m_Transform.localRotation = m_ResetRotation;
		}
		
		/// <summary>
		/// Restores the startup snapshot from Awake; restarting the routine re-baselines any active
		/// gesture.
		/// </summary>
		public void ResetTransform() {
			if (m_Hands.Count == 2) {
				m_TransformRoutine.Replace(this, TransformRoutine());
			} else {
				m_TransformRoutine.Stop();
			}
			
			scale = m_ResetScale;
			m_Transform.localPosition = m_ResetPosition;
			m_Transform.localRotation = m_ResetRotation;
		}

		/// <summary>
		/// Saves the laser and transmitter state before turning them off, so RestoreHand can put
		/// them back; hover stays locked while the hand gestures.
		/// </summary>
		private void ConfigureHand(VRHandBase inHand) {
			m_HandStates[inHand] = new HandState(inHand);

			inHand.UI.laserPointer.isOn = false;
			inHand.AttachedTransmitter()?.Deactivate();
			inHand.UI.hand.HoverLock(null);
		}

		/// <summary>
		/// Needs an earlier ConfigureHand for this hand, since the dictionary indexer throws on a
		/// missing key.
		/// </summary>
		private void RestoreHand(VRHandBase inHand) {
			HandState state = m_HandStates[inHand];
			inHand.UI.laserPointer.isOn = state.laser;
			state.transmitter?.Activate(inHand.input, inHand);
			inHand.UI.hand.HoverUnlock(null);
			m_HandStates.Remove(inHand);
		}

		/// <summary>
		/// Runs in two phases. Listening leaves the rig untouched until hand movement passes a
		/// threshold; Transforming then runs one inner routine. The inner loops never finish on
		/// their own, so this routine ends only when m_TransformRoutine is stopped or replaced.
		/// </summary>
		private System.Collections.IEnumerator TransformRoutine() {
			transformState = State.Listening;
			transformLock = VRTransformLock.None;
			transformMode = Mode.Free;
			m_Messenger.Broadcast(VRPlayer.Message.TransformStateChanged, transformState);

			GetHandMetrics(out Vector3 delta0, out float mag0, out Vector3 hands0);
			Vector3 playerPos0 = m_Transform.position;
			Quaternion playerRot0 = m_Transform.rotation;
			float scale0 = scale;

			// Checks run in priority order: translation first, then change in hand separation,
			// then rotation of the hand-to-hand line about up.
			while (transformLock == VRTransformLock.None) {
				GetHandMetrics(out Vector3 delta1, out float mag1, out Vector3 hands1);
				Vector3 handsDiff = hands0 - hands1;

				// Mode is re-read every listening frame, so the trigger state at the frame a
				// gesture commits is what counts.
				transformMode = m_Hands[0].input.GetTrigger() || m_Hands[1].input.GetTrigger() ? Mode.Lock : Mode.Free;

				if (handsDiff.sqrMagnitude > TranslateThreshold()) {
					transformLock = VRTransformLock.Translate;
				} else if ((delta1 - delta0).sqrMagnitude > ScaleThreshold()) {
					transformLock = VRTransformLock.Scale;
				} else if (Vector3.Angle(new Vector3(delta1.x, 0, delta1.z), new Vector3(delta0.x, 0, delta0.z)) > RotateThreshold()) {
					transformLock = VRTransformLock.Rotate;
				}

				yield return null;
			}

			transformState = State.Transforming;
			m_Messenger.Broadcast(VRPlayer.Message.TransformStateChanged, transformState);

			// Baselines are taken again at the commit frame so the gesture starts from the hands'
			// current placement. Listening never moves the rig, so the earlier pose and scale
			// still match.
			GetHandMetrics(out delta0, out mag0, out hands0);
			Vector3 worldPivot0 = m_Transform.TransformPoint(hands0);
			// Target pivoting applies only when the setting for the current follow mode is on.
			bool bPivotTarget = m_Target.active && (
								(m_TargetMode.Value == VRTargetMode.Step && m_StepPivotTarget.Value) ||
								(m_TargetMode.Value == VRTargetMode.Smooth && m_SmoothPivotTarget.Value)
								);

			switch (transformMode) {
				case Mode.Free: {
					if (bPivotTarget) {
						yield return FreeTargetTransformRoutine(playerPos0, worldPivot0, delta0, playerRot0, scale0, mag0);
					} else {
						yield return FreeTransformRoutine(worldPivot0, delta0, playerRot0, scale0, mag0);
					}
					break;
				}

				case Mode.Lock: {
					switch (transformLock) {
						case VRTransformLock.Translate: {
							yield return LockedTranslateRoutine(hands0, playerPos0);
							break;
						}
						case VRTransformLock.Rotate: {
							if (bPivotTarget) {
								yield return LockedTargetRotateRoutine(playerPos0, delta0, playerRot0);
							} else {
								yield return LockedRotateRoutine(worldPivot0, hands0, delta0, playerRot0);
							}
							break;
						}
						case VRTransformLock.Scale: {
							yield return LockedScaleRoutine(worldPivot0, hands0, scale0, mag0);
							break;
						}
					}
					break;
				}
			}
		}

		/// <summary>
		/// Returns a squared distance for comparison with sqrMagnitude: 0.1 gives 0.01 in Free
		/// mode, and with a lock factor of 2 gives 0.04 in Lock mode.
		/// </summary>
		private float TranslateThreshold() {
			float result = m_TranslateThreshold;
			if (transformMode == Mode.Lock) {
				result *= m_LockThresholdFactor;
			}
			return result * result;
		}
		/// <summary>
		/// Compared with Vector3.Angle, so it is in degrees and not squared.
		/// </summary>
		private float RotateThreshold() {
			float result = m_RotateThreshold;
			if (transformMode == Mode.Lock) {
				result *= m_LockThresholdFactor;
			}
			return result;
		}
		private float ScaleThreshold() {
			float result = m_ScaleThreshold;
			if (transformMode == Mode.Lock) {
				result *= m_LockThresholdFactor;
			}
			return result * result;
		}

		/// <summary>
		/// Each frame recomputes rotation and scale from the start values, so changes never
		/// accumulate. It then shifts the rig so the hands' midpoint stays at worldPivot0.
		/// </summary>
		private System.Collections.IEnumerator FreeTransformRoutine(Vector3 worldPivot0, Vector3 delta0, Quaternion playerRot0, float scale0, float mag0) {
			while (true) {
				GetHandMetrics(out Vector3 delta1, out float mag1, out Vector3 hands1);

				// Angle from the current hand line back to the starting one, the reverse of the
				// hands' own turn.
				float angle = Vector3.SignedAngle(new Vector3(delta1.x, 0, delta1.z), new Vector3(delta0.x, 0, delta0.z), Vector3.up);
				m_Transform.rotation = Quaternion.AngleAxis(angle, Vector3.up) * playerRot0;

				// Hand positions are in m_Transform's local space; example: hands starting 0.4
				// apart and now 0.8 apart give a factor of 0.5, halving scale0.
				float scaleFactor = mag0 / mag1;
				scale = scale0 * scaleFactor;

				Vector3 worldHands = m_Transform.TransformPoint(hands1);
				m_Transform.position += worldPivot0 - worldHands;

				yield return null;
			}
		}

		/// <summary>
		/// Like FreeTransformRoutine, but rotates about the player origin, which follows the
		/// target, so the rig keeps moving with it. The loop ends when the target is cleared.
		/// </summary>
		private System.Collections.IEnumerator FreeTargetTransformRoutine(Vector3 playerPos0, Vector3 worldPivot0, Vector3 delta0, Quaternion playerRot0, float scale0, float mag0) {
			Vector3 currentPos = m_PlayerTransform.position;
			// Offsets from the player origin at the start; re-adding them to the current origin
			// each frame carries the rig along.
			Vector3 playerDelta0 = playerPos0 - currentPos;
			Vector3 playerToHands0 = worldPivot0 - currentPos;
			while (m_Target.active) {
				Vector3 worldTargetCenter = m_Target.transform.TransformPoint(m_Target.center);
				Vector3 playerOriginToTargetCenter = m_Transform.InverseTransformPoint(worldTargetCenter);

				GetHandMetrics(out Vector3 delta1, out float mag1, out Vector3 hands1);
				Vector3 worldHands = m_Transform.TransformPoint(hands1);

				float rotation = Vector3.SignedAngle(new Vector3(delta1.x, 0, delta1.z), new Vector3(delta0.x, 0, delta0.z), Vector3.up);
				Quaternion targetRot = Quaternion.AngleAxis(rotation, Vector3.up);
				Vector3 targetTransformPos = targetRot * playerDelta0 + m_PlayerTransform.position;

				m_Transform.SetPositionAndRotation(targetTransformPos, targetRot * playerRot0);

				// The hands' pivot is also rotated about the player origin, then the scaled rig is
				// shifted so the hands land on it.
				Vector3 worldHandsTarget = targetRot * playerToHands0 + m_PlayerTransform.position;

				float scaleFactor = mag0 / mag1;
				scale = scale0 * scaleFactor;

				Vector3 worldHandsScaled = m_Transform.TransformPoint(hands1);
				m_Transform.position += worldHandsTarget - worldHandsScaled;

				yield return null;
			}
		}

		/// <summary>
		/// Position is absolute from playerPos0. With m_TranslateFactor 2, moving the hands'
		/// midpoint 0.1 local units moves the rig 0.2 the opposite way; TransformVector converts
		/// that to world units, scale included.
		/// </summary>
		private System.Collections.IEnumerator LockedTranslateRoutine(Vector3 hands0, Vector3 playerPos0) {
			while (true) {
				GetHandMetrics(out Vector3 delta1, out float mag1, out Vector3 hands1);
				Vector3 handsTranslate = hands0 - hands1; // Not a typo
				handsTranslate = m_Transform.TransformVector(handsTranslate);
				m_Transform.position = playerPos0 + handsTranslate * m_TranslateFactor;

				yield return null;
			}
		}

		private System.Collections.IEnumerator LockedRotateRoutine(Vector3 worldPivot0, Vector3 hands0, Vector3 delta0, Quaternion playerRot0) {
			while (true) {
				GetHandMetrics(out Vector3 delta1, out float mag1, out Vector3 hands1);

				float angle = Vector3.SignedAngle(new Vector3(delta1.x, 0, delta1.z), new Vector3(delta0.x, 0, delta0.z), Vector3.up);
				m_Transform.rotation = Quaternion.AngleAxis(angle, Vector3.up) * playerRot0;

				Vector3 worldHands = m_Transform.TransformPoint(hands1);
				m_Transform.position += worldPivot0 - worldHands;

				yield return null;
			}
		}

		/// <summary>
		/// Rotation-only form of FreeTargetTransformRoutine, with no scaling and no hand-pivot
		/// correction.
		/// </summary>
		private System.Collections.IEnumerator LockedTargetRotateRoutine(Vector3 playerPos0, Vector3 delta0, Quaternion playerRot0) {
			Vector3 currentPos = m_PlayerTransform.position;
			Vector3 playerDelta0 = playerPos0 - currentPos;
			while (m_Target.active) {
				Vector3 worldTargetCenter = m_Target.transform.TransformPoint(m_Target.center);
				Vector3 playerOriginToTargetCenter = m_Transform.InverseTransformPoint(worldTargetCenter);

				GetHandMetrics(out Vector3 delta1, out float mag1, out Vector3 hands1);
				Vector3 worldHands = m_Transform.TransformPoint(hands1);

				float rotation = Vector3.SignedAngle(new Vector3(delta1.x, 0, delta1.z), new Vector3(delta0.x, 0, delta0.z), Vector3.up);
				Quaternion targetRot = Quaternion.AngleAxis(rotation, Vector3.up);
				Vector3 targetTransformPos = targetRot * playerDelta0 + m_PlayerTransform.position;

				m_Transform.SetPositionAndRotation(targetTransformPos, targetRot * playerRot0);
				yield return null;
			}
		}

		/// <summary>
		/// Changes scale only, pivoting about the hands' midpoint at commit.
		/// </summary>
		private System.Collections.IEnumerator LockedScaleRoutine(Vector3 worldPivot0, Vector3 hands0, float scale0, float mag0) {
			while (true) {
				GetHandMetrics(out Vector3 delta1, out float mag1, out Vector3 hands1);

				float scaleFactor = mag0 / mag1;
				scale = scale0 * scaleFactor;

				Vector3 worldHands = m_Transform.TransformPoint(hands1);
				m_Transform.position += worldPivot0 - worldHands;

				yield return null;
			}
		}

		/// <summary>
		/// Reads the first two hands, so m_Hands must hold at least two. delta is hand0 minus
		/// hand1, mag is its length and hands is the midpoint, all in m_Transform's local space.
		/// </summary>
		private void GetHandMetrics(out Vector3 delta, out float mag, out Vector3 hands) {
			Vector3 hand0 = m_Transform.InverseTransformPoint(m_Hands[0].hoverSphereTransform.position);
			Vector3 hand1 = m_Transform.InverseTransformPoint(m_Hands[1].hoverSphereTransform.position);
			delta = hand0 - hand1;
			mag = delta.magnitude;
			hands = (hand0 + hand1) * 0.5f;
		}

		#endregion // Components

		#region Transform

		/// <summary>
		/// Per-hand settings saved by ConfigureHand and put back by RestoreHand.
		/// </summary>
		private struct HandState {
			public bool laser;
			public Transmitter transmitter;

			public HandState(VRHandBase inHand) {
				laser = inHand.UI.laserPointer.isOn;
				transmitter = inHand.AttachedTransmitter();
			}
		}

		private float m_Scale = 1;
		private List<VRHandBase> m_Hands = new List<VRHandBase>();
		private Dictionary<VRHandBase, HandState> m_HandStates = new Dictionary<VRHandBase, HandState>();
		private int m_LayerMask;

		private Vector3 m_ResetPosition;
		private Quaternion m_ResetRotation;
		private float m_ResetScale;

		/// <summary>
		/// Set by TransformRoutine and RemoveControlHand, with each change broadcast as
		/// TransformStateChanged.
		/// </summary>
		public VRPlayerTransform.State transformState { get; private set; }
		public VRPlayerTransform.Mode transformMode { get; private set; }
		public VRTransformLock transformLock { get; private set; }

		/// <summary>
		/// Clamped to the min and max factors. A NaN result is ignored, and an unchanged value
		/// skips both the update and the ScaleChanged broadcast. Example: 20 clamps to 10, which
		/// gives local scale 100 at base 10.
		/// </summary>
		public float scale {
			get { return m_Scale; }
			set {
				value = Mathf.Clamp(value, m_MinScaleFactor, m_MaxScaleFactor);

				if (m_Scale != value && !float.IsNaN(value)) {
					m_Scale = value;
					float size = m_Scale * m_BaseScale;
					m_Transform.localScale = new Vector3(size, size, size);

					m_Messenger.Broadcast(VRPlayer.Message.ScaleChanged, m_Scale);
				}
			}
		}

		public float baseScale {
			get { return m_BaseScale; }
		}

		/// <summary>
		/// Position of scale within its range: scale 1 with a range of 0.1 to 10 gives 0.9 / 9.9,
		/// about 0.09.
		/// </summary>
		public float normalizedScale {
			get { return (m_Scale - m_MinScaleFactor) / (m_MaxScaleFactor - m_MinScaleFactor); }
		}

		#endregion // Transform
	}
}
