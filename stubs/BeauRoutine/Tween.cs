// Replacement of BeauRoutine's Tween, written from how Lorbetor calls it.
using System;
using System.Collections;
using UnityEngine;

namespace BeauRoutine
{
	/// <summary>
	/// What a tween drives: it takes its start values when the tween begins and applies a percentage.
	/// </summary>
	internal interface ITweenData
	{
		/// <summary>Called as the tween begins; with inbFrom, the tween runs from the target to the current value.</summary>
		void OnTweenStart(bool inbFrom);

		/// <summary>Applies the (eased) percentage between start and end.</summary>
		void ApplyTween(float inPercent);
	}

	/// <summary>
	/// A value animated over time. An IEnumerator: run it in a routine (yield it, or Routine.Start it).
	/// Time is the routine's phase time.
	/// </summary>
	public sealed class Tween : IEnumerator, IDisposable
	{
		private enum Mode
		{
			Single,
			Loop,
			Yoyo
		}

		private readonly ITweenData m_Data;
		private readonly float m_Duration;
		private Curve m_Curve;
		private Mode m_Mode;
		private int m_LoopCount;
		private bool m_MirrorYoyo;
		private bool m_HasWave;
		private BeauRoutine.Wave m_Wave;
		private bool m_From;
		private bool m_ForceOnCancel;
		private float m_StartDelay;
		private Action m_OnComplete;

		private bool m_Begun;
		private bool m_Running;
		private bool m_Done;
		private float m_DelayLeft;
		private float m_Time;
		private bool m_Reverse;
		private int m_LoopsDone;

		internal Tween(ITweenData inData, float inDuration)
		{
			m_Data = inData;
			m_Duration = inDuration;
		}

		internal Tween(ITweenData inData, TweenSettings inSettings)
			: this(inData, inSettings.Time)
		{
			m_Curve = inSettings.Curve;
		}

		#region Setup

		/// <summary>
		/// Sets the easing curve.
		/// </summary>
		public Tween Ease(Curve inCurve)
		{
			m_Curve = inCurve;
			return this;
		}

		/// <summary>
		/// Repeats the tween from the start, the given number of times (0: forever).
		/// </summary>
		public Tween Loop(int inLoops = 0)
		{
			m_Mode = Mode.Loop;
			m_LoopCount = inLoops;
			return this;
		}

		/// <summary>
		/// Runs the tween there and back, forever. With inbMirrorEase, the way back uses the curve the same way round as the way there.
		/// </summary>
		public Tween YoyoLoop(bool inbMirrorEase = false)
		{
			return YoyoLoop(0, inbMirrorEase);
		}

		/// <summary>
		/// Runs the tween there and back, the given number of times (0: forever).
		/// </summary>
		public Tween YoyoLoop(int inLoops, bool inbMirrorEase = false)
		{
			m_Mode = Mode.Yoyo;
			m_LoopCount = inLoops;
			m_MirrorYoyo = inbMirrorEase;
			return this;
		}

		/// <summary>
		/// Runs the percentage through a wave of the given number of cycles over the tween.
		/// </summary>
		public Tween Wave(BeauRoutine.Wave.Function inFunction, float inFrequency)
		{
			m_HasWave = true;
			m_Wave = new BeauRoutine.Wave(inFunction, inFrequency);
			return this;
		}

		/// <summary>
		/// Runs from the target value to the current one.
		/// </summary>
		public Tween From()
		{
			m_From = true;
			return this;
		}

		/// <summary>
		/// If stopped before its end, jumps to its end.
		/// </summary>
		public Tween ForceOnCancel(bool inbForce = true)
		{
			m_ForceOnCancel = inbForce;
			return this;
		}

		/// <summary>
		/// Waits the given seconds before beginning.
		/// </summary>
		public Tween Delay(float inSeconds)
		{
			m_StartDelay = inSeconds;
			return this;
		}

		/// <summary>
		/// Calls the action when the tween reaches its end.
		/// </summary>
		public Tween OnComplete(Action inOnComplete)
		{
			m_OnComplete += inOnComplete;
			return this;
		}

		#endregion // Setup

		#region IEnumerator

		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			if (m_Done)
				return false;

			float deltaTime = Routine.DeltaTime;

			if (!m_Begun)
			{
				m_Begun = true;
				m_DelayLeft = m_StartDelay;
				if (m_DelayLeft > 0)
					return true;
				return Begin();
			}

			if (!m_Running)
			{
				m_DelayLeft -= deltaTime;
				if (m_DelayLeft > RoutineManager.TimeEpsilon)
					return true;
				deltaTime = Mathf.Max(0, -m_DelayLeft);
				if (!Begin())
					return false;
			}

			return Advance(deltaTime);
		}

		public void Reset()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Called when the routine running the tween stops or moves past it.
		/// </summary>
		public void Dispose()
		{
			if (m_Done)
				return;
			m_Done = true;
			if (m_ForceOnCancel)
			{
				if (!m_Running)
					m_Data.OnTweenStart(m_From);
				m_Data.ApplyTween(Evaluate(1, m_Mode == Mode.Yoyo));
			}
		}

		#endregion // IEnumerator

		private bool Begin()
		{
			m_Running = true;
			m_Data.OnTweenStart(m_From);
			if (m_Duration <= 0)
			{
				Finish(m_Mode == Mode.Yoyo);
				return false;
			}
			m_Data.ApplyTween(Evaluate(0, false));
			return true;
		}

