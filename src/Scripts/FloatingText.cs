/*
 * Animates one pooled text label. Show sets the text, activates the object and starts
 * FloatRoutine, which moves the label up and fades it over m_Duration. The routine then restores
 * position and alpha and hands the instance to the callback.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
	/// <summary>
	/// A text that floats up and fades out, then tells its owner it is done (to return it to its pool).
	/// </summary>
	public class FloatingText : MonoBehaviour
	{
		[SerializeField] private Text m_Text = null;
		[SerializeField] private float m_Duration = 1f;
		[SerializeField] private float m_FloatDistance = 50f;

		private Coroutine m_Routine;

		/// <summary>
		/// Shows the text; inOnDone is called with this once it has faded.
		/// </summary>
		public void Show(string inText, Action<FloatingText> inOnDone)
		{
			if (!m_Text)
				m_Text = GetComponent<Text>();
			m_Text.text = inText;
			// The object is activated first because a coroutine cannot start on an inactive
			// object.
			gameObject.SetActive(true);

			// A running animation is stopped and its callback is never invoked; only the latest
			// callback fires.
			if (m_Routine != null)
				StopCoroutine(m_Routine);
			m_Routine = StartCoroutine(FloatRoutine(inOnDone));
		}

		private IEnumerator FloatRoutine(Action<FloatingText> inOnDone)
		{
			Vector3 start = transform.localPosition;
			Color color = m_Text.color;
			// With duration 1 and distance 50, half a second in the text is 25 units up at alpha
			// 0.5. A duration of 0 or less skips the loop, so the callback runs inside Show.
			for (float t = 0; t < m_Duration; t += Time.deltaTime)
			{
				float f = t / m_Duration;
				transform.localPosition = start + Vector3.up * (m_FloatDistance * f);
				color.a = 1 - f;
				m_Text.color = color;
				yield return null;
			}

			// Position and alpha are restored before the callback, so the instance is ready to
			// show again.
			transform.localPosition = start;
			color.a = 1;
			m_Text.color = color;
			m_Routine = null;
			if (inOnDone != null)
				inOnDone(this);
		}
	}
}
