/*
 * Adds VR-hand copy, paste and step controls to a Unity Slider. When a hand pointer enters, the
 * hand's UI tool is replaced with an IncrementTool bound to this component, which calls back into
 * the copy/paste and increment handlers. On exit, the hand gets the active player context's
 * default tool back. Copy and paste exchange the value as text through the numpad keyboard's
 * pasteboard.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BeauUtil;
using TMPro;
using UnityEngine.Events;
using BeauRoutine;

namespace Lorbetor
{
    public class SliderCopyPaste : MonoBehaviour, IHoverToolProvider, ICopyPasteHandler, IIncrementHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private Slider m_Slider;

        [SerializeField] private float m_Increment = 1;

        VRTool IHoverToolProvider.GetHoverTool()
        {
            // A non-interactable slider offers no tool, so a hand entering it has its tool set to
            // null until it exits.
            if (!m_Slider.interactable)
                return null;

            return new IncrementTool(this, this);
        }

        void ICopyPasteHandler.Copy()
        {
            Keyboard keyboard = KeyboardManager.I.GetKeyboard(Keyboard.Mode.Numpad);
            if (keyboard) keyboard.pasteboard = m_Slider.value.ToString();
        }

        void ICopyPasteHandler.Paste()
        {
            var keyboard = KeyboardManager.I.GetKeyboard(Keyboard.Mode.Numpad);
            if (keyboard)
            {
                // Pasteboard text that is not a float leaves the slider untouched. A parsed value
                // is still clamped by the Slider to its range; for example, "150" on a 0–100
                // slider gives 100.
                if(float.TryParse(keyboard.pasteboard, out float num))
                {
                    m_Slider.value = num;
                }
            }
        }

        void IIncrementHandler.Increment()
        {
            // Steps by m_Increment, default 1. The Slider clamps the result at its limits, and a
            // whole-number slider rounds it.
            m_Slider.value += m_Increment;
        }

        void IIncrementHandler.Decrement()
        {
            m_Slider.value -= m_Increment;
        }

        void IPointerEnterHandler.OnPointerEnter(PointerEventData inData)
        {
            if (inData.IsHandPointer())
            {
                inData.GetHand().UI.tool = ((IHoverToolProvider)this).GetHoverTool();
            }
        }

        void IPointerExitHandler.OnPointerExit(PointerEventData inData)
        {
            if (inData.IsHandPointer())
            {
                var hand = inData.GetHand();
                var player = PlayerManager.vrPlayer.activeContext;
                hand.UI.tool = player.GetDefaultTool(hand);
            }
        }
    }
}
