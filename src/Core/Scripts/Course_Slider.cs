/*
 * Dims lights and ambient colours according to the height of a jointed slider. Start records the
 * default intensities and ambient colours, works out the slider's travel range from the joint's
 * linear limit, and puts the slider at the top. Each frame Update turns the height into a 0–1
 * value that scales both lights and blends the ambient colour. When light2 drops to 10 or below,
 * Update switches to the off look and disables otherlights. Any live-mode change restores the
 * defaults.
 */
using Lorbetor;
using UnityEngine;

using BeauRoutine;
using BeauCast;

namespace Lorbetor
{
	public class Course_Slider : MonoBehaviour
	{
		public ConfigurableJoint slider;

		public Light light1;
		public Light light2;
		private float m_defaultLight1Intensity;
		private float m_defaultLight2Intensity;

		public GameObject lightOff;
		public GameObject lightOn;

		private Vector3 m_defaultSliderPosition;

		private Messenger m_Messenger;
		private float m_currentIntensity1;
		private float m_currentIntensity2;
		private float m_minSlide;
		private float m_maxSlide;

		private Color m_defaultEnvColor;
		private Color m_defaultGround;
		private Color m_defaultEquator;

		public Color dimmedColor;

		public GameObject[] otherlights;

		void Start()
		{
			m_defaultEnvColor = RenderSettings.ambientLight;
			m_defaultGround = RenderSettings.ambientGroundColor;
			m_defaultEquator = RenderSettings.ambientEquatorColor;

			m_defaultLight1Intensity = light1.intensity;
			m_defaultLight2Intensity = light2.intensity;

			m_defaultSliderPosition = slider.transform.position;

			// Travel runs limit units either side of the starting height. For example, start 1 and
			// limit 0.5 give a range of 0.5 to 1.5; a zero limit leaves no range.
			m_minSlide = m_defaultSliderPosition.y - slider.linearLimit.limit;
			m_maxSlide = m_defaultSliderPosition.y + slider.linearLimit.limit;

			m_Messenger = Messenger.Require(this);
			m_Messenger.Register<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged);

			slider.transform.position = new Vector3(m_defaultSliderPosition.x, m_maxSlide, m_defaultSliderPosition.z);
		}

		void Update()
		{
			var max = m_maxSlide;
			var min = m_minSlide;
			var cur = slider.transform.position.y;

			// With that range, a height of 1.25 gives 0.75, so each light gets 75% of its default
			// intensity.
			var value = (cur - min) / (max - min);

			m_currentIntensity1 = value * m_defaultLight1Intensity;
			m_currentIntensity2 = value * m_defaultLight2Intensity;

			light1.intensity = m_currentIntensity1;
			light2.intensity = m_currentIntensity2;

			// Checking lightOn makes each switch happen once, when the threshold is crossed,
			// rather than on every frame.
			if (light2.intensity <= 10 && lightOn.activeSelf)
			{
				lightOff.SetActive(true);
				lightOn.SetActive(false);
				RenderSettings.ambientGroundColor = Color.black;
				RenderSettings.ambientEquatorColor = Color.black;
				foreach (var otherlight in otherlights)
				{
					otherlight.SetActive(false);
				}
			}
			else if (light2.intensity > 10 && !lightOn.activeSelf)
			{
				lightOff.SetActive(false);
				lightOn.SetActive(true);
				RenderSettings.ambientGroundColor = m_defaultGround;
				RenderSettings.ambientEquatorColor = m_defaultEquator;
				foreach (var otherlight in otherlights)
				{
					otherlight.SetActive(true);
				}
			}
			RenderSettings.ambientLight = Color.Lerp(dimmedColor, m_defaultEnvColor, value);
		}

		private void OnLiveModeChanged(bool inLive)
		{
			light1.intensity = m_defaultLight1Intensity;
			light2.intensity = m_defaultLight2Intensity;
			RenderSettings.ambientLight = m_defaultEnvColor;
			// Ground and equator colours and the on/off objects are not reset here. The next
			// Update settles them from the restored top position.
			slider.transform.position = new Vector3(m_defaultSliderPosition.x, m_maxSlide, m_defaultSliderPosition.z);

			foreach (var otherlight in otherlights)
			{
				otherlight.SetActive(true);
			}
		}
	}
}
