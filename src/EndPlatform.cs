/*
 * Goal button for a level. StartButton arms it by giving the end zone its targets, freeing the
 * button's rigidbody, clearing the text and hiding the sprite. It also starts a routine that
 * checks once per frame. When the button has sunk at least 0.07 below its rest height while the
 * zone holds a valid target, the platform activates once: particles play, the button turns green
 * and onActivate fires. ResetButton stops the routine and puts everything back to the red,
 * kinematic, idle state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BeauUtil;
using BeauRoutine;

namespace Lorbetor
{
    public class EndPlatform : MonoBehaviour
    {
        public delegate void ActivateDelegate(EndPlatform inPlatform);

        public Material   matRed;
        public Material   matGreen;
        public ParticleSystem ps1;
        public ParticleSystem ps2;

        public event ActivateDelegate onActivate;

        public Transform button;
        public EndZone endzone;
        public MeshRenderer endZoneMesh;
        public GameObject sprite;
        [HideInInspector, SerializeField] TextMesh m_Text = null;
        [HideInInspector, SerializeField] Renderer m_ButtonRenderer = null;

        Routine m_Routine;
        bool m_HasActivated;

        [HideInInspector, SerializeField] private Rigidbody m_ButtonRigidbody;

        float m_DefaultButtonY;

        void Awake()
        {
            // Rest height is taken once in Awake; ResetButton later snaps the button back to it.
            m_DefaultButtonY = button.localPosition.y;
            SetText(string.Empty);
            endZoneMesh.enabled = false;
        }

        private IEnumerator UpdateRoutine() {
            while (!m_HasActivated) {
                // Yields before checking, so the first test happens the frame after StartButton.
                yield return null;
                // With a rest height of 0.2, the press registers at 0.13 or lower, and only while
                // the end zone reports valid.
                if (button.localPosition.y <= m_DefaultButtonY - 0.07f && endzone.isValid && !m_HasActivated) {
                    ActivateButton();
                }
            }
        }

        void ActivateButton()
        {
            // Makes activation one-shot until ResetButton clears the flag.
            if (!m_HasActivated)
            {
                m_HasActivated = true;

                ps1.Play();
                ps2.Play();
                
                m_ButtonRenderer.material = matGreen;
                if (onActivate != null)
                    onActivate(this);
            }
        }

        public void StartButton(Robot inRobotTarget, Part inPartTarget)
        {
            endZoneMesh.enabled = false;
            endzone.SetTargets(inRobotTarget, inPartTarget);
            m_ButtonRigidbody.isKinematic = false;
            m_Text.text = "";
            sprite.SetActive(false);
            // Replace stops any routine already running before starting the new one, so repeated
            // starts do not stack checks.
            m_Routine.Replace(this, UpdateRoutine());
        }

        public void ResetButton()
        {
            m_Routine.Stop();

            m_HasActivated = false;
            endzone.SetTargets(null, null);
            endZoneMesh.enabled = true;
            m_ButtonRenderer.material = matRed;
            m_ButtonRigidbody.isKinematic = true;
            // Restores only the height; the x and z are forced to zero, not to their original
            // values.
            button.localPosition = new Vector3(0.0f, m_DefaultButtonY, 0.0f);
            sprite.SetActive(true);

            ps1.Stop();
            ps2.Stop();
        }

        public void SetText(string inText)
        {
            m_Text.text = inText;
        }
    }
}
