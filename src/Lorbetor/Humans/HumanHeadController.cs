/*
 * Looks up the configured head animation for a key and runs it as a routine on the body, pushing
 * alternating torque impulses into the head rigidbody.
 */
using System.Collections;
using BeauRoutine;
using Lorbetor.Humans.HumanTypes;
using UnityEngine;

namespace Lorbetor.Humans
{
	/// <summary>
	/// Moves the human's head (nod, shake, startle, talk) with torque impulses on the head's body.
	/// </summary>
	public class HumanHeadController
	{
		private readonly HumanBody m_Body;
		private readonly HumanConfigurables m_Config;
		private Routine m_Routine;

		public HumanHeadController(HumanBody inBody, HumanConfigurables inConfig)
		{
			m_Body = inBody;
			m_Config = inConfig;
		}

		/// <summary>
		/// Plays the given head animation, replacing one playing.
		/// </summary>
		public void AnimateHead(HeadAnimationKey inKey)
		{
			if (m_Body == null || m_Config == null || m_Config.headAnimationData == null)
				return;

			// The first entry with a matching key is used. With no match nothing plays, and any
			// running animation continues.
			foreach (HeadAnimationData data in m_Config.headAnimationData)
			{
				if (data.key == inKey)
				{
					m_Routine.Replace(m_Body, AnimateRoutine(data));
					return;
				}
			}
		}

		private IEnumerator AnimateRoutine(HeadAnimationData inData)
		{
			Rigidbody head = m_Body.rigidbodies != null ? m_Body.rigidbodies.headRb : null;
			if (head == null)
				yield break;

			// At least one beat runs, even if beats is zero or negative.
			int count = Mathf.Max(1, inData.beats);
			for (int i = 0; i < count; i++)
			{
				// Even beats push with the configured torque and odd beats push back, so beats = 3
				// gives +, −, + and the head swings to and fro.
				float sign = (i % 2 == 0) ? 1f : -1f;
				head.AddRelativeTorque(inData.torque * sign, ForceMode.Impulse);
				// A positive interval waits that many seconds between beats; otherwise each beat
				// follows one frame after the last.
				if (inData.interval > 0)
					yield return inData.interval;
				else
					yield return null;
			}
		}
	}
}
