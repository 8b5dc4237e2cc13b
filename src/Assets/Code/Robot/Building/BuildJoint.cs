/*
 * Represents one connection point between snap zones of robot parts while building. It holds the
 * joint type, the relationship between the parts and a display state, and keeps a BuildJointIcon
 * in step with them. Init places and orients the joint from a Config, marks the pivots it covers
 * as used and registers the joint with each zone; RemovePart, ClearParts and the pool's OnFree
 * undo that registration. Every change of state, type, relationship or selection pushes new icons,
 * colors, tooltip and visibility to the icon, and Update fades the icon in as empty hands come
 * near. GetData and DataEquals convert the joint to and compare it with JointData.
 */
using System;
using System.Collections.Generic;
using BeauRoutine;
using BeauUtil;
using UnityEngine;
using BeauPools;
using UnityEngine.Scripting;
using UnityEngine.EventSystems;
namespace Lorbetor {
	[RequireComponent(typeof(Interactable), typeof(AttachGrabbable))]
	public class BuildJoint : MonoBehaviour, IBuildJoint, IPooledObject<BuildJoint>, IHoverToolProvider, IHandHoverHandler, ISelectable, IRuntimeData, IRuntimeDataEquatable<JointData> {
		/// <summary>
		/// Drives icon choice, color, collider and pulsing; only Normal and Impeding let
		/// createsJoint be true, and every state except Normal and Splitting pulses the icon.
		/// </summary>
		public enum State : int {
			/// <summary>
			/// Normal joint.
			/// </summary>
			Normal,
			/// <summary>
			/// User is pulling the robot apart where this joint would be.
			/// </summary>
			Splitting,
			/// <summary>
			/// Joint is illegal and cannot be connected.
			/// </summary>
			Illegal,
			/// <summary>
			/// Joint is impeded in the connected configuration.
			/// This is a firm stoppage.
			/// </summary>
			Impeded,
			/// <summary>
			/// Joint is impeding in the connected configuration.
			/// This is only a warning.
			/// </summary>
			Impeding
		}
		/// <summary>
		/// Free allows only Nothing, Weld or Wheel; Side allows every type except Motor; any other
		/// relationship allows no type at all.
		/// </summary>
		static public bool IsTypeAllowed(JointType inType, JointRelationship inRelationship) {
			switch (inRelationship) {
				case JointRelationship.Free: return inType == JointType.Nothing || inType == JointType.Weld || inType == JointType.Wheel;
				case JointRelationship.Side: return inType != JointType.Motor;
				default: return false;
			}
		}
		/// <summary>
		/// Fills outTypes with the types that every changeable joint in inJoints can take. It
		/// starts from Weld, Wheel, Slider and Hatch and removes each type a joint's relationship
		/// disallows; joints whose type can't change don't narrow the list. Example: a Free joint
		/// plus a Side joint leaves Weld and Wheel, because Free drops Slider and Hatch. Returns
		/// true only if every joint has the same type as inJoints[0], so the list must not be
		/// empty.
		/// </summary>
		static public bool GetCommonJointTypes(IList<BuildJoint> inJoints, List<JointType> outTypes) {
			outTypes.Clear();
			outTypes.Add(JointType.Weld);
			outTypes.Add(JointType.Wheel);
			outTypes.Add(JointType.Slider);
			outTypes.Add(JointType.Hatch);
			bool singleType = true;
			JointType first = inJoints[0].jointType;
			for(int i = 0; i < inJoints.Count; i++) {
				BuildJoint joint = inJoints[i];
				JointRelationship relationship = joint.relationship;
				if (joint.jointType != first)
					singleType = false;
				if (joint.isTypeChangable) {
					// Walks backward so RemoveAt doesn't shift entries that haven't been checked
					// yet.
					for(int j = outTypes.Count - 1; j >= 0; j--) {
						if (!IsTypeAllowed(outTypes[j], relationship))
							outTypes.RemoveAt(j);
					}
				}
			}
			return singleType;
		}
		/// <summary>
		/// One generator shared by all BuildJoint instances.
		/// </summary>
		public readonly static IdGenerator runtimeIdGenerator = new IdGenerator();
		#region Inspector

