/*
 * Part wrapper that forwards powering and actuation to its IKArmControl and exposes an IKArmData
 * instance as its controllable data.
 */
using System;
using BeauUtil;
using UnityEngine;
using UnityEngine.Serialization;

namespace Lorbetor
{
	[Obsolete]
	public class IKArm : MultiPart
	{
		[SerializeField] private IKArmControl m_Control = null;

		private IKArmData m_Data = new IKArmData();

		public IControllableData actuatorData
		{
			get { return m_Data; }
		}

		public void SetPowered(bool inPowered)
		{
			m_Control.SetPowered(inPowered);
		}

		public float Actuate(float inPower)
		{
			return m_Control.Actuate(inPower);
		}
	}
}