		private bool Advance(float inDeltaTime)
		{
			m_Time += inDeltaTime;
			while (m_Time >= m_Duration - RoutineManager.TimeEpsilon)
			{
				switch (m_Mode)
				{
					case Mode.Single:
						Finish(false);
						return false;

					case Mode.Loop:
						m_LoopsDone++;
						if (m_LoopCount > 0 && m_LoopsDone >= m_LoopCount)
						{
							Finish(false);
							return false;
						}
						m_Time -= m_Duration;
						break;

					case Mode.Yoyo:
						if (!m_Reverse)
						{
							m_Reverse = true;
						}
						else
						{
							m_LoopsDone++;
							if (m_LoopCount > 0 && m_LoopsDone >= m_LoopCount)
							{
								Finish(true);
								return false;
							}
							m_Reverse = false;
						}
						m_Time -= m_Duration;
						break;
				}
			}

			m_Data.ApplyTween(Evaluate(m_Time / m_Duration, m_Reverse));
			return true;
		}

		private void Finish(bool inbReverse)
		{
			m_Data.ApplyTween(Evaluate(1, inbReverse));
			m_Done = true;
			Action onComplete = m_OnComplete;
			m_OnComplete = null;
			onComplete?.Invoke();
		}

		private float Evaluate(float inTime, bool inbReverse)
		{
			float percent;
			if (!inbReverse)
				percent = CurveUtil.Evaluate(m_Curve, inTime);
			else if (m_MirrorYoyo)
				percent = 1 - CurveUtil.Evaluate(m_Curve, inTime);
			else
				percent = CurveUtil.Evaluate(m_Curve, 1 - inTime);

			if (m_HasWave)
				percent = m_Wave.Evaluate(percent);
			return percent;
		}

		#region Makers

		/// <summary>
		/// Tweens a float from start to end, handing each value to the setter.
		/// </summary>
		static public Tween Float(float inStart, float inEnd, Action<float> inSetter, float inTime)
		{
			return new Tween(new FloatData(inStart, inEnd, inSetter), inTime);
		}

		static public Tween Float(float inStart, float inEnd, Action<float> inSetter, TweenSettings inSettings)
		{
			return new Tween(new FloatData(inStart, inEnd, inSetter), inSettings);
		}

		/// <summary>
		/// Tweens from 0 to 1, handing each value to the setter.
		/// </summary>
		static public Tween ZeroToOne(Action<float> inSetter, float inTime)
		{
			return new Tween(new FloatData(0, 1, inSetter), inTime);
		}

		static public Tween ZeroToOne(Action<float> inSetter, TweenSettings inSettings)
		{
			return new Tween(new FloatData(0, 1, inSetter), inSettings);
		}

		/// <summary>
		/// Tweens a vector from start to end, handing each value to the setter.
		/// </summary>
		static public Tween Vector(Vector3 inStart, Vector3 inEnd, Action<Vector3> inSetter, float inTime)
		{
			return new Tween(new Vector3Data(inStart, inEnd, inSetter), inTime);
		}

		/// <summary>
		/// Tweens a color from start to end, handing each value to the setter.
		/// With PreserveAlpha, the alpha stays the start's.
		/// </summary>
		static public Tween Color(Color inStart, Color inEnd, Action<Color> inSetter, float inTime, ColorUpdate inUpdate)
		{
			return new Tween(new ColorData(inStart, inEnd, inSetter, inUpdate), inTime);
		}

		#endregion // Makers

		#region Data

		private sealed class FloatData : ITweenData
		{
			private readonly float m_Start, m_End;
			private readonly Action<float> m_Setter;
			private float m_From, m_To;

			public FloatData(float inStart, float inEnd, Action<float> inSetter)
			{
				m_Start = inStart;
				m_End = inEnd;
				m_Setter = inSetter;
			}

			public void OnTweenStart(bool inbFrom)
			{
				m_From = inbFrom ? m_End : m_Start;
				m_To = inbFrom ? m_Start : m_End;
			}

			public void ApplyTween(float inPercent)
			{
				m_Setter(Mathf.LerpUnclamped(m_From, m_To, inPercent));
			}
		}

		private sealed class Vector3Data : ITweenData
		{
			private readonly Vector3 m_Start, m_End;
			private readonly Action<Vector3> m_Setter;
			private Vector3 m_From, m_To;

			public Vector3Data(Vector3 inStart, Vector3 inEnd, Action<Vector3> inSetter)
			{
				m_Start = inStart;
				m_End = inEnd;
				m_Setter = inSetter;
			}

			public void OnTweenStart(bool inbFrom)
			{
				m_From = inbFrom ? m_End : m_Start;
				m_To = inbFrom ? m_Start : m_End;
			}

			public void ApplyTween(float inPercent)
			{
				m_Setter(Vector3.LerpUnclamped(m_From, m_To, inPercent));
			}
		}

		private sealed class ColorData : ITweenData
		{
			private readonly Color m_Start, m_End;
			private readonly Action<Color> m_Setter;
			private readonly ColorUpdate m_Update;
			private Color m_From, m_To;

			public ColorData(Color inStart, Color inEnd, Action<Color> inSetter, ColorUpdate inUpdate)
			{
				m_Start = inStart;
				m_End = inEnd;
				m_Setter = inSetter;
				m_Update = inUpdate;
			}

			public void OnTweenStart(bool inbFrom)
			{
				m_From = inbFrom ? m_End : m_Start;
				m_To = inbFrom ? m_Start : m_End;
			}

			public void ApplyTween(float inPercent)
			{
				Color color = UnityEngine.Color.LerpUnclamped(m_From, m_To, inPercent);
				if (m_Update == ColorUpdate.PreserveAlpha)
					color.a = m_Start.a;
				m_Setter(color);
			}
		}

		#endregion // Data
	}
}