		/// <summary>
		/// Wired in the inspector; m_Icon receives every visual update and m_Collider is switched
		/// by UpdateColliderEnabled and Init.
		/// </summary>
		[SerializeField] private AttachGrabbable m_AttachThrowable;
		[SerializeField] private Interactable m_Interactable;
		[SerializeField] private BuildJointIcon m_Icon;
		[SerializeField] private Transform m_CachedTransform;
		[SerializeField] private Collider m_Collider;

		#endregion // Inspector

		private JointType m_JointType;
		private JointRelationship m_Relationship;
		private State m_State;
		private bool m_IsSelected;
		/// <summary>
		/// The zone on each side; either may be null for a one-sided joint, and partA, partB, pivot
		/// use and serialized data all derive from them.
		/// </summary>
		private SnapZoneBase m_SnapA;
		private SnapZoneBase m_SnapB;
		/// <summary>
		/// The type held before the joint was last cleared to Nothing; ToggleClearJointType
		/// restores it and OnFree resets it.
		/// </summary>
		private JointType m_ClearedType;

		#region Joint Properties

		/// <summary>
		/// Runtime id to uniquely identify this joint.
		/// </summary>
		public uint runtimeId { get; private set; }

		/// <summary>
		/// Owning shared robot data.
		/// </summary>
		public Robot robot { get; set; }

		/// <summary>
		/// Owning group.
		/// </summary>
		public PartGroup group { get; set; }

		/// <summary>
		/// Live representation of this joint, if it exists.
		/// </summary>
		public ConfigurableJoint liveJoint { get; set; }

		/// <summary>
		/// Joint type.
		/// </summary>
		public JointType jointType {
			get { return m_JointType; }
			// Only a real change clears isAutoConfigured and refreshes icon, color and tooltip;
			// onTypeChanged is raised by the callers, not here.
			set {
				if (m_JointType != value) {
					m_JointType = value;
					isAutoConfigured = false;
					UpdateIcons();
					UpdateColor();
					UpdateTooltip();
				}
			}
		}

		/// <summary>
		/// Relationship between the joint's parts.
		/// </summary>
		public JointRelationship relationship {
			get { return m_Relationship; }
			set {
				if (m_Relationship != value) {
					m_Relationship = value;
					UpdateColor();
					UpdateTooltip();
				}
			}
		}

		/// <summary>
		/// Joint state.
		/// </summary>
		public State state {
			get { return m_State; }
			set {
				if (m_State != value) {
					m_State = value;
					UpdateIcons();
					UpdateColor();
					UpdateTooltip();
					UpdateVisible();
					UpdateColliderEnabled();

					// Illegal, Impeded and Impeding pulse so problem joints stand out.
					m_Icon.isPulsing = m_State != State.Normal && m_State != State.Splitting;
				}
			}
		}

		/// <summary>
		/// If this joint is selected.
		/// </summary>
		public bool isSelected {
			get { return m_IsSelected; }
			set {
				if (value != m_IsSelected) {
					m_IsSelected = value;
					UpdateColor();
					UpdateVisible();
				}
			}
		}

		/// <summary>
		/// Joint preset.
		/// </summary>
		public JointPreset preset { get { return null; } }

		/// <summary>
		/// Throwable attachment.
		/// </summary>
		public AttachGrabbable attachThrowable { get { return m_AttachThrowable; } }

		/// <summary>
		/// Interactable component.
		/// </summary>
		public Interactable interactable { get { return m_Interactable; } }

		/// <summary>
		/// Cached transform.
		/// </summary>
		public Transform cachedTransform { get { return m_CachedTransform; } }

		/// <summary>
		/// BuildJoint collider.
		/// </summary>
		public Collider collider { get { return m_Collider; } }

		/// <summary>
		/// Icon resources.
		/// </summary>
		public BuildJointResources resources { get { return m_Icon.resources; } }

		/// <summary>
		/// Does this joint create a real joint.
		/// </summary>
		public bool createsJoint { get { return m_JointType != JointType.Nothing && m_JointType != JointType.Weld && (m_State == State.Normal || m_State == State.Impeding); } }

		/// <summary>
		/// If hand is hovered.
		/// </summary>
		public bool isHovered { get { return interactable.isHovered; } }

		/// <summary>
		/// Part A.
		/// </summary>
		public Part partA { get { return m_SnapA ? m_SnapA.part : null; } }

		/// <summary>
		/// Part B.
		/// </summary>
		public Part partB { get { return m_SnapB ? m_SnapB.part : null; } }

