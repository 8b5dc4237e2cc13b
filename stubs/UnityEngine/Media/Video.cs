// Stand-in of Unity's VideoPlayer and PlayableDirector for running Lorbetor off the engine: play state and time are kept; nothing is shown.
namespace UnityEngine.Video
{
	public sealed class VideoPlayer : Behaviour
	{
		public RenderTexture targetTexture { get; set; }
		/// <summary>
		/// In this stub, time does not advance while playing, unlike Unity.
		/// </summary>
		public double time { get; set; }
		public bool isPlaying { get; private set; }
		public bool isPaused { get; private set; }

		public void Play()
		{
			isPlaying = true;
			isPaused = false;
		}

		public void Pause()
		{
			isPlaying = false;
			isPaused = true;
		}

		public void Stop()
		{
			isPlaying = false;
			isPaused = false;
			time = 0;
		}
	}
}

namespace UnityEngine.Playables
{
	public enum PlayState { Paused = 0, Playing = 1 }

	public class PlayableDirector : Behaviour
	{
		public PlayState state { get; private set; }
		public double time { get; set; }

		public void Play() { state = PlayState.Playing; }

		public void Stop()
		{
			state = PlayState.Paused;
			time = 0;
		}
	}
}
