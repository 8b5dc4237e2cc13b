/*
 * An EventSystem whose application-focus handler is replaced by an empty override that never calls
 * the base. Gaining or losing focus therefore leaves the input modules and their pointer state as
 * they were. It also carries a public double-click threshold that defaults to 0.3.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Lorbetor
{
    public class VREventSystem : EventSystem
    {        
        protected override void OnApplicationFocus(bool isFocused)
        {
            /*
             * Because SteamVR, we are now doing Alt+Tab issues. We have not fully analyzed the issue, but it
             * appears the desktop version of the Event System will call UIInputModule.DeactivateModule, which
             * will then clear the mouse pointer event. That doesn't break anything until you combine it along
             * with the VRUIInputModule. For some reason, when the desktop input module does this, the next
             * time you pass over ANY Canvas View UI element, it will bypass it with GetMousePointerEventData
             * returning a null and the input module will clear all hover/click effects, thus not triggering the
             * VRUIInputModule. Thus, we want our custom VREventSystem to just NOT respond to Application Focus
             * events.
             */
        }

        public float doubleClickThreshold = 0.3f;
    }
}