		/// <summary>
		/// Allowed bounds for Part A.
		/// </summary>
		public Bounds boundsA { get; private set; }

		/// <summary>
		/// Constraints for part A.
		/// </summary>
		public SnapZoneBase snapA { get { return m_SnapA; } }

		/// <summary>
		/// Allowed bounds for Part B.
		/// </summary>
		public Bounds boundsB { get; private set; }

		/// <summary>
		/// Constraints for part B.
		/// </summary>
		public SnapZoneBase snapB { get { return m_SnapB; } }

		#endregion // Joint Properties

		/// <summary>
		/// Returns the first part, or a subpart.
		/// </summary>
		public Part GetPartA(bool preferSubpart) { return (!preferSubpart || !(partA is MultiPart) || !snapA?.subpart) ? partA : snapA.subpart; }

		/// <summary>
		/// Returns the second part, or a subpart.
		/// </summary>
		public Part GetPartB(bool preferSubpart) { return (!preferSubpart || !(partB is MultiPart) || !snapB?.subpart) ? partB : snapB.subpart; }

		/// <summary>
		/// Finds the part closest to the given position.
		/// </summary>
		public Part FindClosestPart(Hand inHand) {
			// Works in the joint's local space: a hand behind the joint (negative z) picks part A,
			// otherwise part B, and with only one part that part is returned. Example: local z
			// -0.2 with both parts gives partA, and z 0.3 gives partB.
			Part closest = null;
			Vector3 localPos = m_CachedTransform.InverseTransformPoint(inHand.hoverSphereTransform.position);
			if (partA && (localPos.z < 0 || !partB))
				closest = partA;
			else if (partB)
				closest = partB;
			return closest;
		}

		/// <summary>
		/// Event for joint type change.
		/// </summary>
		public event TypeChangeDelegate onTypeChanged;

		/// <summary>
		/// Refreshes the tooltip each time it is about to open, so the desktop hot key text matches
		/// the tool in use at that moment.
		/// </summary>
		private void Awake() {
			m_Icon.onTooltipWillOpen += UpdateTooltip;
		}

