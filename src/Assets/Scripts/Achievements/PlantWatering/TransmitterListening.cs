/*
 * Loops two expanding, fading rings taken from the first two child sprites, with the second ring
 * starting one second after the first. StartGlow resets both rings to zero scale and full alpha,
 * then restarts the routine. OnDestroy stops it. Children 0 and 1 must exist and carry
 * SpriteRenderers.
 */
using System.Collections;
using UnityEngine;
using BeauRoutine;

namespace Lorbetor {
	public class TransmitterListening : MonoBehaviour {
		private Transform glow1;
		private SpriteRenderer glow1Sprite;
		private Transform glow2;
		private SpriteRenderer glow2Sprite;
		private Routine glowRoutine;

		// Use this for initialization
		void Start() {
			glow1 = transform.GetChild(0);
			glow1Sprite = glow1.GetComponent<SpriteRenderer>();
			glow2 = transform.GetChild(1);
			glow2Sprite = glow2.GetComponent<SpriteRenderer>();

			StartGlow();
		}

		void OnDestroy() {
			StopGlow();
		}

		public void StartGlow() {
			glow1.localScale = Vector3.zero;
			glow1Sprite.SetAlpha(1);
			
			glow2.localScale = Vector3.zero;
			glow2Sprite.SetAlpha(1);

			glowRoutine.Replace(this, Glow());
		}

		public void StopGlow() {
			glowRoutine.Stop();
		}

		IEnumerator Glow() {
			yield return Routine.Combine(
				SubGlow(glow1, glow1Sprite, 0),
				SubGlow(glow2, glow2Sprite, 1)
			);
		}

		IEnumerator SubGlow(Transform glow, SpriteRenderer sprite, float delay) {
			// Yielding a float waits that many seconds, which staggers the second ring.
			yield return delay;
			// Each ring grows to scale 2 on X and Y while fading to 0 over 2 s. Both tweens loop,
			// so each cycle restarts from zero scale and full alpha.
			yield return Routine.Combine(
				glow.ScaleTo(2, 2, Axis.XY).Ease(Curve.QuadOut).Loop(),
				sprite.FadeTo(0, 2).Loop()
			);
		}
	}
}
