/*
 * Measures each collision on this body part and passes its strength, tagged with m_Location, to
 * the HumanImpactProcessor that registered itself here.
 */
using UnityEngine;
using Lorbetor.Humans.HumanTypes;

namespace Lorbetor.Humans
{
	[RequireComponent(typeof(Rigidbody))]
	public class HumanImpactMeter : MonoBehaviour
	{
		[SerializeField, HideInInspector] private HumanImpactProcessor m_HumanImpactProcessor;
		[SerializeField] private ImpactMeterLocation m_Location;
		[SerializeField, Range(0f, 1f), Tooltip("At 0 only velocity is taken into account.")] private float m_WeightFactor = 0f;
		[SerializeField] private float m_Modifier = 1f;

		public HumanImpactProcessor HumanImpactProcessor
		{
			set => m_HumanImpactProcessor = value;
		}
		private void OnCollisionEnter(Collision collision)
		{
			var impulse = collision.impulse.magnitude;
			// m_WeightFactor blends relative speed toward impulse: speed 4, impulse 10 and a
			// factor of 0.5 give 7, and an m_Modifier of 2 makes it 14.
			var velocity = Mathf.Lerp(collision.relativeVelocity.magnitude, impulse, m_WeightFactor) * m_Modifier;
			m_HumanImpactProcessor?.ReadImpactForce(velocity, m_Location);
		}
	}
}
