// This script plays sound effects when clicking or hovering over any button/slider/toggle in unity //

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Beaudio;

namespace Lorbetor {
    /// <summary>
    /// Plays a click sound when the pointer clicks this object and a hover sound when the pointer
    /// enters it. Both sounds play only while the Selectable found on the same GameObject is
    /// interactable.
    /// </summary>
    public class ButtonSounds : MonoBehaviour, IPointerEnterHandler, IPointerClickHandler
    {
        //variables, editor references, and serialized fields
        [SerializeField]
        private Selectable m_Selectable;                        // selectable component on this object (button, slider, toggle...)

        /// <summary>
        /// The default click event, used while m_PlayAlt is false.
        /// </summary>
        [SerializeField]
        private AudioEventID m_OnClick = AudioEventID.Null;     // audio event played on click
        /// <summary>
        /// The click event used instead of m_OnClick while m_PlayAlt is true.
        /// </summary>
        [SerializeField]
        private AudioEventID m_AltOnClick = AudioEventID.Null;  // alternate audio event played on click

        /// <summary>
        /// Chooses which click event PlayClick posts. The value stays until SetAltEvent is called
        /// again.
        /// </summary>
        private bool m_PlayAlt = false;  

        //Methods tied to sound playback
        private void OnValidate()                               // get and check the selectable the script is attached to (if any)  
        {
            Selectable selectable = GetComponent<Selectable>(); // get selectable (if it has one)
            // OnValidate always replaces the reference with this GameObject's own Selectable, or
            // with null if there is none, so a Selectable on another object cannot stay assigned.
            if (m_Selectable != selectable)                     
            {
                m_Selectable = selectable;                  
            }
        }
        private void Awake()                                    // get any selectable component attached
        {
            // ReferenceEquals is true only for a real null. A serialized reference to a destroyed
            // component therefore counts as present and is kept.
            if (ReferenceEquals(m_Selectable, null))         
            {
                m_Selectable = GetComponent<Selectable>();
            }
        }
        public void PlayClick()                                 // method for playing sound on click
        {
            // The sound is placed at this object's world position. PlayClick is public, so calling
            // it directly skips the interactable check in OnPointerClick.
            AudioEngine.PostEvent(m_PlayAlt ? m_AltOnClick : m_OnClick).OverridePosition(transform.position);
        }
        /// <summary>
        /// Switches PlayClick between the alternate and the default click event.
        /// </summary>
        public void SetAltEvent(bool inValue)
        {
            m_PlayAlt = inValue;
        }

        // methods called when being interacted with by an "eventSystem"
        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            // Unity's bool conversion of m_Selectable is false when the reference is missing or
            // destroyed. In that case no click sound plays.
            if (m_Selectable && m_Selectable.IsInteractable())        // If the selectable UI is able to be interacted with, play the click sound
            {
                PlayClick();
            }  
        }
        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
        {
            // Application.isFocused blocks the hover sound while the application window is not
            // focused.
            if (m_Selectable && m_Selectable.IsInteractable() && Application.isFocused)      // check if given selectable is interactable, then check application focus
            {
                // The hover event is a fixed numeric ID rather than a serialized field, so every
                // object using this component plays the same hover sound.
                AudioEngine.PostEvent(181899968).OverridePosition(transform.position);
            }
        }
    }
}
