/*
 * At Awake, every impact meter under the human is wired to this processor. For each reported hit,
 * thresholds from the human's config decide between a knockout, an annoyance reaction or nothing.
 */
using Lorbetor.Humans.HumanTypes;
using UnityEngine;
using Mood = Lorbetor.Humans.HumanTypes.Mood;

namespace Lorbetor.Humans
{
	/// <summary>
	/// Turns the hits measured by a human's impact meters into reactions:
	/// a hard enough hit knocks the human out, a lighter one bumps its mood and makes it wince.
	/// </summary>
	[RequireComponent(typeof(HumanAdultController))]
	public class HumanImpactProcessor : MonoBehaviour
	{
		[SerializeField] private float m_WinceDuration = 1f;

		private HumanAdultController m_Human;

		private void Awake()
		{
			m_Human = GetComponent<HumanAdultController>();
			// The true argument includes inactive meters, so body parts enabled later still report
			// here.
			foreach (HumanImpactMeter meter in GetComponentsInChildren<HumanImpactMeter>(true))
				meter.HumanImpactProcessor = this;
		}

		/// <summary>
		/// A meter at the given place of the body measured a hit of the given strength.
		/// </summary>
		public void ReadImpactForce(float inForce, ImpactMeterLocation inLocation)
		{
			// Hits count only in live mode and only while the human is conscious.
			if (m_Human == null || !Playspace.liveMode || m_Human.isUnconscious)
				return;

			HumanConfigurables config = m_Human.config;
			// Any hit at or above hitForceThreshold knocks the human out, while a head hit only
			// needs knockoutForce. With thresholds of 20 and 12, a head hit of 15 knocks out, but
			// the same hit elsewhere does not.
			bool knockout = inForce >= config.hitForceThreshold
				|| (inLocation == ImpactMeterLocation.Head && inForce >= config.knockoutForce);
			if (knockout)
			{
				m_Human.Knockout();
				return;
			}

			if (inForce >= config.annoyanceForceThreshold)
			{
				HumanControllers controllers = m_Human.Controllers;
				// The hit's force is used as the Bump amount, so the mood change grows with the
				// strength of the hit.
				controllers.moodController?.handler.scalarAction(Mood.ScalarAction.Bump, inForce);
				controllers.faceController?.AddStaticAnimation(StaticFacialAnimationKey.Hit, m_WinceDuration, config.priorities.bumpReaction);
			}
		}
	}
}
