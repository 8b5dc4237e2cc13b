/*
 * Links a PoweredProp on the same object to the rule script. While the component executes, the
 * prop's power-on and power-off events both run one handler, which raises the script trigger that
 * matches the prop's current power flag. A query reads that flag, and two actions set it or invert
 * it. CacheRefs fills m_Detector. StartExecuting adds the listeners and StopExecuting removes
 * them, so the calls must stay paired, or the handler would be registered twice and fire its
 * trigger twice.
 */
using RuleScript;
using RuleScript.Data;
using RuleScript.Runtime;

using UnityEngine;

namespace Lorbetor.Scripting
{
        [RSComponent("poweredprop")]
        [DisallowMultipleComponent]
        [AddComponentMenu("Scripting/Environment/RS PoweredProp")]
        public class RSPoweredProp : RSComponent
        {
                /// <summary>
                /// Hidden in the inspector and filled by CacheRefs from the same object.
                /// </summary>
                [SerializeField, HideInInspector] private PoweredProp m_Detector = null;

                public override void StartExecuting()
                {
			base.StartExecuting();

			m_Detector.onPoweredOn.AddListener(OnSetPower);
			// Both events share one handler, which reads the power flag instead of using which
			// event fired.
			m_Detector.onPoweredOff.AddListener(OnSetPower);
                }

		public override void StopExecuting()
		{
			base.StopExecuting();

			m_Detector.onPoweredOn.RemoveListener(OnSetPower);
			m_Detector.onPoweredOff.RemoveListener(OnSetPower);
		}

		void OnSetPower()
		{
			// Chooses the trigger from the power state at the moment of the call: true raises
			// OnPoweredOn, and false raises OnPoweredOff.
			if(m_Detector.power)
				Entity.Trigger(Triggers.OnPoweredOn);
			else
				Entity.Trigger(Triggers.OnPoweredOff);
		}

                #region Init

                protected override void CacheRefs()
                {
                        base.CacheRefs();
                        RSUtils.CacheComponentRef(this, ref m_Detector);
                }

                #endregion // Init

                [RSQuery("breakable:is-power-on", Name = "Lorbetor/PoweredProp/Is Power On", Description = "Returns true if the powered entity is on")]
                private bool IsPowerOn()
                {
                        return m_Detector.power;
                }

		[RSAction("poweredprop:set-power", Name = "Lorbetor/PoweredProp/Set Power", Description = "Sets the power state of the powered entity")]
		private void SetPower([RSParam("Power State")] bool inbPowered)
		{
			Debug.Log("[rs] Called set power: " +inbPowered);
			// This action raises no trigger itself. Script triggers only come from the prop's
			// events through OnSetPower, and only while the component is executing.
			m_Detector.SetPower(inbPowered);
		}

		[RSAction("poweredprop:toggle-power", Name = "Lorbetor/PoweredProp/Toggle Power", Description = "Toggles the power state of the powered entity")]
		private void TogglePower()
		{
			Debug.Log("[rs] Called toggle power");
			// Reads the current flag and passes its negation, so two toggles in a row leave the
			// power where it started.
			m_Detector.SetPower(!m_Detector.power);
		}

		#region Triggers

		/// <summary>
		/// Holds the trigger ids declared by attribute. Their values are not assigned anywhere in
		/// this class.
		/// </summary>
		static public class Triggers
		{
			[RSTrigger("poweredprop:on-powered-on", Name = "Lorbetor/PoweredProp/On Powered On", Description = "Triggers when this entity is powered on")]
			public readonly static RSTriggerId OnPoweredOn;

			[RSTrigger("breakable:on-powered-off", Name = "Lorbetor/PoweredProp/On Powered Off", Description = "Triggers when this entity is powered of")]
			public readonly static RSTriggerId OnPoweredOff;
		}

		#endregion // Triggers
	}
}
