/*
 * Arm animation controller: whenever the winning arm key changes, it switches the rig's arm
 * targets on or off and sets the animator triggers that belong to the new key.
 */
using Lorbetor.Humans.HumanTypes;
using UnityEngine;

namespace Lorbetor.Humans
{
	/// <summary>
	/// Plays the human's arm animations: the animator triggers of the winning arm state,
	/// with the arm targets let loose while limp.
	/// </summary>
	public class HumanArmsController : HumanStateController<ArmAnimationKey>
	{
		private readonly HumanConfigurables m_Config;
		private readonly Animator m_Animator;
		private readonly HumanTargetsRig m_Rig;
		private readonly HumanBody m_Body;

		public HumanArmsController(HumanConfigurables inConfig, Animator inAnimator, MonoBehaviour inHost, ArmAnimationKey inFavoriteArm, HumanTargetsRig inRig, HumanBody inBody)
			: base(inHost, inFavoriteArm)
		{
			m_Config = inConfig;
			m_Animator = inAnimator;
			m_Rig = inRig;
			m_Body = inBody;
			Start();
		}

		protected override void OnChange(ArmAnimationKey inKey)
		{
			if (m_Rig != null)
			{
				// Limp frees the arm targets; any other key turns them back on.
				if (inKey == ArmAnimationKey.Limp)
					m_Rig.DisableArmTargets();
				else
					m_Rig.EnableArmTargets();
			}

			if (m_Animator == null || m_Config == null || m_Config.armAnimations == null)
				return;

			foreach (ArmAnimationData data in m_Config.armAnimations)
			{
				if (data.animatorTriggers == null)
					continue;

				foreach (string trigger in data.animatorTriggers)
				{
					// Triggers of the other keys are reset, so one queued for a previous state
					// cannot fire after the change.
					if (data.key == inKey)
						m_Animator.SetTrigger(trigger);
					else
						m_Animator.ResetTrigger(trigger);
				}
			}
		}
	}
}
