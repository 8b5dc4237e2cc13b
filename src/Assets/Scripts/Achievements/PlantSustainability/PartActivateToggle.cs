/*
 * Shows every object in toggleParts while the robot is not frozen and hides them all while it is
 * frozen. Awake hides them before it subscribes to the frozen-state change.
 */
using System;

using UnityEngine;

namespace Lorbetor {
	[Obsolete()]
	public class PartActivateToggle : Part {
		public GameObject[] toggleParts;
		
		void Awake() {
			TurnOnLight(false);

			onRobotFrozenChanged += OnRobotFrozenChanged;
		}

		private void TurnOnLight(bool inTurnOn) {
			if(inTurnOn) {
				foreach (var part in toggleParts) {
					part.SetActive(true);
				}
			} else {
				foreach (var part in toggleParts) {
					part.SetActive(false);
				}
			}
		}

		private void OnRobotFrozenChanged(bool inFrozen) {
			TurnOnLight(!inFrozen);
		}
	}
}
