/*
 * Each frame sets the renderer's _Tint and _TopColor to the tint colors while tintAmount is
 * positive, and otherwise back to the colors read in Start. When a fill counter is assigned, its
 * value becomes tintAmount only after the colors are applied, so a counter change shows on the
 * next frame.
 */
using UnityEngine;

namespace Lorbetor.Scripting
{
  public class LiquidMixer : MonoBehaviour
  {

    public Renderer liquidMaterial;
    public float tintAmount; // percentage of color mix for liquid
    public Color tintFillColor = Color.white; // color to mix with liquid material
    public Color tintTopColor = Color.white; // color to mix with liquid material
    public RSCounter m_rsFillCounter;

    private Color m_initialColor;
    private Color m_initialTopColor;

    // Start is called before the first frame update
    void Start()
    {
      if (liquidMaterial)
      {
        m_initialColor = liquidMaterial.material.GetColor("_Tint");
        m_initialTopColor = liquidMaterial.material.GetColor("_TopColor");
      }
    }

    // Update is called once per frame
    void Update()
    {
      // Any positive amount applies the full tint colors; the size of the amount does not change
      // how strongly they mix.
      if (liquidMaterial && tintAmount > 0f)
      {
        liquidMaterial.material.SetColor("_Tint", tintFillColor);
        liquidMaterial.material.SetColor("_TopColor", tintTopColor);
      }
      else if (liquidMaterial)
      {
        liquidMaterial.material.SetColor("_Tint", m_initialColor);
        liquidMaterial.material.SetColor("_TopColor", m_initialTopColor);
      }

      if (m_rsFillCounter)
      {
        tintAmount = m_rsFillCounter.CurrentValue();
      }
    }
  }
}