		/// <summary>
		/// Call after taking the joint from the pool. Fields are written directly rather than
		/// through the setters, so onTypeChanged never fires here and the visuals are refreshed
		/// once at the end. jointType falls back to Nothing unless both zones are present.
		/// </summary>
		public void Init(uint inRuntimeId, Config inConfig, bool inAutoConfigured) {
			runtimeId = inRuntimeId;

			m_SnapA = inConfig.snapA;
			boundsA = inConfig.boundsA;

			m_SnapB = inConfig.snapB;
			boundsB = inConfig.boundsB;

			m_State = State.Normal;

			m_Collider.enabled = true;

			m_JointType = (snapA != null && snapB != null) ? inConfig.jointType : JointType.Nothing;
			m_Relationship = inConfig.relationship;
			isAutoConfigured = inAutoConfigured;

			// The zone that exists supplies the reference bounds and transform; snapB is used only
			// when snapA is null, so at least one side must be set.
			Bounds normBound;
			SnapZoneBase normSnap;

			if (snapA != null) {
				normSnap = snapA;
				normBound = boundsA;
			} else {
				normSnap = snapB;
				normBound = boundsB;
			}

			// Shifts even bound sizes by half a unit so the joint lands on a grid line. Example:
			// size (3, 2, 1) gives boundOffset (1, 0.5, 0) and boundCenter (0, 0.5, 0), so the
			// center moves 0.5 on y and stays on x and z.
			Vector3 boundOffset = new Vector3(
				Mathf.Round(normBound.size.x - 1) * 0.5f,
				Mathf.Round(normBound.size.y - 1) * 0.5f,
				Mathf.Round(normBound.size.z - 1) * 0.5f);

			Vector3 boundCenter = boundOffset - new Vector3(
				Mathf.Floor(boundOffset.x),
				Mathf.Floor(boundOffset.y),
				Mathf.Floor(boundOffset.z));

			Vector3 targetLocalPos = normSnap.cachedTransform.TransformPoint(normBound.center - boundCenter);
			Vector3 position, positionB;

			bool positionSnapped = false;

			// try to snap to pivots
			if (snapA != null) {
				// find closest corner
				if (snapA.FindClosestPivot(targetLocalPos, ref inConfig.boundsA, out position)) {
					// Only a pivot more than 0.1 units away (0.01 squared) counts as snapped; once
					// A has snapped, B's pivots are not searched.
					if ((position - targetLocalPos).sqrMagnitude > 0.01f) {
						positionSnapped = true;
						targetLocalPos = snapA.cachedTransform.TransformPoint(position);
					}
				}

				// Marks the pivots under this joint's bounds as used; EnablePivots in RemovePart
				// and ClearParts reverses this.
				snapA.DisablePivots(boundsA);
			}

			if (snapB != null) {
				if (!positionSnapped && snapB.FindClosestPivot(targetLocalPos, ref inConfig.boundsB, out positionB)) {
					if ((positionB - targetLocalPos).sqrMagnitude > 0.01f) {
						targetLocalPos = snapB.cachedTransform.TransformPoint(positionB);
					}
				}

				snapB.DisablePivots(boundsB);
			}

			// calculate orientation
			bool rotationSnapped = false;
			Quaternion rotation = Quaternion.identity;
			// Perpendicular joints point along the motor's right axis, reversed unless the motor
			// is flipped, with up opposite the motor's up. partA is treated as the motor part when
			// partB is missing or partA is a motor.
			if (m_Relationship == JointRelationship.Perpendicular) {
				// motor perpendicular; set rotation to the motor's rotation
				Part motorPart = (partB == null || (partA != null && partA.partType == PartType.Motor)) ? partA : partB;
				MotorBase motor = motorPart?.controllable as MotorBase;
				if (motor != null) {
					rotationSnapped = true;
					rotation = Quaternion.LookRotation((motor.isFlipped ? motorPart.cachedTransform.right : -motorPart.cachedTransform.right), -motorPart.cachedTransform.up);
				}
			}

			if (!rotationSnapped) {
				// Otherwise a zone's rotation is copied: snapB's when snapA is absent or snapB
				// aligns on one axis, else snapA's.
				rotation = (snapA == null || (snapB != null && snapB.alignment == SnapAlignment.Alignment.OneAxis)) ? snapB.cachedTransform.rotation : snapA.cachedTransform.rotation;
			}

			cachedTransform.SetPositionAndRotation(targetLocalPos, rotation);

			if (snapA != null) {
				// Each present zone is told about the joint; RemovePart, ClearParts and OnFree
				// call RemoveJoint to undo this.
				snapA.AddJoint(this);
			}

			if (snapB != null) {
				snapB.AddJoint(this);
			}

			// The tooltip is not rebuilt here; it refreshes when it opens or on the next type,
			// relationship or state change.
			UpdateIcons();
			UpdateColor();
			UpdateVisible();
		}

		/// <summary>
		/// Repeats Init's perpendicular orientation; partB is used whenever partA isn't a motor,
		/// and partA must be set.
		/// </summary>
		public void UpdateMotorJointOrientation() {
			Part motorPart = (partA.partType == PartType.Motor) ? partA : partB;
			if (motorPart) {
				MotorBase motor = motorPart.controllable as MotorBase;
				cachedTransform.rotation = Quaternion.LookRotation((motor.isFlipped ? motorPart.cachedTransform.right : -motorPart.cachedTransform.right), -motorPart.cachedTransform.up);
			}
		}

		public bool IsPartConnected(Part inPart) {
			// The null guard matters: without it a null part would match an empty side, where
			// m_SnapA?.part is also null.
			if (!ReferenceEquals(inPart, null)) {
				return ReferenceEquals(m_SnapA?.part, inPart) || ReferenceEquals(m_SnapB?.part, inPart);
			}

			return false;
		}

		public bool IsPartConnected(SnapZoneBase inZone) {
			// As with the part overload, a null zone must not match an empty side.
			return !ReferenceEquals(inZone, null) && (ReferenceEquals(inZone, snapA) || ReferenceEquals(inZone, snapB));
		}

		/// <summary>
		/// Gets the other part that this joint is connected to.
		/// </summary>
		public Part GetOtherPart(Part inPart) {
			// Returns null for a part not on this joint, and also when the other side is empty.
			if (ReferenceEquals(inPart, null)) {
				return null;
			} else if (ReferenceEquals(inPart, m_SnapA?.part)) {
				return m_SnapB?.part;
			} else if (ReferenceEquals(inPart, m_SnapB?.part)) {
				return m_SnapA?.part;
			}
			return null;
		}

