/*
 * Swaps which particle systems and liquid renderer a LiquidSpiller uses, picking a set by label
 * from a serialized table. Awake saves the spiller's original set as a default. Whenever live mode
 * turns off, that default is written back, so changes made during play do not carry into editing.
 * The string overload is exposed as a rule-script action: it matches labels exactly and
 * case-sensitively, applies the first match, and does nothing when none matches.
 */
using UnityEngine;
using RuleScript;
using System;

namespace Lorbetor.Scripting
{
  public class CoffeeCreamHack : RSComponent
  {
    [SerializeField]
    private LiquidSpiller m_Spiller;

    [SerializeField]
    private LiquidRenderers[] m_Renderers;

    private LiquidRenderers m_DefaultState;

    private BeauCast.Messenger m_Messenger;

    [Serializable]
    public struct LiquidRenderers
    {
      public string label;
      public ParticleSystem particlesSpilling;
      public ParticleSystem particlesSplashing;
      public Renderer liquidMaterial;
    }

    protected override void Awake()
    {
      base.Awake();

      m_Messenger = BeauCast.Messenger.Require(this).Register<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChange);

      // Must run after m_Spiller is assigned and before any SetRenderers call, because it records
      // the spiller's starting references.
      m_DefaultState = new LiquidRenderers()
      {
        label = "_default",
        particlesSpilling = m_Spiller.particlesSpilling,
        particlesSplashing = m_Spiller.particlesSplashing,
        liquidMaterial = m_Spiller.liquidMaterial
      };
    }

    private void OnLiveModeChange(bool inLiveMode)
    {
      if (!inLiveMode)
      {
        SetRenderers(m_DefaultState);
      }
    }

    [RSAction("CoffeeCreamHack.SetRenderers", Name = "Env/Coffee/SetLiquidType", Description = "Call with the label from the components table.")]
    public void SetRenderers(string label)
    {
      foreach (var pair in m_Renderers)
      {
        if (pair.label.Equals(label))
        {
          SetRenderers(pair);
          return;
        }
      }
    }

    private void SetRenderers(LiquidRenderers inRenderers)
    {
      m_Spiller.liquidMaterial = inRenderers.liquidMaterial;
      m_Spiller.particlesSpilling = inRenderers.particlesSpilling;
      m_Spiller.particlesSplashing = inRenderers.particlesSplashing;
    }
  }
}
