// Replacement of Beaudio's AudioEngine, written from how Lorbetor calls it: a stand-in of the audio device that plays no sound and keeps which events play.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Beaudio
{
	static public class AudioEngine
	{
		private sealed class Device
		{
			public readonly Dictionary<uint, AudioVoice> Voices = new Dictionary<uint, AudioVoice>();
			public uint NextId;
		}

		static private Device s_Device;

		static private Device RequireDevice()
		{
			if (s_Device == null)
				s_Device = new Device();
			return s_Device;
		}

		/// <summary>
		/// Waits for the sound banks to load. The stand-in device has no banks, so this finishes at once.
		/// </summary>
		static public IEnumerator WaitToFinishLoading(bool inbIncludeStreamed = false)
		{
			RequireDevice();
			yield break;
		}

		static public bool IsInitialized()
		{
			return s_Device != null;
		}

		static public AudioHandle PostEvent(int inEventId, AudioObject inObject = null, AudioEventFlags inFlags = AudioEventFlags.None)
		{
			Device device = RequireDevice();
			if (inEventId == 0)
				return AudioHandle.Null;

			uint id = ++device.NextId;
			if (id == 0)
				id = ++device.NextId;
			AudioVoice voice = new AudioVoice(id, inEventId, inObject, inFlags, IsMusic(inEventId));
			device.Voices.Add(id, voice);
			if (!ReferenceEquals(inObject, null))
				inObject.Track(id);
			return new AudioHandle(id);
		}

		static public AudioHandle PostEvent(AudioEventID inEventId, AudioObject inObject = null, AudioEventFlags inFlags = AudioEventFlags.None)
		{
			return PostEvent((int) inEventId, inObject, inFlags);
		}

		static public AudioHandle PostEvent(string inEventName, AudioObject inObject = null, AudioEventFlags inFlags = AudioEventFlags.None)
		{
			return PostEvent(AudioIdHash.Hash(inEventName), inObject, inFlags);
		}

		/// <summary>
		/// Returns if the event goes through the music bus: the music events are the ones named mus_..., as the sound banks route them.
		/// </summary>
		static private bool IsMusic(int inEventId)
		{
			string name = System.Enum.GetName(typeof(AudioEventID), inEventId);
			return name != null && name.StartsWith("mus_");
		}

		/// <summary>
		/// Finds the voice for the given handle id, dropping it if its stop fade has run out.
		/// </summary>
		static internal AudioVoice FindVoice(uint inId)
		{
			if (inId == 0 || s_Device == null)
				return null;
			AudioVoice voice;
			if (!s_Device.Voices.TryGetValue(inId, out voice))
				return null;
			if (voice.HasStopped(Time.unscaledTime))
			{
				Remove(voice);
				return null;
			}
			return voice;
		}

		static internal void Remove(AudioVoice inVoice)
		{
			if (s_Device == null || !s_Device.Voices.Remove(inVoice.Id))
				return;
			if (!ReferenceEquals(inVoice.Object, null))
				inVoice.Object.Untrack(inVoice.Id);
		}

		/// <summary>
		/// Global mixer settings: per-bus pause and low pass, and the music bus's volume.
		/// </summary>
		static public class Settings
		{
			static private readonly Dictionary<int, bool> s_BusPaused = new Dictionary<int, bool>();
			static private readonly Dictionary<int, float> s_BusLowPass = new Dictionary<int, float>();
			static private float s_MusicVolume = 1;

			/// <summary>
			/// The music bus's volume: every music event plays at its own volume times this.
			/// </summary>
			static public float musicVolume
			{
				get { return s_MusicVolume; }
				set { s_MusicVolume = Mathf.Clamp01(value); }
			}

			/// <summary>
			/// This stub only records the bus's pause flag. No voice reads it, so IsPlaying and
			/// IsPaused on a handle ignore it, whereas pausing a bus on a real mixer halts the
			/// events playing through it.
			/// </summary>
			static public void SetPause(int inBusId, bool inbPaused)
			{
				s_BusPaused[inBusId] = inbPaused;
			}

			/// <summary>
			/// This is likewise only recorded. Neither a voice's low pass nor its OutputVolume
			/// takes it in, unlike a real bus filter.
			/// </summary>
			static public void SetLowPass(int inBusId, float inLowPass)
			{
				s_BusLowPass[inBusId] = Mathf.Clamp01(inLowPass);
			}
		}
	}

	/// <summary>
	/// One posted event on the stand-in device.
	/// </summary>
	internal sealed class AudioVoice
	{
		public readonly uint Id;
		public readonly int EventId;
		public readonly AudioObject Object;
		public readonly AudioEventFlags Flags;
		public readonly bool IsMusic;

		public bool HasPosition;
		public Vector3 Position;
		public float Volume = 1;
		public float Pitch = 1;
		public float LowPass = 0;
		public bool Paused;
		public float StopTime = float.PositiveInfinity;

		public AudioVoice(uint inId, int inEventId, AudioObject inObject, AudioEventFlags inFlags, bool inbMusic)
		{
			Id = inId;
			EventId = inEventId;
			Object = inObject;
			Flags = inFlags;
			IsMusic = inbMusic;
		}

		/// <summary>
		/// The volume the device plays the event at: its own volume, through its bus.
		/// </summary>
		public float OutputVolume
		{
			get { return IsMusic ? Volume * AudioEngine.Settings.musicVolume : Volume; }
		}

		public bool HasStopped(float inNow)
		{
			return inNow >= StopTime;
		}
	}

	/// <summary>
	/// Hashes event and parameter names to their ids (32-bit FNV-1 of the lowercase name).
	/// </summary>
	static internal class AudioIdHash
	{
		static public int Hash(string inName)
		{
			if (string.IsNullOrEmpty(inName))
				return 0;
			uint hash = 2166136261;
			for (int i = 0; i < inName.Length; i++)
			{
				hash *= 16777619;
				hash ^= (byte) char.ToLowerInvariant(inName[i]);
			}
			return (int) hash;
		}
	}
}
