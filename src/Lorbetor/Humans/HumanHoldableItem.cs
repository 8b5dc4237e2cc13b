/*
 * Manages an item a human hand can hold, optionally tied to the hand's rigidbody by a physics
 * joint. Validate caches the joint, its rigidbody and its break limits; Awake stiffens the body
 * and tracks joint replacement. OnSpawn grows the collider in with a one-second tween, keeping the
 * joint unbreakable until the saved limits return. Hide records the item's pose relative to the
 * hand, and UnHide puts it back before respawning.
 */
using BeauRoutine;
using System;
using System.Collections;
using UnityEngine;
using Algebraic;
using Combinators;

namespace Lorbetor.Humans
{

	public class HumanHoldableItem : MonoBehaviour
	{
		#region Inputs

		public bool usesJoint => m_OptionalJoint != null;

		public Rigidbody rigidbody => m_Rigidbody;
		#region Serialized and Cached
		[SerializeField] private Transform m_ColliderScaler;
		[SerializeField] private Joint m_OptionalJoint;
		/// <summary>
		/// Break limits captured by Validate; Restore reapplies only break force and torque once
		/// the spawn tween completes.
		/// </summary>
		[SerializeField, HideInInspector] private JointData m_JointData;
		[SerializeField, HideInInspector] private Rigidbody m_Rigidbody;
		#endregion

		private Routine spawnRoutine;

		#endregion

		#region Validation and Caching

		/// <summary>
		/// A joint on this object is used when none is assigned; the rigidbody is read from the
		/// joint's object, so it keeps its old value when no joint is found.
		/// </summary>
		public void Validate()
		{
			if (m_OptionalJoint == null) { m_OptionalJoint = GetComponent<Joint>(); }
			if (m_OptionalJoint != null)
			{
				m_Rigidbody = m_OptionalJoint.GetComponent<Rigidbody>();
			}

			if (m_OptionalJoint)
			{
				m_JointData = new JointData(m_OptionalJoint);
			}
		}

		#endregion

		#region Projectile

		private void Awake()
		{
			if (m_OptionalJoint != null)
			{
				// Depends on Validate having cached m_Rigidbody whenever a joint exists.
				m_Rigidbody.solverIterations = 20;
				var destructibleJoint = m_OptionalJoint.GetComponent<DestructibleJoint>();
				if (destructibleJoint != null)
				{
					// Keeps m_OptionalJoint pointing at whichever joint DestructibleJoint supplies
					// in place of the old one.
					destructibleJoint.RegisterJointReset(m_OptionalJoint, (newJoint) =>
					{
						m_OptionalJoint = newJoint;
					});
				}
			}
		}

		#region Breaking and Breaking recovery
		private void OnJointBreak(float __)
		{
			if (m_OptionalJoint != null)
			{
				Routine.Start(OnBreakRoutine());
			}
		}

		private IEnumerator OnBreakRoutine()
		{
			// Ends when the joint field reads null or after one second, whichever comes first.
			yield return Routine.Race(Routine.WaitCondition(() => m_OptionalJoint == null, 0), Routine.WaitSeconds(1));
			if (m_OptionalJoint == null) // joint wasn't restored in the grace period
			{
				
				if (m_HoldingHand.ContainsNull()) yield break;
				// Only a still-null joint leads here: the holding hand, if any, gets BreakReaction
				// and the saved pose is dropped.
				m_HoldingHand.Match(a => a.BreakReaction(), () => { });
				m_RestorationData = OptionUtil.None;
			}
		}
        #endregion

        private Option<HumanHand> m_HoldingHand = OptionUtil.None;
        private Option<ItemRestorationData> m_RestorationData = OptionUtil.None;

        #region Spawn + Visual FX (SFX)

        public void OnSpawn()
		{
			if (m_ColliderScaler == null) { gameObject.SetActive(true); return; }
			// The collider starts at one tenth size and QuadIn-scales back to 1 over one second.
			m_ColliderScaler.localScale = Vector3.one * .1f;
			gameObject.SetActive(true);

			var tween = m_ColliderScaler.ScaleTo(1f, new TweenSettings() { Time = 1f, Curve = Curve.QuadIn }, Axis.XYZ);

			if (usesJoint)
			{
				// Infinite limits stop the joint breaking while the collider grows; the saved
				// limits return when the tween completes.
				m_OptionalJoint.breakTorque = float.PositiveInfinity;
				m_OptionalJoint.breakForce = float.PositiveInfinity;
				tween.OnComplete(() => m_JointData.Restore(m_OptionalJoint));
			}

			// Replace stops any earlier spawn tween, so repeated spawns never run two at once.
			spawnRoutine.Replace(this, tween);
		}

		#endregion

		#endregion

		#region Hand Interactions

		public void OnGrab(HumanHand humanHand)
		{
			// Grabbing an inactive item spawns it first.
			if (!gameObject.activeInHierarchy)
			{
				OnSpawn();
			}
			m_HoldingHand = humanHand;
			if (m_OptionalJoint)
			{
				m_OptionalJoint.connectedBody = humanHand.rigidbody;
				m_Rigidbody.isKinematic = false;
			}
		}

		public void OnDrop(HumanHand humanHand)
		{
			m_HoldingHand = OptionUtil.None;

		}

		public void Hide(HumanHand humanhand)
		{
			
			
			if(gameObject.activeSelf)
			{
				gameObject.SetActive(false);
				// A pose is recorded only when a joint exists; otherwise the restoration data
				// becomes None.
				m_RestorationData = m_OptionalJoint.FromNullable().Map(a =>
					new ItemRestorationData(humanhand.transform, transform));
			}
		}
		public void UnHide(HumanHand humanHand)
		{
			m_RestorationData.Match(a => a.Restore(humanHand.transform, transform), C.Nop);

			OnSpawn();
		}
		
		internal void Relenquish(HumanHand humanHand)
		{
			// Clearing the saved pose means a later UnHide only respawns the item where it lies.
			gameObject.SetActive(false);
			m_HoldingHand = OptionUtil.None;
			m_RestorationData = OptionUtil.None;
		}

        /// <summary>
        /// Example: hand at the origin, unrotated and unscaled, item at (0,1,0) stores (0,1,0);
        /// with the hand later at (2,0,0), Restore puts the item at (2,1,0).
        /// </summary>
        public struct ItemRestorationData
        {
            Vector3 relativePosition;
            Quaternion relativeRotation;
            public void Restore(Transform hand, Transform item)
            {
                item.position = hand.TransformPoint(relativePosition);
                item.rotation = hand.TransformRotation(relativeRotation);
            }
            public ItemRestorationData(Transform hand, Transform item)
            {
                relativePosition = hand.InverseTransformPoint(item.position);
                relativeRotation = hand.InverseTransformRotation(item.rotation);
            }
        }
        #endregion
        #region Serialized Utility Structs
        [Serializable]
		private struct JointData
		{
			public float breakForce;
			public float breakTorque;
			public Vector3 anchor;

			public JointData(Joint joint)
			{
				breakForce = joint.breakForce;
				breakTorque = joint.breakTorque;
				anchor = joint.anchor;
			}

			public void Restore(Joint joint)
			{
				joint.breakForce = breakForce;
				joint.breakTorque = breakTorque;
			}
		}
		#endregion
	}
}
