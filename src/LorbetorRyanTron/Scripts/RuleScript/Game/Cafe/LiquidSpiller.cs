using System.Collections.Generic;
using UnityEngine;
using UpdateDispatching;

#if UNITY_EDITOR
using UnityEditor;
#endif // UNITY_EDITOR

namespace Lorbetor.Scripting
{
  public class LiquidSpiller : MonoBehaviour, ILateUpdateHandler
  {

    public float fillPercent = 1f; // how full is this liquid (pour or fill)
    public float maxFill = .2f; // minimum fill amount
    public float minFill = 1.3f; // maximum fill amount
    public float maxVelocity = 700f; // maximum velocity before spilling
    public float maxAngularVelocity = 1000f; // maximum angular velocity before spilling
    public float maxAngle = 312f; // maximum angle before spilling
    public float minAngle = 85f; // minimum angle before spilling
    public float spillRate = .01f; // amount to spill/pour out each frame when beyond limits
    public bool isFillable = true; // can this liquid object be filled

    public ParticleSystem particlesSpilling; // effect to spill out extra liquid
    public ParticleSystem particlesSplashing; // effect for splashing liquid

    [SerializeField]
    private Beaudio.AudioEventID m_SplashEvent;
    [SerializeField]
    private Beaudio.AudioEventID m_FillEvent;

    public Renderer liquidMaterial; // material to modify fill amount and colors based on mixing

    private RSBool m_rsIsSpillingBool; // a bool value when spilling is occurring
    private RSCounter m_rsFillCounter;
    private bool m_isSpilling;
    private bool m_isTooFast;
    private float m_fillPercentDefault;
    private Rigidbody m_rb;
    private BeauCast.Messenger m_Messenger;

    private HashSet<Color> m_TopColors;
    private HashSet<Color> m_FillColors;

    private UpdateContract m_UpdateContract;

    private Beaudio.AudioObject m_Audio;
    private Beaudio.AudioHandle m_Fill = Beaudio.AudioHandle.Null;
    private Beaudio.AudioHandle m_Splash = Beaudio.AudioHandle.Null;

    private void Start()
    {
      m_Messenger = BeauCast.Messenger.Require(this);
      m_Messenger.Register<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged);
      m_fillPercentDefault = fillPercent;
      m_rb = GetComponent<Rigidbody>();
      m_rsIsSpillingBool = GetComponent<RSBool>();
      m_rsFillCounter = GetComponent<RSCounter>();
      m_TopColors = new HashSet<Color>();
      m_FillColors = new HashSet<Color>();
      m_Audio = Beaudio.AudioObject.Require(this);
    }

    public float Map(float x, float x1, float x2, float y1, float y2)
    {
      float m = (y2 - y1) / (x2 - x1);
      float c = y1 - m * x1;
      return m * x + c;
    }

    void OnEnable()
    {
      m_UpdateContract.TryRegisterLateUpdate(this);
    }

    void OnDisable()
    {
      m_UpdateContract.TryDeregisterLateUpdate(this);
      StopFill();
    }

    public void OnLateUpdate()
    {
      if (transform.localEulerAngles.x < maxAngle && transform.localEulerAngles.x > minAngle ||
            transform.localEulerAngles.z < maxAngle && transform.localEulerAngles.z > minAngle)
      {
        if (!m_isSpilling && fillPercent > 0f)
        {
          m_isSpilling = true;
          if (m_rsIsSpillingBool)
          {
            m_rsIsSpillingBool.SetTrue();
          }
          particlesSpilling.Play();
          particlesSplashing.Play();
          SplashAudioEvent();
        }

        // spill
        if (fillPercent > 0f)
        {
          fillPercent -= spillRate;
          if (liquidMaterial)
          {
            liquidMaterial.material.SetFloat("_FillAmount", Map(fillPercent, minFill, maxFill, 0f, 1f));
          }
          if (m_rsFillCounter)
          {
            m_rsFillCounter.SetValue((int)(fillPercent * 100));
          }
        }
        else
        {
          if (liquidMaterial)
          {
            liquidMaterial.enabled = false;
            m_FillColors.Clear();
            m_TopColors.Clear();
          }
          m_isSpilling = false;
          if (m_rsIsSpillingBool)
          {
            m_rsIsSpillingBool.SetFalse();
          }
          particlesSpilling.Stop();
          particlesSplashing.Stop();

          if (liquidMaterial)
          {
            liquidMaterial.material.SetFloat("_FillAmount", minFill);
          }

          if (m_rsFillCounter)
          {
            m_rsFillCounter.SetValue(0);
          }
        }
      }
      else if (fillPercent > 0f)
      {
        // check velocity
        if (m_rb.velocity.sqrMagnitude >= maxVelocity / fillPercent || m_rb.angularVelocity.sqrMagnitude >= maxAngularVelocity / fillPercent)
        {
          if (!m_isTooFast && fillPercent > .2f)
          {
            m_isTooFast = true;
            if (m_rsIsSpillingBool)
            {
              m_rsIsSpillingBool.SetTrue();
            }
            particlesSpilling.Play();
            particlesSplashing.Play();
            SplashAudioEvent();
                      }

          // spill
          if (fillPercent > .2f)
          {
            fillPercent -= spillRate;
            if (liquidMaterial)
            {
              liquidMaterial.material.SetFloat("_FillAmount", Map(fillPercent, minFill, maxFill, .2f, 1f));
            }
            if (m_rsFillCounter)
            {
              m_rsFillCounter.SetValue((int)(fillPercent * 100));
            }
          }
          else
          {
            m_isTooFast = false;
            particlesSpilling.Stop();
            particlesSplashing.Stop();
            if (m_rsIsSpillingBool)
            {
              m_rsIsSpillingBool.SetFalse();
            }

            if (liquidMaterial)
            {
              liquidMaterial.material.SetFloat("_FillAmount", minFill);
            }
          }
        }
        else
        {
          if (m_isTooFast)
          {
            m_isTooFast = false;
            particlesSpilling.Stop();
            particlesSplashing.Stop();
            if (m_rsIsSpillingBool)
            {
              m_rsIsSpillingBool.SetFalse();
            }
          }
        }

        if (m_isSpilling)
        {
          m_isSpilling = false;
          if (m_rsIsSpillingBool)
          {
            m_rsIsSpillingBool.SetFalse();
          }
          particlesSpilling.Stop();
          particlesSplashing.Stop();
        }
      }
      else if (liquidMaterial && liquidMaterial.enabled)
      {
        if(m_rsFillCounter)
        {
          m_rsFillCounter.SetValue(0);
        }

        if (liquidMaterial)
        {
          liquidMaterial.enabled = false;
          m_FillColors.Clear();
          m_TopColors.Clear();
        }

        if (m_rsIsSpillingBool)
        {
          m_rsIsSpillingBool.SetFalse();
        }
      }
    }

