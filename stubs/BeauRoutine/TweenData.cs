// Replacement of BeauRoutine's tween targets (internal), written from how Lorbetor calls it.
using System;
using UnityEngine;

namespace BeauRoutine
{
	/// <summary>
	/// Tweens some axes of a vector property toward a target.
	/// </summary>
	internal sealed class VectorPropertyData : ITweenData
	{
		private readonly Func<Vector3> m_Get;
		private readonly Action<Vector3> m_Set;
		private readonly Vector3 m_Target;
		private readonly Func<Vector3> m_TargetGetter;
		private readonly Axis m_Axis;
		private Vector3 m_Start;
		private bool m_From;

		public VectorPropertyData(Func<Vector3> inGet, Action<Vector3> inSet, Vector3 inTarget, Axis inAxis)
		{
			m_Get = inGet;
			m_Set = inSet;
			m_Target = inTarget;
			m_Axis = inAxis;
		}

		/// <summary>
		/// Tweens toward a target read at each step, so it follows a moving target.
		/// </summary>
		public VectorPropertyData(Func<Vector3> inGet, Action<Vector3> inSet, Func<Vector3> inTarget, Axis inAxis)
		{
			m_Get = inGet;
			m_Set = inSet;
			m_TargetGetter = inTarget;
			m_Axis = inAxis;
		}

		public void OnTweenStart(bool inbFrom)
		{
			m_Start = m_Get();
			m_From = inbFrom;
		}

		public void ApplyTween(float inPercent)
		{
			Vector3 end = AxisUtil.Apply(m_Start, m_TargetGetter != null ? m_TargetGetter() : m_Target, m_Axis);
			Vector3 value = m_From ? Vector3.LerpUnclamped(end, m_Start, inPercent) : Vector3.LerpUnclamped(m_Start, end, inPercent);
			m_Set(AxisUtil.Apply(m_Get(), value, m_Axis));
		}
	}

	/// <summary>
	/// Tweens some axes of an euler rotation toward a target.
	/// </summary>
	internal sealed class EulerPropertyData : ITweenData
	{
		private readonly Func<Vector3> m_Get;
		private readonly Action<Vector3> m_Set;
		private readonly Vector3 m_Target;
		private readonly Axis m_Axis;
		private readonly AngleMode m_Mode;
		private Vector3 m_From, m_To;

		public EulerPropertyData(Func<Vector3> inGet, Action<Vector3> inSet, Vector3 inTarget, Axis inAxis, AngleMode inMode)
		{
			m_Get = inGet;
			m_Set = inSet;
			m_Target = inTarget;
			m_Axis = inAxis;
			m_Mode = inMode;
		}

		public void OnTweenStart(bool inbFrom)
		{
			Vector3 current = m_Get();
			Vector3 end = AxisUtil.Apply(current, m_Target, m_Axis);
			if (m_Mode == AngleMode.Shortest)
			{
				end.x = current.x + Mathf.DeltaAngle(current.x, end.x);
				end.y = current.y + Mathf.DeltaAngle(current.y, end.y);
				end.z = current.z + Mathf.DeltaAngle(current.z, end.z);
			}
			m_From = inbFrom ? end : current;
			m_To = inbFrom ? current : end;
		}

		public void ApplyTween(float inPercent)
		{
			m_Set(AxisUtil.Apply(m_Get(), Vector3.LerpUnclamped(m_From, m_To, inPercent), m_Axis));
		}
	}

	/// <summary>
	/// Tweens a quaternion property toward a target.
	/// </summary>
	internal sealed class QuaternionPropertyData : ITweenData
	{
		private readonly Func<Quaternion> m_Get;
		private readonly Action<Quaternion> m_Set;
		private readonly Quaternion m_Target;
		private Quaternion m_From, m_To;

		public QuaternionPropertyData(Func<Quaternion> inGet, Action<Quaternion> inSet, Quaternion inTarget)
		{
			m_Get = inGet;
			m_Set = inSet;
			m_Target = inTarget;
		}

		public void OnTweenStart(bool inbFrom)
		{
			Quaternion current = m_Get();
			m_From = inbFrom ? m_Target : current;
			m_To = inbFrom ? current : m_Target;
		}

		public void ApplyTween(float inPercent)
		{
			m_Set(Quaternion.SlerpUnclamped(m_From, m_To, inPercent));
		}
	}

