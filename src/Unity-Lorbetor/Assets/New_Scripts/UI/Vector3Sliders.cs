/*
 * Edits a Vector3 through three sliders. Each slider shows its value to four decimals and sits in
 * a zoomable window of width currentRange centred on its current value. Init clears and rewires
 * every listener, so it can be called again with new values. Plus and minus buttons nudge one axis
 * by m_IncrementAmt, and one button copies x to y and z. Any slider change rebuilds cachedVector3
 * and passes it to OnVector3ValueChanged.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using I2.Loc;
using TMPro;
using TMPro.Examples;
using Lorbetor.Rendering;
using Lorbetor.Util;
using BeauUtil;
using BeauRoutine;

namespace Lorbetor
{

	public class Vector3Sliders : MonoBehaviour
	{
		#region Inspector

		[SerializeField] private Slider xSlider = null;
		[SerializeField] private Slider ySlider = null;
		[SerializeField] private Slider zSlider = null;

		[Space]
		[SerializeField] private Button zoomInButton = null;
		[SerializeField] private Button zoomOutButton = null;

		[Space]
		[SerializeField] private Button setXForAllButton = null;
		[SerializeField] private Button xIncrementButton = null;
		[SerializeField] private Button yIncrementButton = null;
		[SerializeField] private Button zIncrementButton = null;
		[SerializeField] private Button xDecrementButton = null;
		[SerializeField] private Button yDecrementButton = null;
		[SerializeField] private Button zDecrementButton = null;

		[Space]
		[SerializeField] private float m_IncrementAmt = 0.001f;

		[Space]
		[SerializeField] private TextMeshProUGUI xDisplayText = null;
		[SerializeField] private TextMeshProUGUI yDisplayText = null;
		[SerializeField] private TextMeshProUGUI zDisplayText = null;

		[Space]
		[SerializeField] private float m_StartingMinValue = 0f;
		[SerializeField] private float m_StartingMaxValue = 10f;

		[Space]
		[SerializeField] private float zoomInFactor = 0.7f;

		#endregion // Inspector

		#region Members

		/// <summary>
		/// Width of every slider's window; zooming scales it, and Init resets it to the starting
		/// max minus the starting min.
		/// </summary>
		private float currentRange = 10f;

		private	Vector3	cachedVector3 = Vector3.zero;

		public	Action<Vector3>	OnVector3ValueChanged;

		#endregion // Members

		#region Accessors

		public	Vector3	CachedVector3 { get { return cachedVector3; } }

		#endregion // Accessors

		void Awake()
		{
			Init(Vector3.zero);
		}

		/// <summary>
		/// With clearSliderListeners true, every OnVector3ValueChanged subscriber is dropped; with
		/// false, subscribers are kept and told the new vector once.
		/// </summary>
		public void Init(Vector3 values, bool clearSliderListeners = true)
		{
			xSlider.onValueChanged.RemoveAllListeners();
			ySlider.onValueChanged.RemoveAllListeners();
			zSlider.onValueChanged.RemoveAllListeners();

			xIncrementButton.onClick.RemoveAllListeners();
			yIncrementButton.onClick.RemoveAllListeners();
			zIncrementButton.onClick.RemoveAllListeners();

			xDecrementButton.onClick.RemoveAllListeners();
			yDecrementButton.onClick.RemoveAllListeners();
			zDecrementButton.onClick.RemoveAllListeners();

			zoomInButton.onClick.RemoveAllListeners();
			zoomOutButton.onClick.RemoveAllListeners();
			setXForAllButton.onClick.RemoveAllListeners();

			currentRange = m_StartingMaxValue - m_StartingMinValue;
			// This first recentres the windows on the sliders' old values. The clamps below then
			// widen a window when the new value lies outside it, because the slider would clamp
			// any value assigned outside min and max.
			SetMinMaxAll();

			ClampMinMaxToValue(xSlider,	values.x);
			ClampMinMaxToValue(ySlider, values.y);
			ClampMinMaxToValue(zSlider, values.z);

			zoomInButton.onClick.AddListener(ZoomIn);
			zoomOutButton.onClick.AddListener(ZoomOut);

			xSlider.onValueChanged.AddListener(val => { xDisplayText.text = val.ToString("N4"); });
			ySlider.onValueChanged.AddListener(val => { yDisplayText.text = val.ToString("N4"); });
			zSlider.onValueChanged.AddListener(val => { zDisplayText.text = val.ToString("N4"); });

			// The values are set after the text listeners are attached but before InvokeAction is,
			// so the labels update without raising OnVector3ValueChanged once per axis.
			xSlider.value = values.x;
			ySlider.value = values.y;
			zSlider.value = values.z;

			xSlider.onValueChanged.AddListener(InvokeAction);
			ySlider.onValueChanged.AddListener(InvokeAction);
			zSlider.onValueChanged.AddListener(InvokeAction);

			xIncrementButton.onClick.AddListener(() => { xSlider.value += m_IncrementAmt; });
			yIncrementButton.onClick.AddListener(() => { ySlider.value += m_IncrementAmt; });
			zIncrementButton.onClick.AddListener(() => { zSlider.value += m_IncrementAmt; });

			xDecrementButton.onClick.AddListener(() => { xSlider.value -= m_IncrementAmt; });
			yDecrementButton.onClick.AddListener(() => { ySlider.value -= m_IncrementAmt; });
			zDecrementButton.onClick.AddListener(() => { zSlider.value -= m_IncrementAmt; });

			setXForAllButton.onClick.AddListener(SetXForAll);

			cachedVector3.Set(values.x, values.y, values.z);

			// Recentres each window on its newly set value; for example, range 10 and x = 3 give x
			// a window of -2 to 8.
			SetMinMaxAll();

			if (clearSliderListeners)
			{
				OnVector3ValueChanged = null;
			}
			else if (OnVector3ValueChanged != null)
			{
				OnVector3ValueChanged(cachedVector3);
			}
		}

		void InvokeAction(float	val)
		{
			cachedVector3.Set(xSlider.value, ySlider.value, zSlider.value);
			if (OnVector3ValueChanged != null)
			{
				OnVector3ValueChanged(cachedVector3);
			}
		}

		void ZoomIn()
		{
			// With factor 0.7, a range of 10 becomes 7, so x = 3 then spans -0.5 to 6.5; ZoomOut
			// divides by the same factor to undo it.
			currentRange *= zoomInFactor;
			SetMinMaxAll();
		}

		void SetMinMax(Slider inSlider)
		{
			inSlider.minValue = inSlider.value - currentRange / 2f;
			inSlider.maxValue = inSlider.value + currentRange / 2f;
			// Optional child labels named minText and maxText show the window edges to two
			// decimals; missing labels are skipped.
			var minText = inSlider.transform.Find("minText");
			var maxText = inSlider.transform.Find("maxText");
			
			if (minText)
				minText.GetComponent<TextMeshProUGUI>().text = inSlider.minValue.ToString("N2");
			if (maxText)
				maxText.GetComponent<TextMeshProUGUI>().text = inSlider.maxValue.ToString("N2");
		}

		void ZoomOut()
		{
			currentRange *= (1f / zoomInFactor);
			SetMinMaxAll();

		}

		void SetMinMaxAll()
		{
			SetMinMax(xSlider);
			SetMinMax(ySlider);
			SetMinMax(zSlider);
		}

		void ClampMinMaxToValue(Slider inSlider, float inValue)
		{
			if(inValue < inSlider.minValue)
			{
				// Widens only the edge the value lies beyond, with a 0.001 margin, so the window
				// stays uncentred until the next SetMinMax.
				inSlider.minValue = inValue - 0.001f;
			}
			else if(inValue > inSlider.maxValue)
			{
				inSlider.maxValue = inValue + 0.001f;
			}
		}

		void SetXForAll()
		{
			// Recentres y and z on their own values and widens them to reach x before copying.
			// Each copy fires InvokeAction, so subscribers see two updates.
			SetMinMax(ySlider);
			SetMinMax(zSlider);
			ClampMinMaxToValue(ySlider, xSlider.value);
			ClampMinMaxToValue(zSlider, xSlider.value);
			ySlider.value = xSlider.value;
			zSlider.value = xSlider.value;
		}

	}

}
