/*
 * Sets a target UI graphic to one of two colors set in the inspector, and the caller picks which
 * one by calling the matching method.
 */
using UnityEngine;
using UnityEngine.UI;
using Coffee.UIExtensions;

namespace Lorbetor
{
    public class SetColor : MonoBehaviour
    {
       [SerializeField] private Graphic m_TargetGraphic;
       [SerializeField] private Color m_DefaultColor;
       [SerializeField] private Color m_AltColor;

       public void SetColorToDefault()
       {
           m_TargetGraphic.color = m_DefaultColor;
       }

       public void SetColorToAlt()
       {
           m_TargetGraphic.color = m_AltColor;
       }
    }
}
