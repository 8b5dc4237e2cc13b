// Replacement of Beaudio's BeaudioASRPlayer, written from how Lorbetor calls it: plays an attack, a sustained loop and a release event on an audio object;
// a value, as the game holds it: one not yet created stops nothing.
// It sits in the global namespace: Lorbetor's callers reach it without importing Beaudio.
using Beaudio;

public struct BeaudioASRPlayer
{
	public struct FadeSettings
	{
		public float attackTime;
		public float releaseTime;
	}

	private readonly AudioEventID m_Attack;
	private readonly AudioEventID m_Sustain;
	private readonly AudioEventID m_Release;
	private readonly FadeSettings m_Fade;
	private readonly AudioObject m_Object;

	private AudioHandle m_AttackHandle;
	private AudioHandle m_SustainHandle;
	private AudioHandle m_ReleaseHandle;

	private BeaudioASRPlayer(AudioEventID inAttack, AudioEventID inSustain, AudioEventID inRelease, FadeSettings inFade, AudioObject inObject)
	{
		m_Attack = inAttack;
		m_Sustain = inSustain;
		m_Release = inRelease;
		m_Fade = inFade;
		m_Object = inObject;
	}

	static public BeaudioASRPlayer Create(AudioEventID inAttack, AudioEventID inSustain, AudioEventID inRelease, FadeSettings inFade, AudioObject inObject)
	{
		return new BeaudioASRPlayer(inAttack, inSustain, inRelease, inFade, inObject);
	}

	/// <summary>
	/// Whether the attack or sustain stage is on.
	/// </summary>
	public bool IsPlaying
	{
		get { return m_SustainHandle.IsPlaying() || m_AttackHandle.IsPlaying(); }
	}

	/// <summary>
	/// Starts the attack and the sustained loop, cutting off a release still sounding.
	/// </summary>
	public void Play()
	{
		if (IsPlaying)
			return;

		m_ReleaseHandle.Stop();
		m_AttackHandle = AudioEngine.PostEvent(m_Attack, m_Object);
		m_SustainHandle = AudioEngine.PostEvent(m_Sustain, m_Object);
	}

	/// <summary>
	/// Fades out the sustained loop and plays the release.
	/// </summary>
	public void Stop()
	{
		if (!IsPlaying)
			return;

		m_AttackHandle.Stop();
		m_SustainHandle.Stop(m_Fade.releaseTime);
		m_AttackHandle = AudioHandle.Null;
		m_SustainHandle = AudioHandle.Null;
		m_ReleaseHandle = AudioEngine.PostEvent(m_Release, m_Object);
	}

	/// <summary>
	/// Stops every stage at once, without a release.
	/// </summary>
	public void Kill()
	{
		m_AttackHandle.Stop();
		m_SustainHandle.Stop();
		m_ReleaseHandle.Stop();
		m_AttackHandle = AudioHandle.Null;
		m_SustainHandle = AudioHandle.Null;
		m_ReleaseHandle = AudioHandle.Null;
	}
}
