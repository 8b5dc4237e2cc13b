// Stand-in of Unity's AudioSource, AudioClip and AudioListener for running Lorbetor off the engine: no sound; a source plays for its clip's length.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		public float length { get; set; }
	}

	public sealed class AudioSource : Behaviour
	{
		private bool m_Playing;
		private bool m_Paused;
		private float m_StartTime;
		private float m_Position;

		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;

		/// <summary>
		/// Pitch is ignored in this stub, so play time runs at real speed; in Unity, pitch changes
		/// playback speed.
		/// </summary>
		private float Elapsed { get { return Time.unscaledTime - m_StartTime; } }
		private float Length { get { return clip != null ? clip.length : 0f; } }

		/// <summary>True from Play() until the clip's length has gone by (for ever when looping).</summary>
		public bool isPlaying
		{
			get
			{
				if (!m_Playing || m_Paused)
					return false;
				if (loop || Elapsed <= Length)
					return true;
				m_Playing = false;
				m_Position = 0f;
				return false;
			}
		}

		public float time
		{
			get
			{
				if (m_Paused)
					return m_Position;
				if (!isPlaying)
					return 0f;
				float len = Length;
				return len > 0f ? Elapsed % len : 0f;
			}
			set
			{
				m_Position = value;
				m_StartTime = Time.unscaledTime - value;
			}
		}

		public void Play()
		{
			if (clip == null)
				return;
			m_Playing = true;
			m_Paused = false;
			m_StartTime = Time.unscaledTime;
		}

		public void Stop()
		{
			m_Playing = false;
			m_Paused = false;
			m_Position = 0f;
		}

		public void Pause()
		{
			if (!isPlaying)
				return;
			m_Position = time;
			m_Paused = true;
		}

		public void UnPause()
		{
			if (!m_Paused)
				return;
			m_Paused = false;
			m_StartTime = Time.unscaledTime - m_Position;
		}

		/// <summary>
		/// This does nothing in this stub; Unity plays the clip once.
		/// </summary>
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
	}

	/// <summary>The listener's master volume: kept as given (nothing is heard).</summary>
	public sealed class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
	}
}
