/*
 * Pushes a hand rigidbody through a repeating four-phase cycle. Each physics step it adds an
 * impulse along one of the base part's local axes. stepTimer wraps every stepRate seconds, and
 * each quarter of that period picks the direction.
 */
using UnityEngine;

namespace Lorbetor {
	public class ArmPartIK : MonoBehaviour {

		public Rigidbody basePart;
		public Rigidbody upperPart;
		public Rigidbody lowerPart;
		public Rigidbody handPart;

		public float liftForce = 300;

		public float stepRate = 2;
		public float stepTimer;

		private Vector3 baseForce;
		private Vector3 upperForce;
		private Vector3 lowerForce;
		private Vector3 handForce;

		private void FixedUpdate() {
			stepTimer += Time.deltaTime;
			if (stepTimer >= stepRate) {
				// Subtracting rather than zeroing keeps the overshoot, so the phases do not drift
				// from the stepRate period.
				stepTimer -= stepRate;
			}
			// Quarters are tested from the last one down: with stepRate 2, a timer of 1.6 pushes
			// down, 1.2 forward, 0.7 down again and 0.3 backward.
			if (stepTimer > stepRate * 0.75f) {
				handForce = basePart.transform.TransformDirection(-Vector3.up) * liftForce * Time.deltaTime;
				handPart.AddForce(handForce, ForceMode.Impulse);
				Debug.DrawRay(handPart.transform.position, handForce, Color.cyan);
			} else if (stepTimer > stepRate * 0.5f) {
				handForce = basePart.gameObject.transform.TransformDirection(Vector3.forward) * liftForce * Time.deltaTime;
				handPart.AddForce(handForce, ForceMode.Impulse);
				Debug.DrawRay(handPart.transform.position, handForce, Color.blue);
			} else if (stepTimer > stepRate * 0.25f) {
				handForce = basePart.gameObject.transform.TransformDirection(-Vector3.up) * liftForce * Time.deltaTime;
				handPart.AddForce(handForce, ForceMode.Impulse);
				Debug.DrawRay(handPart.transform.position, handForce, Color.green);
			} else {
				handForce = basePart.gameObject.transform.TransformDirection(-Vector3.forward) * liftForce * Time.deltaTime;
				handPart.AddForce(handForce, ForceMode.Impulse);

				Debug.DrawRay(handPart.transform.position, handForce, Color.red);
			}
		}

	}
}
