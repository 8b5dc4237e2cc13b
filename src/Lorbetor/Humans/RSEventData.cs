/*
 * Tagged value that records one of three human events for rule scripts and lets a handler react by
 * case. Only speech carries data, a speech bubble key. HumanRSEvent is the serializable UnityEvent
 * that hands these values to listeners.
 */
using System;
using Lorbetor.Humans.HumanTypes;
using UnityEngine.Events;

namespace Lorbetor.Humans
{
	/// <summary>
	/// Something a human did that rule scripts hear: it spoke, it went into shutdown mode, or its mood changed.
	/// </summary>
	public struct RSEventData
	{
		private enum Kind
		{
			Speech,
			ShutDown,
			MoodChanged
		}

		private Kind m_Kind;
		private SpeechBubbleKey m_Speech;

		static public RSEventData OnSpeech(SpeechBubbleKey inKey)
		{
			return new RSEventData() { m_Kind = Kind.Speech, m_Speech = inKey };
		}

		static public RSEventData OnShutDownEvent()
		{
			return new RSEventData() { m_Kind = Kind.ShutDown };
		}

		static public RSEventData OnMoodChanged()
		{
			return new RSEventData() { m_Kind = Kind.MoodChanged };
		}

		/// <summary>
		/// Calls the action for the event's case.
		/// </summary>
		public void Match(Action inShutDown, Action<SpeechBubbleKey> inSpeech, Action inMoodChanged)
		{
			// Only the action for the stored kind runs, and a null action is skipped. A
			// default-constructed value has kind Speech with a default key, since Speech is the
			// enum's zero value.
			switch (m_Kind)
			{
				case Kind.Speech:
					inSpeech?.Invoke(m_Speech);
					break;
				case Kind.ShutDown:
					inShutDown?.Invoke();
					break;
				case Kind.MoodChanged:
					inMoodChanged?.Invoke();
					break;
			}
		}
	}

	[Serializable]
	public class HumanRSEvent : UnityEvent<RSEventData> { }
}
