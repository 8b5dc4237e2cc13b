/*
 * Applies each leg state the base state controller settles on. It finds that key's configured
 * data, sets the animator bools, picks the rig's force set, and tells the owner through
 * m_OnLegEvent whether the feet should follow their targets. Which key wins is decided in
 * HumanStateController; this class only reacts in OnChange.
 */
using System;
using Lorbetor.Humans.HumanTypes;
using UnityEngine;

namespace Lorbetor.Humans
{
	/// <summary>
	/// Plays the human's leg animations: the animator bools of the winning leg state,
	/// the body forces for sitting and limp, and whether the feet follow their targets.
	/// </summary>
	public class HumanLegsController : HumanStateController<LegAnimationKey>
	{
		public enum LegEvent
		{
			DisableFootTargets,
			EnableFootTargets
		}

		private readonly Animator m_Animator;
		private readonly HumanConfigurables m_Config;
		private readonly Action<LegEvent> m_OnLegEvent;
		private readonly HumanTargetsRig m_Rig;

		public HumanLegsController(Animator inAnimator, HumanConfigurables inConfig, MonoBehaviour inHost, LegAnimationKey inFavoriteLeg, Action<LegEvent> inOnLegEvent, HumanTargetsRig inRig)
			: base(inHost, inFavoriteLeg)
		{
			m_Animator = inAnimator;
			m_Config = inConfig;
			m_OnLegEvent = inOnLegEvent;
			m_Rig = inRig;
			// Runs last, after every field that OnChange reads has been set.
			Start();
		}

		protected override void OnChange(LegAnimationKey inKey)
		{
			LegAnimationData data = FindData(inKey);

			if (m_Animator != null && m_Config != null)
			{
				// All listed leg bools are cleared before the new state's bools are set, so only
				// the winning state's bools stay true. Bools missing from legAnimationBools are
				// never cleared.
				if (m_Config.legAnimationBools != null)
				{
					foreach (string parameter in m_Config.legAnimationBools)
						m_Animator.SetBool(parameter, false);
				}

				if (data.animatorBools != null)
				{
					foreach (string parameter in data.animatorBools)
						m_Animator.SetBool(parameter, true);
				}
			}

			if (m_Rig != null)
			{
				switch (inKey)
				{
					case LegAnimationKey.Sit:
						m_Rig.SetSitForces();
						break;
					case LegAnimationKey.Limp:
						m_Rig.SetLimpForces();
						break;
					default:
						m_Rig.SetDefaultForces();
						break;
				}
			}

			// Only Limp releases the feet from their targets; every other state, including Sit,
			// re-enables them.
			bool loose = inKey == LegAnimationKey.Limp;
			m_OnLegEvent?.Invoke(loose ? LegEvent.DisableFootTargets : LegEvent.EnableFootTargets);
		}

		private LegAnimationData FindData(LegAnimationKey inKey)
		{
			if (m_Config != null && m_Config.legAnimations != null)
			{
				foreach (LegAnimationData data in m_Config.legAnimations)
				{
					if (data.key == inKey)
						return data;
				}
			}

			// An unconfigured key gets a blank entry with no animator bools, so every listed bool
			// ends false.
			return new LegAnimationData() { key = inKey };
		}
	}
}
