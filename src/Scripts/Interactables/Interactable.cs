/*
 * Keeps the list of hands hovering this object, added and removed by the hand hover callbacks; the
 * per-frame hover update does nothing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Lorbetor {
	/// <summary>
	/// Something a hand can hover and interact with. Disabling it stops hands from hovering it.
	/// </summary>
	public class Interactable : MonoBehaviour, IHandHoverHandler {
		private readonly List<Hand> m_HoveringHands = new List<Hand>(2);

		/// <summary>
		/// If any hand hovers this.
		/// </summary>
		public bool isHovered { get { return m_HoveringHands.Count > 0; } }

		/// <summary>
		/// The hands hovering this.
		/// </summary>
		public IReadOnlyList<Hand> hoveringHands { get { return m_HoveringHands; } }

		private void OnDisable() {
			// Only hands still pointing here are cleared, so a hand that has moved on keeps its
			// new target; the list is emptied afterwards.
			for (int i = m_HoveringHands.Count - 1; i >= 0; --i) {
				Hand hand = m_HoveringHands[i];
				if (hand && hand.hoveringInteractable == this)
					hand.hoveringInteractable = null;
			}
			m_HoveringHands.Clear();
		}

		void IHandHoverHandler.OnHandHoverBegin(Hand inHand) {
			// The check keeps each hand listed once if hover begins twice.
			if (!m_HoveringHands.Contains(inHand))
				m_HoveringHands.Add(inHand);
		}

		void IHandHoverHandler.OnHandHoverEnd(Hand inHand) {
			m_HoveringHands.Remove(inHand);
		}

		void IHandHoverHandler.HandHoverUpdate(Hand inHand) {
		}
	}
}
