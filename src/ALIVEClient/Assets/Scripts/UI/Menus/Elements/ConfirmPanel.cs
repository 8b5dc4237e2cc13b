/*
 * Base for confirm dialogs. Subclasses supply the buttons and map each one to an outcome. OpenImpl
 * parents the panel under a holder, stores a callback and scales the panel in. A button click, or
 * the Enter or Back hotkey, runs the callback once with that button's outcome and then closes the
 * panel. An optional countdown ends with the cancel outcome. All animations run in the realtime
 * phase.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Beaudio;
using BeauRoutine;
using BeauRoutine.Extensions;
using BeauUtil;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
	public abstract class AbstractConfirmPanel<OutcomeT> : MonoBehaviour, IHotKeyContext
	{
		[SerializeField] AudioEventID m_ConfirmOpen = AudioEventID.Null;
		[SerializeField] TextMeshProUGUI m_TitleText = default;
		[SerializeField] TextMeshProUGUI m_TimerText = default;

		private Action<OutcomeT> m_ConfirmAction;
		private string m_Title;
		private Routine m_Routine;

		/// <summary>
		/// Seconds left before auto-cancel; 0 means no countdown.
		/// </summary>
		private uint m_AutoCancelTimeout;
		private Routine m_TimerRoutine;


		#region Inspector

		protected abstract Button confirmButton { get; }
		protected abstract Button cancelButton { get; }

		protected abstract IEnumerable<Button> Buttons();

		protected abstract OutcomeT GetOutCome(Button button);

		#endregion // Inspector

		#region Unity Events

		private void Awake()
		{
			// Starts at the closed scale of 0.25, which OpenRoutine grows to 1.
			transform.localScale = Vector3.one * 0.25f;

			foreach (var button in Buttons())
			{
				// Each lambda captures its own button, so every button reports its own outcome.
				UnityEngine.Events.UnityAction action = 
					() => OnButtonClick(button)();
				button.onClick.AddListener(action);
			}

			if (!isOpen)
			{
				gameObject.SetActive(false);
			}
		}

		private Action OnButtonClick(Button inButton)
		{
			return () =>
			{
				// Buttons are interactable only between the end of the scale-in and the start of
				// closing, so clicks during animations are ignored.
				if (inButton.IsInteractable())
				{
					// The callback is cleared before closing and invoked afterwards, so it runs at
					// most once, and a callback that reopens the panel keeps its new callback.
					var action = m_ConfirmAction;
					m_ConfirmAction = null;

					CloseImpl();

					if (action != null)
						action(GetOutCome(inButton));
				}
			};
		}

		private void OnEnable()
		{
			HotKeyManager hotKeys = Singleton<HotKeyManager>.I;
			hotKeys.PushContext(this);
			// Enter maps to confirm and Back to cancel through the same handler, so the
			// interactable rule applies to hotkeys too.
			hotKeys.AddListener(HotKeyCode.Enter, HotKeyEvent.Down, OnButtonClick(confirmButton), this);
			hotKeys.AddListener(HotKeyCode.Back, HotKeyEvent.Down, OnButtonClick(cancelButton), this);
		}

		private void OnDisable()
		{
			// Skipped when the hotkey manager no longer exists.
			if (Singleton<HotKeyManager>.Exists)
			{
				HotKeyManager hotKeys = Singleton<HotKeyManager>.I;
				hotKeys.RemoveContext(this);
				hotKeys.RemoveListener(HotKeyCode.Enter, HotKeyEvent.Down, OnButtonClick(confirmButton), this);
				hotKeys.RemoveListener(HotKeyCode.Back, HotKeyEvent.Down, OnButtonClick(cancelButton), this);
			}
		}

		#endregion

		/// <summary>
		/// The Modal's transform.
		/// </summary>
		public Transform holder { get; private set; }

		/// <summary>
		/// If the modal is currently open.
		/// </summary>
		public bool isOpen { get; private set; } = false;

		protected void OpenImpl(Transform inHolder, Action<OutcomeT> inConfirmAction = null, string inTitle = null, uint inAutoCancelTimeout = 0)
		{
			if (isOpen)
			{
				CloseImmediateImpl();
			}
			
			isOpen = true;

			if(m_ConfirmAction != null)
			{
				m_ConfirmAction(GetOutCome(cancelButton));
			}
			m_ConfirmAction = inConfirmAction;

			holder = inHolder;
			m_Title = inTitle;
			m_AutoCancelTimeout = inAutoCancelTimeout;

			if (m_TimerText)
			{
				m_TimerRoutine.Stop();
				m_TimerText.gameObject.SetActive(false);
			}

			if (transform.parent != inHolder && isOpen && transform.parent.gameObject.activeInHierarchy)
			{
				// The panel is moving to a different holder while its old parent is visible, so it
				// shrinks out, reparents and reopens.
				m_Routine.Replace(this, ChangeHolderRoutine()).SetPhase(RoutinePhase.RealtimeUpdate);
			}
			else
			{
				if (!transform.parent.gameObject.activeInHierarchy)
				{
					// Under a hidden parent, the scale is reset so the open animation starts from
					// 0.25.
					transform.localScale = Vector3.one * 0.25f;
				}

				transform.SetParent(holder);
				transform.localPosition = Vector3.zero;
				transform.localRotation = Quaternion.identity;

				gameObject.SetActive(true);
				m_Routine.Replace(this, OpenRoutine()).SetPhase(RoutinePhase.RealtimeUpdate);
			}

			Beaudio.AudioEngine.PostEvent(m_ConfirmOpen).OverridePosition(transform.position);
		}

		private IEnumerator OpenRoutine()
		{
			if (m_TitleText != null)
				m_TitleText.text = !string.IsNullOrEmpty(m_Title) ? m_Title : "[Null]";

			// The countdown runs only when a timeout was given and timer text is assigned.
			if(m_AutoCancelTimeout > 0 && m_TimerText)
			{
				m_TimerText.text = m_AutoCancelTimeout.ToString();
				m_TimerText.gameObject.SetActive(true);
				m_TimerRoutine.Replace(this, AutoCancelTimerRoutine()).SetPhase(RoutinePhase.RealtimeUpdate);
			}

			yield return transform.ScaleTo(1, 0.3f, Axis.XYZ).Ease(Curve.BackOut);

			// Buttons become usable only after the scale-in completes.
			foreach (var button in Buttons())
			{
				button.interactable = true;
			}
		}

		private IEnumerator AutoCancelTimerRoutine()
		{
			// Counts down one second per step; for example, a timeout of 3 shows 2, 1 and 0, then
			// cancels.
			while (m_AutoCancelTimeout > 0)
			{
				yield return 1.0f;

				m_AutoCancelTimeout -= 1;
				m_TimerText.text = m_AutoCancelTimeout.ToString();
			}

			// Expiry reports the cancel button's outcome before closing.
			if (m_ConfirmAction != null)
				m_ConfirmAction(GetOutCome(cancelButton));
			CloseImpl();
		}

		private void StopAutoCancelTimer()
		{
			if (m_TimerText)
			{
				m_TimerRoutine.Stop();
				// Zeroing the timeout means a later OpenRoutine starts no countdown unless a new
				// timeout is given.
				m_AutoCancelTimeout = 0;
				m_TimerText.gameObject.SetActive(false);
			}
		}

		protected void CloseImpl()
		{
			// The close is animated, so isOpen stays true until CloseRoutine finishes.
			StopAutoCancelTimer();

			m_ConfirmAction = null;
			foreach (var button in Buttons())
			{
				button.interactable = false;
			}

			m_Routine.Replace(this, CloseRoutine()).SetPhase(RoutinePhase.RealtimeUpdate);
		}

		protected void CloseImmediateImpl()
		{
			StopAutoCancelTimer();

			m_ConfirmAction = null;
			m_Routine.Stop();
			// Hides the panel at once, with no animation, and restores the closed scale so the
			// next open animates from it.
			transform.localScale = Vector3.one * 0.25f;
			foreach (var button in Buttons())
			{
				button.interactable = false;
			}

			gameObject.SetActive(false);
			isOpen = false;
		}

		private IEnumerator CloseRoutine()
		{
			yield return transform.ScaleTo(0.25f, 0.3f, Axis.XYZ).Ease(Curve.BackIn);

			gameObject.SetActive(false);
			isOpen = false;
		}

		private IEnumerator ChangeHolderRoutine()
		{
			yield return transform.ScaleTo(0.25f, 0.5f, Axis.XYZ).Ease(Curve.BackIn);

			// The panel is kept invisible for a moment before being reparented to the new holder.
			transform.localScale = Vector3.zero;
			yield return 0.02f;

			transform.SetParent(holder);
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;
			transform.localScale = Vector3.one * 0.25f;

			gameObject.SetActive(true);

			yield return OpenRoutine();
		}
	}
}
