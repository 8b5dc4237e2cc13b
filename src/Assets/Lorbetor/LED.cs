/*
 * Drives a light and a glow sprite from channel signals on each powered step. OnInit reads the
 * color, start-on, pulse and pulse-time properties and keeps the default color and start state in
 * sync with edits. StartPower resets the pulse clock and the signal detector. OnPower maps the
 * detected strength onto light intensity, glow alpha and an optional pulse, and EndPower restores
 * the idle look.
 */
using BeauRoutine;
using Beaudio;
using BeauUtil;
using UnityEngine;

namespace Lorbetor
{
	public class LED : ControllableBase
	{
		[SerializeField] private Light m_Light;
		[SerializeField] private SpriteRenderer m_Glow;

		private Property<Color> m_Color;
		private Property<bool> m_StartOn;
		private Property<bool> m_Pulse;
		private Property<float> m_PulseTime;

		private Color m_DefaultColor;
		private bool m_DefaultStartOn;
		private float m_DefaultIntensity;

		/// <summary>
		/// Pulse phase measured in pulse periods; it advances only while a signal is present and
		/// resets to 0 otherwise.
		/// </summary>
		private float m_Time;

		private FourWaySignalDetector m_SignalDetector = new FourWaySignalDetector(Channel.A, Channel.B, Channel.C, Channel.D, 0.01f, 0.03f);

		private AudioObject m_audioObject;

		public override ControllableBase.Class type
		{
			get { return ControllableBase.Class.LED; }
		}

		protected override void OnInit()
		{
			m_audioObject = AudioObject.Require(this);

			m_DefaultIntensity = m_Light.intensity;

			m_Color = part.properties.Get<Color>("color");
			OnColorChanged(m_Color.Value);
			m_Color.OnValueChanged += OnColorChanged;

			m_StartOn = part.properties.Get<bool>("startOn");
			m_DefaultStartOn = m_StartOn.Value;
			m_StartOn.OnValueChanged += OnStartOnChanged;

			m_Pulse = part.properties.Get<bool>("pulse");

			m_PulseTime = part.properties.Get<float>("pulseTime");
		}

		protected override void OnShutdown()
		{
		}

		protected override void StartPower()
		{
			m_Time = 0;
			m_SignalDetector.Reset(m_DefaultStartOn);
		}

		protected override float OnPower(float inPower)
		{
			bool wasAvailable = m_SignalDetector.Detect(signalListener, out float signalStrength);
			// Any positive strength counts as on.
			bool wasChanged = signalStrength > 0;

			if (m_Pulse.Value && m_PulseTime.Value > 0)
			{
				// PingPong over 0..1 makes the strength rise and fall; with pulseTime 2 and a 0.02
				// s step the phase grows by 0.01 per step, so each rise takes 2 s.
				signalStrength *= Mathf.PingPong(m_Time, 1);
				if (wasChanged)
				{
					m_Time += Time.fixedDeltaTime / m_PulseTime.Value;
				}
				else
				{
					m_Time = 0;
				}
			}

			// The light toggles and the sound plays only when the on state flips, not on every
			// step.
			if (wasChanged != m_Light.enabled)
			{
				m_Light.enabled = wasChanged;
				m_Glow.enabled = wasChanged;

				if (wasAvailable)
				{
					AudioEngine.PostEvent(1905535340, m_audioObject);
				}
				else
				{
					AudioEngine.PostEvent(-92333902, m_audioObject);
				}
			}
			if (wasChanged)
			{
				m_Light.intensity = m_DefaultIntensity * signalStrength;
				RendererUtil.SetAlpha(m_Glow, signalStrength);
			}

			if (scriptHook.isReferenced)
			{
				scriptHook.readoutData["intensity"] = signalStrength;
			}

			// The LED reports no power draw.
			return 0;
		}

		protected override void EndPower()
		{
			m_Light.color = m_DefaultColor;
			m_Glow.color = m_DefaultColor;
			m_Light.enabled = m_DefaultStartOn;
			m_Glow.enabled = m_DefaultStartOn;
		}

		private void OnColorChanged(Color inColor)
		{
			m_DefaultColor = inColor;
			m_Light.color = inColor;
			m_Glow.color = inColor;
		}

		private void OnStartOnChanged(bool inValue)
		{
			m_DefaultStartOn = inValue;
			m_Light.enabled = inValue;
			m_Glow.enabled = inValue;
		}
	}
}
