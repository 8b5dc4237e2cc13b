/*
 * Stores a ScrollRect's position in a FloatRef. One frame after Awake, it applies the stored value
 * and then writes every later scrollbar change back to it. If both axes scroll, both read and
 * write the same single value.
 */
using BeauRoutine;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections;

namespace Lorbetor {
	public class PersistentScrollValue : MonoBehaviour {

		[SerializeField] private FloatRef m_ScrollValue;
		[SerializeField] private ScrollRect m_ScrollRect;
		private void Awake() {
			Routine.Start(this, InitRoutine());
		}

		private IEnumerator InitRoutine() {
			// The stored position is applied one frame after Awake, not during it.
			yield return Routine.WaitFrames(1);
			// If either reference is missing, nothing is applied or listened to.
			if (m_ScrollRect && m_ScrollValue) {
				if (m_ScrollRect.vertical) {
					m_ScrollRect.verticalNormalizedPosition = m_ScrollValue.val;
					m_ScrollRect.verticalScrollbar.onValueChanged.AddListener((y) => m_ScrollValue.val = y);
				}
				// A horizontal listener writes to the same value as the vertical one, so the last
				// axis to change sets what is stored.
				if (m_ScrollRect.horizontal) {
					m_ScrollRect.horizontalNormalizedPosition = m_ScrollValue.val;
					m_ScrollRect.horizontalScrollbar.onValueChanged.AddListener((x) => m_ScrollValue.val = x);
				}

				
			}
		}

	}
}