		/// <summary>
		/// Removes a part from this joint.
		/// </summary>
		public void RemovePart(Part inPart) {
			// Removing either part re-enables pivots and unregisters the joint on both zones, but
			// clears only the removed side's reference, so the remaining part stays readable
			// through partA or partB. The collider is then re-evaluated because it can depend on
			// both parts being present.
			if (ReferenceEquals(inPart, null))
				return;

			if (ReferenceEquals(inPart, m_SnapA?.part)) {
				m_SnapA?.EnablePivots(boundsA);
				m_SnapA?.RemoveJoint(this);
				m_SnapB?.EnablePivots(boundsB);
				m_SnapB?.RemoveJoint(this);
				m_SnapA = null;
			} else if (ReferenceEquals(inPart, m_SnapB?.part)) {
				m_SnapB?.EnablePivots(boundsB);
				m_SnapB?.RemoveJoint(this);
				m_SnapA?.EnablePivots(boundsA);
				m_SnapA?.RemoveJoint(this);
				m_SnapB = null;
			}

			UpdateColliderEnabled();
		}

		/// <summary>
		/// Clears and releases all parts.
		/// </summary>
		public void ClearParts() {
			// Releases both sides; unlike RemovePart, this leaves the collider as it is.
			if (!ReferenceEquals(m_SnapA, null)) {
				m_SnapA.EnablePivots(boundsA);
				m_SnapA.RemoveJoint(this);
				m_SnapA = null;
			}

			if (!ReferenceEquals(m_SnapB, null)) {
				m_SnapB.EnablePivots(boundsB);
				m_SnapB.RemoveJoint(this);
				m_SnapB = null;
			}
		}

		#region IHoverProvider

		void IHandHoverHandler.OnHandHoverBegin(Hand hand) {
			// Hovering always shows the icon and recolors it.
			m_Icon.isVisible = true;
			UpdateColor();
		}

		void IHandHoverHandler.OnHandHoverEnd(Hand hand) {
			// Another hand may still be hovering, so the color is reset only when none is;
			// visibility is left to Update.
			if (!interactable.isHovered)
				UpdateColor();
		}

		void IHandHoverHandler.HandHoverUpdate(Hand hand) {
		}

		#endregion // IHoverProvider

		private void OnEnable() {
			// Restores the icon on re-enable with the same rule as UpdateVisible, since Update
			// handles only the idle case.
			if (interactable.isHovered || m_State != State.Normal || m_IsSelected) {
				UpdateColor();
				m_Icon.isVisible = true;
			} else {
				m_Icon.isVisible = false;
			}
		}

		private void Update() {
			// Only idle joints fade with distance; hovered, non-Normal or selected joints keep the
			// visibility set by UpdateVisible. Distances are squared, so 16 means 4 units, and
			// only empty hands count. Example: the nearest empty hand 2 units away gives 4, so
			// alpha = 1 - 4/16 = 0.75.
			if (!m_Interactable.isHovered && m_State == State.Normal && !m_IsSelected) {
				float dist = float.MaxValue;

				var hands = PlayerManager.activePlayer.hands;
				for(int i = 0, count = hands.Count; i < count; i++) {
					Hand hand = hands[i];
					if (!hand.isEmpty)
						continue;

					float currentDist = (cachedTransform.position - hand.hoverSphereTransform.position).sqrMagnitude;
					if (currentDist < dist)
						dist = currentDist;
				}

				if (dist < 16f) {
					m_Icon.isVisible = true;
					m_Icon.alpha = 1 - (dist / 16f);
				} else {
					m_Icon.isVisible = false;
				}
			}
		}

		private void UpdateVisible() {
			// Ignores distance, so an idle joint is hidden here until Update next shows it.
			m_Icon.isVisible = m_State != State.Normal || isHovered || m_IsSelected;
		}

		private void UpdateColor() {
			m_Icon.UpdateColor(this, interactable.isHovered, m_IsSelected);
		}

		private void UpdateIcons() {
			m_Icon.UpdateIcons(this);
		}

		private void UpdateTooltip() {
			m_Icon.UpdateTooltip(this);
		}

		private void UpdateColliderEnabled() {
			// On while the robot shows build joints and no split is happening here, or whenever
			// both parts are attached, whatever the robot setting.
			m_Collider.enabled = (!ReferenceEquals(robot, null) && robot.activeBuildJoints && m_State != State.Splitting)
				|| (!ReferenceEquals(partA, null) && !ReferenceEquals(partB, null));
		}

