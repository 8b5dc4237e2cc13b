/*
 * Measures how far a hinged valve wheel has been turned, reports that to an RSCounter as a
 * percentage, and plays a turning sound shaped by the wheel's speed. Each fixed update adds the
 * signed angle between the wheel's previous and current up direction, both in stem space, to a
 * running total. Hinge limits engage when the total leaves the min–max range. Entering live mode
 * zeroes the total, resamples the direction, registers for fixed updates and posts the audio
 * event.
 */
using Beaudio;
using BeauRoutine;
using UnityEngine;
using UnityEngine.Serialization;
using UpdateDispatching;

namespace Lorbetor.Scripting
{
  /// <summary>
  /// Rotation counter calibrated for a rotary valve on the espresso machine.
  /// Counts rotations when attached to a counter.
  /// </summary>
  public class ValveJoint : MonoBehaviour, IFixedUpdateHandler
  {
    [SerializeField]
    [FormerlySerializedAs("minAngle")]
    private float m_MinAngle = -180f;

    [SerializeField]
    [FormerlySerializedAs("maxAngle")]
    private float m_MaxAngle = 1000f;

    [SerializeField]
    private HingeJoint m_HingeJoint;

    [SerializeField]
    private RSCounter m_Counter;

    [SerializeField]
    private AudioObject m_AudioObject;

    private AudioHandle m_AudioHandle;
    private float m_TimeOfLastRotation;
    private BeauCast.Messenger m_Messenger;

    private float m_TotalRotation;
    private const float m_TimeBeforeAudioShutoff = 0.25f;

    private Transform m_StemTransform;
    private Vector3 m_StemAxis;
    private Vector3 m_LastVector;
    private UpdateContract m_UpdateContract;

    private void Awake()
    {
      m_Messenger = BeauCast.Messenger.Require(this).Register<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged);

      if (m_Counter == null)
      {
        m_Counter = GetComponent<RSCounter>();
      }

      if (m_HingeJoint == null)
      {
        m_HingeJoint = GetComponent<HingeJoint>();
      }

      m_StemTransform = m_HingeJoint?.connectedBody?.transform;
      m_StemAxis = TransformWheelToStem(m_HingeJoint.axis);
      m_LastVector = TransformWheelToStem(Vector3.up);
    }

    private Vector3 TransformWheelToStem(Vector3 inDirection)
    {
      Vector3 worldSpace = m_HingeJoint.transform.TransformDirection(inDirection);
      if (m_StemTransform != null)
      {
        return m_StemTransform.InverseTransformDirection(worldSpace);
      }
      else
      {
        return worldSpace;
      }
    }

    private void OnEnable()
    {
      if (Playspace.liveMode)
        m_UpdateContract.TryRegisterFixedUpdate(this);
    }

    private void OnDisable()
    {
      m_UpdateContract.TryDeregisterFixedUpdate(this);
    }

    void IFixedUpdateHandler.OnFixedUpdate()
    {
      Vector3 newVector = TransformWheelToStem(Vector3.up);

      // Measuring around the stem axis gives a signed per-step angle, so turning back subtracts.
      // The total can pass 360: three full turns sum to 1080.
      float angleDiff = Vector3.SignedAngle(m_LastVector, newVector, m_StemAxis);
      m_TotalRotation += angleDiff;
      m_LastVector = newVector;

      // Limits switch on once the total reaches either bound, and switch off only once it is
      // strictly inside, using the hinge's own limit settings.
      if (m_TotalRotation >= m_MaxAngle && m_HingeJoint.useLimits == false)
      {
        m_HingeJoint.useLimits = true;
      }
      else if (m_TotalRotation <= m_MinAngle && m_HingeJoint.useLimits == false)
      {
        m_HingeJoint.useLimits = true;
      }
      else if ((m_TotalRotation > m_MinAngle && m_TotalRotation < m_MaxAngle) && m_HingeJoint.useLimits == true)
      {
        m_HingeJoint.useLimits = false;
      }

      if (m_Counter)
      {
        // Gives a percentage of the max angle, truncated toward zero. With the default 1000, a
        // total of 250 gives 25 and a total of -180 gives -18.
        m_Counter.SetValue((int)((m_TotalRotation / m_MaxAngle) * 100));
      }

      // Any hinge speed above 10 refreshes the timestamp, so the sound keeps playing until the
      // wheel has been slower than that for 0.25 seconds.
      if (Mathf.Abs(m_HingeJoint.velocity) > 10f)
        m_TimeOfLastRotation = Time.time;

      if (Time.time - m_TimeOfLastRotation < m_TimeBeforeAudioShutoff)
      {
        if (!m_AudioHandle.IsPlaying())
          m_AudioHandle.Play();

        if (m_AudioHandle.IsPaused())
          m_AudioHandle.Resume();

        int maxVelocity = 180;
        // Speed is scaled against 180: a speed of 90 gives 0.5, which targets pitch 1.0 and volume
        // 0.5. Pitch and volume ease toward their targets by a deltaTime fraction each step
        // instead of jumping.
        float clampVel = Mathf.Clamp01(Mathf.Abs(m_HingeJoint.velocity) / maxVelocity);
        float pitch = Mathf.Lerp(0.8f, 1.2f, clampVel);
        m_AudioHandle.SetPitch(Mathf.Lerp(m_AudioHandle.GetPitch(), pitch, Time.deltaTime));
        m_AudioHandle.SetVolume(Mathf.Lerp(m_AudioHandle.GetVolume(), clampVel, Time.deltaTime * 2f));
      }
      else
      {
        if (!m_AudioHandle.IsPaused())
          m_AudioHandle.Pause();
      }
    }

    private void OnLiveModeChanged(bool inLive)
    {
      if (inLive)
      {
        m_TotalRotation = 0f;
        m_LastVector = TransformWheelToStem(Vector3.up);

        m_UpdateContract.TryRegisterFixedUpdate(this);

        m_AudioHandle = Beaudio.AudioEngine.PostEvent(-1816552454, m_AudioObject, (Beaudio.AudioEventFlags)3);
      }
      else
      {
        m_UpdateContract.TryDeregisterFixedUpdate(this);
      }
    }
  }
}
