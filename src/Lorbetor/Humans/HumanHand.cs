/*
 * Tracks which holdable item a hand has and lets other code swap, release, hide or break it. Init
 * runs once from Awake: it grabs the initial item, records whether a tracked object starts active,
 * and subscribes to live-mode changes. Leaving live mode restores that starting setup, and
 * entering live mode adopts a child item if the hand is empty. Hiding goes through a StateArbiter,
 * so callers hold handles and the arbiter's callback hides or unhides whatever item is current.
 */
using BeauUtil;
using BeauCast;
using System.Collections.Generic;
using BeauRoutine;
using UnityEngine;
using UnityEngine.Events;
using static Lorbetor.Playspace;

namespace Lorbetor.Humans
{
    public class HumanHand : MonoBehaviour
    {
        #region Fields

        /// <summary>
        /// Hidden serialized object whose GameObject's active flag is recorded at Init and restored
        /// each time live mode ends.
        /// </summary>
        [SerializeField, HideInInspector] private Transform m_InitialHeldItem;
        [SerializeField] private HumanHoldableItem m_InitialItem;
        /// <summary>
        /// The item this hand holds now. It is read-only in the inspector and is changed only by
        /// this class.
        /// </summary>
        [SerializeField, ReadOnly] private HumanHoldableItem m_CurrentHeldItem;
		/// <summary>
		/// OnValidate fills this in the editor from the nearest parent Rigidbody, so it is
		/// serialized rather than looked up at runtime.
		/// </summary>
		[SerializeField, HideInInspector] private Rigidbody m_Rigidbody;

		public UnityEvent<bool> OnBreak { get; private set; } = new BreakEvent();
		private bool m_Initialized;
		private StateArbiter<HideItemsState> m_HideItemsState;

		public Rigidbody rigidbody => m_Rigidbody;


        public HumanHoldableItem HeldItem => m_CurrentHeldItem;

        #endregion
        #region Methods

        private void OnValidate()
        {
			// Cache
			m_Rigidbody = GetComponentInParent<Rigidbody>();
		}

        private void Awake()
        {
			Init();
        }

		private void Init()
		{
			// The flag keeps a repeated call from registering a second live-mode listener or
			// creating a second arbiter.
			if (m_Initialized)
				return;
			m_Initialized = true;

			m_CurrentHeldItem = m_InitialItem;
			m_InitialItem?.OnGrab(this);
			// Stays null when there is no m_InitialHeldItem. The lambda below captures this value,
			// so the starting active state is fixed at Init.
			bool? heldItemStartsOn = null;
			if(m_InitialHeldItem != null)
				heldItemStartsOn = m_InitialHeldItem?.gameObject?.activeSelf;
			Messenger.Require(this).Register(Playspace.Message.LiveModeChanged, (bool liveMode) =>
			{
				Reset( liveMode, heldItemStartsOn);
			});

			// Starts at DontHide with Lowest priority. Each state the arbiter settles on is
			// applied to whichever item is held at that moment.
			m_HideItemsState = new StateArbiter<HideItemsState>(a =>
			{
				switch (a)
				{
					case HideItemsState.Hide:
                        HideHeldItem();
						break;
					case HideItemsState.DontHide:
						UnHideHeldItem();
						break;
				}
			}, HideItemsState.DontHide, StateArbiter.Priority.Lowest);
        }

		internal void ReleaseItem()
		{
            // Precondition: an item must be held, because Relenquish is called on
            // m_CurrentHeldItem without a null check.
            m_CurrentHeldItem.Relenquish(this);
            m_CurrentHeldItem = null;
        }

		public void SetInitialHeldItem(HumanHoldableItem item)
		{
			m_InitialItem = item;
		}

        public void HoldItem(HumanHoldableItem inItem)
		{
			// The old item is let go before the new one is grabbed; with no current item, that
			// step is skipped.
			m_CurrentHeldItem?.Relenquish(this);
			m_CurrentHeldItem = inItem;
			inItem.OnGrab(this);
		}

		public void Reset(bool inLiveMode, bool? inItemActivityState)
		{
			// Leaving live mode drops the hide requests, points the hand back at its initial item
			// and restores the tracked object's starting active state. OnGrab is not called on the
			// initial item again here.
			if(!inLiveMode)
			{
				m_HideItemsState.Reset(HideItemsState.DontHide, StateArbiter.Priority.Lowest);
				m_CurrentHeldItem = m_InitialItem;
				if (m_InitialHeldItem != null)
				{
					m_InitialHeldItem.gameObject.SetActive(inItemActivityState.GetValueOrDefault());
				}
			}
			else if(m_CurrentHeldItem == null)
			{
				var itemInChildren = GetComponentInChildren<HumanHoldableItem>();
				if(itemInChildren)
				{
					m_CurrentHeldItem = itemInChildren;
					m_CurrentHeldItem.OnGrab(this);
				}
			}
		}

        /// <summary>
        /// Lets a caller end its hide request later without reaching the hand's arbiter; Release
        /// removes exactly the request this handle was made for.
        /// </summary>
        public struct HideStateHandle
		{
			private StateArbiter<HideItemsState>.Handle handle;
			private StateArbiter<HideItemsState> arbiter;

			public HideStateHandle(StateArbiter<HideItemsState>.Handle handle, StateArbiter<HideItemsState> arbiter)
			{
				this.handle = handle;
				this.arbiter = arbiter;
			}

			public void Release()
			{
				arbiter.RemoveState(handle);
			}
		}

		public void HideHeldItem(out HideStateHandle outHandle)
		{
			// Each call adds a separate Hide request at Neutral priority, so several callers can
			// hide the item and each releases its own request.
			m_HideItemsState.AddTemporaryState(HideItemsState.Hide, out StateArbiter<HideItemsState>.Handle handle, StateArbiter.Priority.Neutral);
			outHandle = new HideStateHandle(handle, m_HideItemsState);
		}

		private void HideHeldItem()
		{
			m_CurrentHeldItem?.Hide(this);
        }

		private void UnHideHeldItem()
		{
            m_CurrentHeldItem?.UnHide(this);
        }

        public void BreakReaction()
		{
			if(m_CurrentHeldItem != null)
			{
				// Reports true only when the held item has a LiveRigidbody whose contact log is
				// dirty; a missing component or missing log gives false.
				OnBreak.Invoke(m_CurrentHeldItem.GetComponent<LiveRigidbody>()?.contactLog?.IsDirty() ?? false);
			}
			else
			{
				OnBreak.Invoke(false);
			}
			// The hand drops its item without calling Relenquish on it.
			m_CurrentHeldItem = null;
		}
        public enum HideItemsState { Hide, DontHide };
        #endregion
        /// <summary>
        /// Concrete subclass used to create the OnBreak event.
        /// </summary>
        class BreakEvent : UnityEvent<bool>
		{
			public BreakEvent() { }
		}
	}
}