    public void Fill(Color inFillColor, Color inTopColor, float inFillRate)
    {
      if (!isFillable)
        return;

      if (transform.localEulerAngles.x < 312 && transform.localEulerAngles.x > 85 ||
          transform.localEulerAngles.z < 312 && transform.localEulerAngles.z > 85)
      { /* DO NOTHING */}
      else
      {
        // fill
        if (fillPercent < 1f)
        {
          FillAudioEvent(true);
          if (liquidMaterial)
          {
            liquidMaterial.enabled = true;
          }
          fillPercent += inFillRate;
          if (liquidMaterial)
          {
            liquidMaterial.material.SetFloat("_FillAmount", Map(fillPercent, minFill, maxFill, 0f, 1f));
          }
          if (m_rsFillCounter)
          {
            m_rsFillCounter.SetValue((int)(fillPercent * 100));
          }
        }
        else
        {
          particlesSplashing.Play();
          SplashAudioEvent();
          FillAudioEvent(false);
          if (m_rsIsSpillingBool)
          {
            m_rsIsSpillingBool.SetTrue();
          }
        }

        if (!m_FillColors.Contains(inFillColor) || !m_TopColors.Contains(inTopColor))
        {
          MixColors(inFillColor, inTopColor);
        }
      }
    }

    public void StopFill()
    {
      particlesSplashing.Stop();
      FillAudioEvent(false);

      if (m_rsIsSpillingBool)
      {
        m_rsIsSpillingBool.SetFalse();
      }
    }

    private void OnLiveModeChanged(bool inLive)
    {
      fillPercent = m_fillPercentDefault;
      if (liquidMaterial)
      {
        liquidMaterial.material.SetFloat("_FillAmount", Map(fillPercent, minFill, maxFill, 0f, 1f));
      }
      particlesSpilling.Stop();
      particlesSplashing.Stop();

      if (fillPercent > 0)
      {
        if (liquidMaterial)
        {
          liquidMaterial.enabled = true;
        }
      }
      else
      {
        if (liquidMaterial)
        {
          liquidMaterial.enabled = false;
          m_FillColors.Clear();
          m_TopColors.Clear();
        }
      }
    }

    private void MixColors(Color inFill, Color inTop)
    {
      m_TopColors.Add(inTop);
      m_FillColors.Add(inFill);
      var topColor = Color.clear;
      var fillColor = Color.clear;
      foreach (var item in m_TopColors)
      {
        topColor += item;
      }
      topColor /= m_TopColors.Count;
      foreach (var item in m_FillColors)
      {
        fillColor += item;
      }
      fillColor /= m_FillColors.Count;
      liquidMaterial.material.SetColor("_TopColor", topColor);
      liquidMaterial.material.SetColor("_Tint", fillColor);

      var psMainModule = particlesSpilling.main;
      psMainModule.startColor = topColor;
      var psTrailsModule = particlesSpilling.trails;
      psTrailsModule.colorOverTrail = fillColor;
      psMainModule = particlesSplashing.main;
      psMainModule.startColor = fillColor;
    }

    private void FillAudioEvent(bool inValue)
    {
      if (inValue)
      {
        if (m_Fill == Beaudio.AudioHandle.Null)
        {
          m_Fill = Beaudio.AudioEngine.PostEvent(m_FillEvent, m_Audio, 0);
        }
        else
        {
          m_Fill.Resume();
        }
      }
      else
      {
        if (!inValue)
          m_Fill.Pause();
      }
    }

    private void SplashAudioEvent()
    {
      if (m_Splash == Beaudio.AudioHandle.Null)
      {
        m_Splash = Beaudio.AudioEngine.PostEvent(m_SplashEvent, m_Audio, 0);
      }
      else if (!m_Splash.IsPlaying())
      {
        m_Splash = Beaudio.AudioEngine.PostEvent(m_SplashEvent, m_Audio, 0);
      }
    }

  }
}