		#region Joint Type

		/// <summary>
		/// If joint is able to have its type changed.
		/// </summary>
		public bool isTypeChangable { get { return m_Relationship != JointRelationship.Perpendicular && m_Relationship != JointRelationship.Parallel; } }

		/// <summary>
		/// If joint was locked because it was auto-configured.
		/// </summary>
		public bool isAutoConfigured { get; private set; }

		/// <summary>
		/// Cleared type.
		/// </summary>
		public JointType clearedType { get { return m_ClearedType; } }

		/// <summary>
		/// Gets the previous viable joint type.
		/// </summary>
		public JointType GetPrevJointType() {
			// Steps down the enum until the relationship allows the type; reaching Nothing or
			// below wraps to Motor, so Nothing is never returned. Joints that can't change return
			// their current type.
			if (!isTypeChangable) {
				return m_JointType;
			}

			JointType nextType = m_JointType;
			do {
				if (--nextType <= JointType.Nothing) {
					nextType = JointType.Motor;
				}
			} while (!IsTypeAllowed(nextType, m_Relationship));

			return nextType;
		}

		/// <summary>
		/// Sets the previous joint type.
		/// </summary>
		public void SetPrevJointType() {
			// Raises onTypeChanged with the old type only when the type really changes.
			JointType oldJointType = m_JointType;
			JointType newJointType = GetPrevJointType();
			if (oldJointType != newJointType) {
				jointType = newJointType;
				onTypeChanged?.Invoke(this, oldJointType);
			}
		}

		/// <summary>
		/// Gets the next viable joint type.
		/// </summary>
		public JointType GetNextJointType() {
			if (!isTypeChangable) {
				return m_JointType;
			}

			// Steps up the enum, wrapping past Motor back to Weld, until the relationship allows
			// the type.
			JointType nextType = m_JointType;
			do {
				if (++nextType > JointType.Motor) {
					nextType = JointType.Weld;
				}
			} while (!IsTypeAllowed(nextType, m_Relationship));

			return nextType;
		}

