// Stand-in of Unity's AnimationCurve, Keyframe and WrapMode for running Lorbetor off the engine.
using System;

namespace UnityEngine
{
	public enum WrapMode
	{
		Once = 1,
		Loop = 2,
		PingPong = 4,
		Default = 0,
		ClampForever = 8,
		Clamp = 1
	}

	/// <summary>
	/// Unlike Unity's Keyframe, this stub has no weights or weighted mode, so Evaluate always uses
	/// plain Hermite tangents.
	/// </summary>
	[Serializable]
	public struct Keyframe
	{
		public float time;
		public float value;
		public float inTangent;
		public float outTangent;

		public Keyframe(float time, float value)
		{
			this.time = time;
			this.value = value;
			inTangent = 0f;
			outTangent = 0f;
		}

		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time;
			this.value = value;
			this.inTangent = inTangent;
			this.outTangent = outTangent;
		}
	}

	[Serializable]
	public class AnimationCurve
	{
		[SerializeField] private Keyframe[] m_Curve;
		[SerializeField] private WrapMode m_PreInfinity = WrapMode.ClampForever;
		[SerializeField] private WrapMode m_PostInfinity = WrapMode.ClampForever;

		public WrapMode preWrapMode { get { return m_PreInfinity; } set { m_PreInfinity = value; } }
		public WrapMode postWrapMode { get { return m_PostInfinity; } set { m_PostInfinity = value; } }

		public AnimationCurve() { m_Curve = new Keyframe[0]; }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		/// <summary>Copy of the keys, sorted by time; setting replaces them.</summary>
		public Keyframe[] keys
		{
			get { return m_Curve == null ? new Keyframe[0] : (Keyframe[])m_Curve.Clone(); }
			set
			{
				m_Curve = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
				Array.Sort(m_Curve, (a, b) => a.time.CompareTo(b.time));
			}
		}

		public int length { get { return m_Curve == null ? 0 : m_Curve.Length; } }
		public Keyframe this[int index] { get { return m_Curve[index]; } }

		public float Evaluate(float time)
		{
			int count = length;
			if (count == 0)
				return 0f;
			if (count == 1)
				return m_Curve[0].value;

			float start = m_Curve[0].time, end = m_Curve[count - 1].time;
			float span = end - start;
			if (time < start)
				time = Wrap(time, start, span, preWrapMode);
			else if (time > end)
				time = Wrap(time, start, span, postWrapMode);

			if (time <= start)
				return m_Curve[0].value;
			if (time >= end)
				return m_Curve[count - 1].value;

			int i = 1;
			while (i < count - 1 && m_Curve[i].time < time)
				i++;
			Keyframe k0 = m_Curve[i - 1], k1 = m_Curve[i];
			float dt = k1.time - k0.time;
			if (dt <= 0f)
				return k1.value;
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
				return k0.value;

			float t = (time - k0.time) / dt;
			float t2 = t * t, t3 = t2 * t;
			float m0 = k0.outTangent * dt, m1 = k1.inTangent * dt;
			return (2f * t3 - 3f * t2 + 1f) * k0.value + (t3 - 2f * t2 + t) * m0 + (-2f * t3 + 3f * t2) * k1.value + (t3 - t2) * m1;
		}

		private static float Wrap(float time, float start, float span, WrapMode mode)
		{
			if (span <= 0f)
				return start;
			switch (mode)
			{
				case WrapMode.Loop:
					return start + Mathf.Repeat(time - start, span);
				case WrapMode.PingPong:
					return start + Mathf.PingPong(time - start, span);
				default:
					return Mathf.Clamp(time, start, start + span);
			}
		}

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			if (timeStart == timeEnd)
				return new AnimationCurve(new Keyframe(timeStart, valueStart));
			float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
		}
	}
}
