/*
 * Wraps the sibling VideoPlayer so that pausing also detaches its render texture and playing
 * reattaches the texture cached in Awake; the player starts paused in Start.
 */
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;

namespace Lorbetor
{
  [RequireComponent(typeof(VideoPlayer))]
  public class VideoPlayerCtrl : MonoBehaviour
  {
    #region Inspector

    [SerializeField, HideInInspector] private VideoPlayer m_Player = null;
    #endregion // Inspector

    private RenderTexture m_Texture;
    public VideoPlayer player { get { return m_Player; } }
    void OnValidate()
    {
      // Fills the hidden reference automatically whenever the component is edited in the editor.
      m_Player = GetComponent<VideoPlayer>();
    }

    private void Awake()
    {
      m_Texture = m_Player.targetTexture;
    }

    // Start is called before the first frame update
    void Start()
    {
      Pause();
    }

    public void Play()
    {
      m_Player.targetTexture = m_Texture;
      m_Player.Play();
    }

    public void Pause()
    {
      m_Player.Pause();
      m_Player.targetTexture = null;
    }

    public double	time
		{
			get { return m_Player.time; }
			set { m_Player.time = value; }
		}
  }
}
