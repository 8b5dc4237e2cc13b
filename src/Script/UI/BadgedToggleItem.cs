/*
 * Adds toggle behaviour to the badged item. It exposes the Toggle through isToggle, fades the
 * checkmark graphic with the interactable state, and turns the toggle off whenever the item is
 * disabled.
 */
using Algebraic;
using BeauRoutine;
using Filament;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    public class BadgedToggleItem : BadgedItem<Toggle>
    {
        public override Option<Toggle> isToggle
        {
            get { return (Option<Toggle>) selectable; }
        }

        private bool m_AlphaCached = false;
        private float m_GraphicAlpha;

        protected override void SetInteractable(bool inInteractable)
        {
            base.SetInteractable(inInteractable);
            if (!m_AlphaCached)
            {
                m_AlphaCached = true;
                if (selectable.graphic != null)
                {
                    m_GraphicAlpha = selectable.graphic.color.a;
                }
            }

            if (selectable.graphic != null)
            {
                // A disabled checkmark uses the disabled color's alpha directly rather than
                // scaling the cached alpha.
                selectable.graphic.SetAlpha(inInteractable ? m_GraphicAlpha : selectable.colors.disabledColor.a);
            }

            if (!inInteractable)
            {
                // Setting isOn to false raises onValueChanged, which an attached BadgeNode hears
                // and uses to recompute its badges.
                m_Selectable.isOn = false;
            }
        }
    }
}
