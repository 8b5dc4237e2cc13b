/*
 * Runs the UI Image version of the transmitter glow. Child 0 loops an expanding ring that fades
 * out. After a one-second delay, child 1 keeps its scale and pulses its alpha between 1 and 0.2.
 * StartGlow resets these values and restarts the combined routine, and OnDestroy stops it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

using BeauRoutine;

namespace Lorbetor {
	public class TransmitterListeningUI : MonoBehaviour {
		private Transform glow1;
		private Image glow1Sprite;
		private Transform glow2;
		private Image glow2Sprite;
		private Routine glowRoutine;

		// Use this for initialization
		void Start() {
			glow1 = transform.GetChild(0);
			glow1Sprite = glow1.GetComponent<Image>();
			glow2 = transform.GetChild(1);
			glow2Sprite = glow2.GetComponent<Image>();

			StartGlow();
		}

		void OnDestroy() {
			StopGlow();
		}

		public void StartGlow() {
			glow1.localScale = Vector3.zero;
			glow1Sprite.SetAlpha(1);
			
			// Only the alpha of the second image is reset, because GlowPulse never changes its
			// scale.
			glow2Sprite.SetAlpha(1);

			glowRoutine.Replace(this, Glow());
		}

		public void StopGlow() {
			glowRoutine.Stop();
		}

		IEnumerator Glow() {
			yield return Routine.Combine(
				SubGlow(glow1, glow1Sprite, 0),
				GlowPulse(glow2, glow2Sprite, 1)
			);
		}

		IEnumerator SubGlow(Transform glow, Image sprite, float delay) {
			yield return delay;
			yield return Routine.Combine(
				glow.ScaleTo(2, 2, Axis.XY).Ease(Curve.QuadOut).Loop(),
				sprite.FadeTo(0, 2).Loop()
			);
		}

		IEnumerator GlowPulse (Transform glow, Image sprite, float delay)
		{
			yield return delay;
			// Fades to 0.2 over 1 s and back again, repeating without end.
			yield return sprite.FadeTo(0.2f, 1f).YoyoLoop(false);
		}
	}
}