		/// <summary>
		/// Sets the joint type.
		/// </summary>
		public bool SetJointType(JointType inType) {
			// Refused for joints that can't change or for the same type; returns whether anything
			// changed. The relationship's allowed types are not checked here. Going from a real
			// type to Nothing records the old type for ToggleClearJointType.
			if (inType != m_JointType && isTypeChangable) {
				JointType old = m_JointType;
				jointType = inType;
				if (old != JointType.Nothing && inType == JointType.Nothing) {
					m_ClearedType = old;
				}
				onTypeChanged?.Invoke(this, old);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Sets the next joint type.
		/// </summary>
		public void SetNextJointType() {
			JointType oldJointType = m_JointType;
			JointType newJointType = GetNextJointType();
			if (oldJointType != newJointType) {
				jointType = newJointType;
				onTypeChanged?.Invoke(this, oldJointType);
			}
		}

		/// <summary>
		/// Toggles clearing this joint type.
		/// </summary>
		public void ToggleClearJointType() {
			// Needs both parts and doesn't consult isTypeChangable. Example: a Wheel joint toggles
			// to Nothing and stores Wheel; toggling again restores Wheel. onTypeChanged fires on
			// every toggle.
			if (!partA || !partB) {
				return;
			}

			JointType old = m_JointType;
			if (old == JointType.Nothing) {
				jointType = m_ClearedType;
			} else {
				jointType = JointType.Nothing;
				m_ClearedType = old;
			}
			onTypeChanged?.Invoke(this, old);
		}

		#endregion // Joint Type

		#region IPooledObject<BuildJoint>

		void IPooledObject<BuildJoint>.OnConstruct(IPool<BuildJoint> inPool) {
		}

		void IPooledObject<BuildJoint>.OnDestruct() {
		}

		void IPooledObject<BuildJoint>.OnAlloc() {
			// Reactivates the object and its interaction when taken from the pool; Init must still
			// run to set the joint up.
			gameObject.SetActive(true);
			m_Interactable.enabled = true;
		}

		void IPooledObject<BuildJoint>.OnFree() {
			// Detaches from both zones and drops the robot and cleared type so a reused joint
			// starts without them; state, type and bounds are set again by the next Init.
			if (!ReferenceEquals(m_SnapA, null)) {
				m_SnapA.RemoveJoint(this);
				m_SnapA = null;
			}
			if (!ReferenceEquals(m_SnapB, null)) {
				m_SnapB.RemoveJoint(this);
				m_SnapB = null;
			}
			robot = null;
			m_ClearedType = JointType.Nothing;
		}

		public JointData GetData() {
			// Each part is stored both as an index into its robot's part list and by runtime id. A
			// missing side gets -1 for index and snap id and keeps the default runtime id and
			// bounds, which SnapDataEquals reads as empty. Position and rotation are local to the
			// parent.
			JointData data = new JointData() {
				runtimeId = runtimeId,
				jointType = m_JointType,
				relationship = m_Relationship,
			};
			if (!ReferenceEquals(m_SnapA, null)) {
				Part partA = m_SnapA?.part;
				data.partA = partA.robot.parts.IndexOf(partA);
				data.partARuntime = partA.runtimeId;
				data.snapA = m_SnapA.snapID;
				data.boundsA = boundsA;
			} else {
				data.partA = -1;
				data.snapA = -1;
			}
			if (!ReferenceEquals(m_SnapB, null)) {
				Part partB = m_SnapB?.part;
				data.partB = partB.robot.parts.IndexOf(partB);
				data.partBRuntime = partB.runtimeId;
				data.snapB = m_SnapB.snapID;
				data.boundsB = boundsB;
			} else {
				data.partB = -1;
				data.snapB = -1;
			}
			data.position = cachedTransform.localPosition;
			data.rotation = cachedTransform.localRotation;
			data.isAutoConfigured = isAutoConfigured;
			return data;
		}

		bool IRuntimeDataEquatable<JointData>.DataEquals(JointData inData) {
			// Position and rotation use Unity's == operators, which allow tiny floating-point
			// differences.
			return runtimeId == inData.runtimeId
				&& m_JointType == inData.jointType
				&& m_Relationship == inData.relationship
				&& m_CachedTransform.localPosition == inData.position
				&& m_CachedTransform.localRotation == inData.rotation
				&& SnapDataEquals(m_SnapA, inData.partARuntime, inData.snapA)
				&& boundsA == inData.boundsA
				&& SnapDataEquals(m_SnapB, inData.partBRuntime, inData.snapB)
				&& boundsB == inData.boundsB;
		}

		static private bool SnapDataEquals(SnapZoneBase inSnap, uint inRuntimeId, int inSnapId) {
			// Matches when both are empty (id -1 and no zone) or the zone's snap id equals the
			// stored one. Then, if either a runtime id or a part exists, both must exist and
			// agree. Example: id -1, runtime 0 and no zone give true; a zone with the right id
			// whose part has runtime 7 against a stored 5 gives false.
			if ((inSnapId == -1 && inSnap == null) || (inSnap != null && inSnap.snapID == inSnapId)) {
				if (inRuntimeId != 0 || inSnap?.part != null) {
					return inSnap?.part != null && inSnap.part.runtimeId == inRuntimeId;
				} else {
					return true;
				}
			} else {
				return false;
			}
		}

		#endregion // IPooledObject<BuildJoint>

		#region IHoverToolProvider

		public VRTool GetHoverTool() {
			// Each hover creates a new JointTool bound to this joint.
			return new JointTool(this);
		}

		#endregion // IHoverToolProvider

		/// <summary>
		/// Configuration for a BuildJoint.
		/// </summary>
		public struct Config {
			public Bounds boundsA;
			/// <summary>
			/// Either zone may be null, but not both, since Init places the joint from whichever
			/// one exists.
			/// </summary>
			public SnapZoneBase snapA;
			public Bounds boundsB;
			public SnapZoneBase snapB;
			public JointType jointType;
			public JointRelationship relationship;

			public Config(SnapZoneBase inConstrainA, Bounds inBoundsA, SnapZoneBase inConstrainB, Bounds inBoundsB, JointType inType, JointRelationship inRelation) {
				snapA = inConstrainA;
				boundsA = inBoundsA;
				snapB = inConstrainB;
				boundsB = inBoundsB;
				jointType = inType;
				relationship = inRelation;
			}
		}

		/// <summary>
		/// Joint type change delegate.
		/// </summary>
		public delegate void TypeChangeDelegate(BuildJoint inJoint, JointType inJointType);

		Transform IBuildJoint.transform { get { return transform; } }
	}
}
