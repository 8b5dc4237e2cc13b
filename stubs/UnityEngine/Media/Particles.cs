// Stand-in of Unity's ParticleSystem for running Lorbetor off the engine: no particles move; play state, emitted count and module settings are kept.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

	public sealed class ParticleSystemRenderer : Renderer { }

	public sealed class ParticleSystem : Component
	{
		public struct MinMaxCurve
		{
			public float constant { get; set; }

			public MinMaxCurve(float constant) { this.constant = constant; }

			public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
		}

		public struct MinMaxGradient
		{
			public Color color { get; set; }

			public MinMaxGradient(Color color) { this.color = color; }

			public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
		}

		public struct MainModule
		{
			private readonly ParticleSystem m_System;
			internal MainModule(ParticleSystem inSystem) { m_System = inSystem; }

			public MinMaxGradient startColor { get { return m_System.m_StartColor; } set { m_System.m_StartColor = value; } }
		}

		public struct ShapeModule
		{
			private readonly ParticleSystem m_System;
			internal ShapeModule(ParticleSystem inSystem) { m_System = inSystem; }

			public Vector3 scale { get { return m_System.m_ShapeScale; } set { m_System.m_ShapeScale = value; } }
			public Mesh mesh { get { return m_System.m_ShapeMesh; } set { m_System.m_ShapeMesh = value; } }
			public float length { get { return m_System.m_ShapeLength; } set { m_System.m_ShapeLength = value; } }
		}

		public struct TriggerModule
		{
			private readonly ParticleSystem m_System;
			internal TriggerModule(ParticleSystem inSystem) { m_System = inSystem; }

			public bool enabled { get { return m_System.m_TriggerEnabled; } set { m_System.m_TriggerEnabled = value; } }

			public void SetCollider(int index, Component collider)
			{
				List<Component> list = m_System.m_TriggerColliders;
				while (list.Count <= index)
					list.Add(null);
				list[index] = collider;
			}

			public Component GetCollider(int index) { return index < m_System.m_TriggerColliders.Count ? m_System.m_TriggerColliders[index] : null; }
		}

		public struct VelocityOverLifetimeModule
		{
			private readonly ParticleSystem m_System;
			internal VelocityOverLifetimeModule(ParticleSystem inSystem) { m_System = inSystem; }

			public MinMaxCurve speedModifier { get { return m_System.m_SpeedModifier; } set { m_System.m_SpeedModifier = value; } }
		}

		public struct TrailModule
		{
			private readonly ParticleSystem m_System;
			internal TrailModule(ParticleSystem inSystem) { m_System = inSystem; }

			public MinMaxGradient colorOverTrail { get { return m_System.m_ColorOverTrail; } set { m_System.m_ColorOverTrail = value; } }
		}

		public struct ExternalForcesModule
		{
			private readonly ParticleSystem m_System;
			internal ExternalForcesModule(ParticleSystem inSystem) { m_System = inSystem; }

			public bool enabled { get { return m_System.m_ExternalForcesEnabled; } set { m_System.m_ExternalForcesEnabled = value; } }
		}

		public struct CollisionModule
		{
			private readonly ParticleSystem m_System;
			internal CollisionModule(ParticleSystem inSystem) { m_System = inSystem; }

			public int maxCollisionShapes { get { return m_System.m_MaxCollisionShapes; } set { m_System.m_MaxCollisionShapes = value; } }
		}

		private bool m_Playing;
		private bool m_Paused;
		private MinMaxGradient m_StartColor = Color.white;
		private Vector3 m_ShapeScale = Vector3.one;
		private Mesh m_ShapeMesh;
		private float m_ShapeLength = 5f;
		private bool m_TriggerEnabled;
		private List<Component> m_TriggerColliders = new List<Component>();
		private MinMaxCurve m_SpeedModifier = 1f;
		private MinMaxGradient m_ColorOverTrail = Color.white;
		private bool m_ExternalForcesEnabled;
		private int m_MaxCollisionShapes = 256;

		public MainModule main { get { return new MainModule(this); } }
		public ShapeModule shape { get { return new ShapeModule(this); } }
		public TriggerModule trigger { get { return new TriggerModule(this); } }
		public VelocityOverLifetimeModule velocityOverLifetime { get { return new VelocityOverLifetimeModule(this); } }
		public TrailModule trails { get { return new TrailModule(this); } }
		public ExternalForcesModule externalForces { get { return new ExternalForcesModule(this); } }
		public CollisionModule collision { get { return new CollisionModule(this); } }

		public bool isPlaying { get { return m_Playing && !m_Paused; } }
		public bool isPaused { get { return m_Paused; } }
		/// <summary>
		/// In this stub, time advances only when it is set; in Unity it advances while the system
		/// plays.
		/// </summary>
		public float time { get; set; }

		/// <summary>No particle outlives its system's playing off the engine: alive while playing or paused.</summary>
		public bool IsAlive() { return IsAlive(true); }
		public bool IsAlive(bool withChildren)
		{
			// Emitted particles do not count here, so a stopped system that has emitted is not
			// alive; in Unity it stays alive while it has particles.
			foreach (ParticleSystem ps in Systems(withChildren))
				if (ps.m_Playing || ps.m_Paused)
					return true;
			return false;
		}

		private IEnumerable<ParticleSystem> Systems(bool inWithChildren)
		{
			if (!inWithChildren)
				return new ParticleSystem[] { this };
			return GetComponentsInChildren<ParticleSystem>(true);
		}

		public void Play() { Play(true); }
		public void Play(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				ps.m_Playing = true;
				ps.m_Paused = false;
			}
		}

		public void Pause() { Pause(true); }
		public void Pause(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				ps.m_Paused = true;
			}
		}

		public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }
		public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }
		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
		{
			// In this stub stopBehavior is ignored and particleCount is kept; in Unity,
			// StopEmittingAndClear removes the particles.
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				ps.m_Playing = false;
				ps.m_Paused = false;
				ps.time = 0f;
			}
		}

		/// <summary>Particles emitted and not cleared: none moves or dies off the engine.</summary>
		public int particleCount { get; private set; }

		public void Clear() { Clear(true); }
		public void Clear(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
				ps.particleCount = 0;
		}
		public void Emit(int count) { particleCount += count; }
	}
}
