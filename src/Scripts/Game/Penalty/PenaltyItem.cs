/*
 * Shows a penalty line when its penalty is invoked, posts its notification sound only the first
 * time it is shown, and asks the enclosing penalty list to show itself.
 */
using Beaudio;
using TMPro;
using UnityEngine;

namespace Lorbetor.Penalty
{
	/// <summary>
	/// A penalty in the penalty list: hidden until the penalty is invoked, then shown with a notification sound.
	/// </summary>
	public class PenaltyItem : MonoBehaviour
	{
		[SerializeField] private TMP_Text m_Description = null;
		[SerializeField, Tooltip("Sound played when the penalty is invoked")] private int m_NotificationEvent = 0;

		public TMP_Text description { get { return m_Description; } }

		/// <summary>
		/// If set, invoking the penalty plays no sound.
		/// </summary>
		public bool suppressAudioNotification { get; set; }

		/// <summary>
		/// Shows the penalty as invoked.
		/// </summary>
		public void InvokePenalty()
		{
			bool wasShown = gameObject.activeSelf;
			gameObject.SetActive(true);

			// No sound plays when the item was already shown, when audio is suppressed, or when
			// the event is 0.
			if (!wasShown && !suppressAudioNotification && m_NotificationEvent != 0)
				AudioEngine.PostEvent(m_NotificationEvent, AudioObject.Require(this));

			// The list is looked up on every call, so it is shown even if this item already was.
			PenaltyListUI list = GetComponentInParent<PenaltyListUI>();
			if (list)
				list.Show();
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}
	}
}