	/// <summary>
	/// Tweens a float property toward a target.
	/// </summary>
	internal sealed class FloatPropertyData : ITweenData
	{
		private readonly Func<float> m_Get;
		private readonly Action<float> m_Set;
		private readonly float m_Target;
		private float m_From, m_To;

		public FloatPropertyData(Func<float> inGet, Action<float> inSet, float inTarget)
		{
			m_Get = inGet;
			m_Set = inSet;
			m_Target = inTarget;
		}

		public void OnTweenStart(bool inbFrom)
		{
			float current = m_Get();
			m_From = inbFrom ? m_Target : current;
			m_To = inbFrom ? current : m_Target;
		}

		public void ApplyTween(float inPercent)
		{
			m_Set(Mathf.LerpUnclamped(m_From, m_To, inPercent));
		}
	}

	/// <summary>
	/// Tweens a color property toward a target; with PreserveAlpha, the alpha is left as it is.
	/// </summary>
	internal sealed class ColorPropertyData : ITweenData
	{
		private readonly Func<Color> m_Get;
		private readonly Action<Color> m_Set;
		private readonly Color m_Target;
		private readonly ColorUpdate m_Update;
		private Color m_From, m_To;

		public ColorPropertyData(Func<Color> inGet, Action<Color> inSet, Color inTarget, ColorUpdate inUpdate)
		{
			m_Get = inGet;
			m_Set = inSet;
			m_Target = inTarget;
			m_Update = inUpdate;
		}

		public void OnTweenStart(bool inbFrom)
		{
			Color current = m_Get();
			m_From = inbFrom ? m_Target : current;
			m_To = inbFrom ? current : m_Target;
		}

		public void ApplyTween(float inPercent)
		{
			Color color = Color.LerpUnclamped(m_From, m_To, inPercent);
			if (m_Update == ColorUpdate.PreserveAlpha)
				color.a = m_Get().a;
			m_Set(color);
		}
	}

	/// <summary>
	/// Tweens a transform's world position and rotation and its local scale to another transform's, following it if it moves.
	/// </summary>
	internal sealed class TransformToData : ITweenData
	{
		private readonly Transform m_Transform;
		private readonly Transform m_Target;
		private Vector3 m_StartPosition, m_StartScale;
		private Quaternion m_StartRotation;
		private bool m_From;

		public TransformToData(Transform inTransform, Transform inTarget)
		{
			m_Transform = inTransform;
			m_Target = inTarget;
		}

		public void OnTweenStart(bool inbFrom)
		{
			m_From = inbFrom;
			m_StartPosition = m_Transform.position;
			m_StartRotation = m_Transform.rotation;
			m_StartScale = m_Transform.localScale;
		}

		public void ApplyTween(float inPercent)
		{
			float percent = m_From ? 1 - inPercent : inPercent;
			m_Transform.position = Vector3.LerpUnclamped(m_StartPosition, m_Target.position, percent);
			m_Transform.rotation = Quaternion.SlerpUnclamped(m_StartRotation, m_Target.rotation, percent);
			m_Transform.localScale = Vector3.LerpUnclamped(m_StartScale, m_Target.localScale, percent);
		}
	}

	/// <summary>
	/// Axis masks on vectors.
	/// </summary>
	static internal class AxisUtil
	{
		/// <summary>
		/// The vector with the components on the axes taken from inSource.
		/// </summary>
		static public Vector3 Apply(Vector3 inVector, Vector3 inSource, Axis inAxis)
		{
			if ((inAxis & Axis.X) != 0)
				inVector.x = inSource.x;
			if ((inAxis & Axis.Y) != 0)
				inVector.y = inSource.y;
			if ((inAxis & Axis.Z) != 0)
				inVector.z = inSource.z;
			return inVector;
		}

		/// <summary>
		/// The vector with the value on every axis given.
		/// </summary>
		static public Vector3 Fill(Vector3 inVector, float inValue, Axis inAxis)
		{
			return Apply(inVector, new Vector3(inValue, inValue, inValue), inAxis);
		}

		/// <summary>
		/// The component on the first axis given.
		/// </summary>
		static public float Get(Vector3 inVector, Axis inAxis)
		{
			if ((inAxis & Axis.X) != 0)
				return inVector.x;
			if ((inAxis & Axis.Y) != 0)
				return inVector.y;
			return inVector.z;
		}
	}
}
