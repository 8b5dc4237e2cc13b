/*
 * Pulses the LED's emission color while the robot is not frozen, and restores the base emission
 * color while it is frozen. Awake saves the base color and starts with the light off. It then
 * subscribes to the frozen-state event that Part raises.
 */
using System;
using System.Collections;

using BeauRoutine;
using UnityEngine;

namespace Lorbetor {
	[Obsolete()]
	public class LightLED : Part {
		public MeshRenderer lightLED;

		private Color _color;
		private Routine _pulseRoutine;

		// Use this for initialization
		void Awake() {
			// The material's starting emission color is saved here so that every pulse frame
			// scales from it and turning off restores it exactly.
			_color = lightLED.material.GetColor("_EmissionColor");
			TurnOnLight(false);

			onRobotFrozenChanged += OnRobotFrozenChanged;
		}

		private IEnumerator PulseLight() {
			// Tweens the intensity from 1 to 20 over 0.5 s and back again, repeating without end.
			// LinearToGammaSpace converts the intensity before it scales the saved color, so an
			// intensity of 1 leaves the base color unchanged.
			yield return Tween.Float(1, 20, (_intensity) => {
				Color baseColor = _color;
				Color emissionColor = baseColor * Mathf.LinearToGammaSpace(_intensity);

				lightLED.material.SetColor("_EmissionColor", emissionColor);
			}, 0.5f).YoyoLoop(false);
		}

		private void TurnOnLight(bool inTurnOn) {
			if(inTurnOn) {
				// Replace stops any pulse that is already running before it starts a new one, so
				// repeated turn-ons never stack routines.
				_pulseRoutine.Replace(this, PulseLight());
			} else {
				lightLED.material.SetColor("_EmissionColor", _color);
				_pulseRoutine.Stop();
			}
		}

		private void OnRobotFrozenChanged(bool inFrozen) {
			TurnOnLight(!inFrozen);
		}
	}
}
