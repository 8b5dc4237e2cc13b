/*
 * Runs a click-through intro: each step fades in a line of text, plays its voice clip, moves the
 * desktop camera into that step's framing and pulses the next button. The last step, or Escape,
 * hands control to the live scene. StartIntro pushes this object as a hotkey context, hides parts
 * of the UI and starts BeginIntro. Update advances through NextStep, which increments m_IntroStep
 * and restarts the camera move. The per-step arrays are all read at m_IntroStep. GoLive undoes
 * what StartIntro set up, shows the hidden objects and deactivates this GameObject.
 */
using BeauRoutine;
using BeauUtil;
using I2.Loc;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using System;
using Lorbetor.Humans;
using Cinemachine;

namespace Lorbetor  
{
    public class IntroText : MonoBehaviour, IHotKeyContext
    {

        #region Inspector
        public GameObject hintUI, objectiveUI, topUI, bottomUI;
        public GameObject CampaignCamUI, settingsUI;
        public HumanBabyController idleBaby;

        /// <summary>
        /// textLines sets the number of steps; voSoundClips, cameraPos and cameraMovements are read
        /// at the same index, so each needs an entry for every line.
        /// </summary>
        [TextArea(1,3)]
        public string[] textLines;
        public AudioClip[] voSoundClips;
        public Transform[] cameraPos;
        /// <summary>
        /// Per-step move codes for MoveCamera: 0 holds still, 1 to 6 slide in from 10 units off
        /// along a world direction, and 7 to 9 turn in from 20 degrees off.
        /// </summary>
        public int[] cameraMovements;

        /// <summary>
        /// Hidden in Start and switched back on in GoLive, so they appear only once the intro is
        /// over.
        /// </summary>
        public GameObject[] HiddenObjects;


        #endregion // Inspector
        [SerializeField] private GameObject m_NextButton = null;
        [SerializeField] private Text m_IntroText = null;

        /// <summary>
        /// Separate handles let the text sequence, the camera move and the button pulse be
        /// restarted or stopped without cutting off one another.
        /// </summary>
        private Routine m_IntroRoutine, m_CameraMovement, m_IconPulse;
        private AudioSource m_AudioSource;
        /// <summary>
        /// Index of the line now shown; it starts at 0 and only NextStep increments it.
        /// </summary>
        private int m_IntroStep = 0;

        public Transform DefaultCameraPos;
        private Vector3 m_OriginalCamPos;
        private Quaternion m_OriginalCamRot;
        
        // Start is called before the first frame update
        void Start()
        {
            // The text starts fully transparent so BeginIntro's first FadeTo(1) fades it in rather
            // than popping.
            Color c = m_IntroText.color;
            c.a = 0.0f;
            m_IntroText.color = c;

            foreach (var item in HiddenObjects)
            {
                item.SetActive(false);
            }
            // The intro starts here only when the campaign camera UI is not showing; otherwise it
            // waits for a call to StartIntro.
            if (!CampaignCamUI.activeSelf)
            {
               StartIntro();
            }
            m_AudioSource = GetComponent<AudioSource>();
        }
        
        public void StartIntro()
        {
            // Pushed here and removed in GoLive, so the two calls stay paired.
            Singleton<HotKeyManager>.I.PushContext(this);
            // Frames step 0 before the first line appears.
            UpdateCameraPosition();
            objectiveUI.SetActive(false);
            bottomUI.SetActive(false);
            idleBaby.stayIdle = true;
            Playspace.SetLiveMode(true);
            // Replace stops any sequence already on the handle, so calling StartIntro again
            // restarts from the current step rather than running two sequences.
            m_IntroRoutine.Replace(this, BeginIntro());
        }

        // Update is called once per frame
        void Update()
        {
            // Click and Text Advance
            if ((Input.GetMouseButtonDown(0) && !CampaignCamUI.activeSelf) || (Input.GetKeyDown(KeyCode.Space) && !CampaignCamUI.activeSelf))
            {
                 // Input is ignored while settings are open. With three lines, clicks at steps 0
                 // and 1 advance to 1 and 2, and a click at step 2 (not below Length - 1) goes
                 // live.
                 if(!settingsUI.activeSelf)
                {
                    if(m_IntroStep < textLines.Length - 1)
                    {
                        // Change to next step
                        m_IntroRoutine.Replace(this, NextStep());

                    }
                    else
                    {
                        GoLive();
                    }
                }
            }

            // Press ESC to end intortext
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // Escape skips the rest of the intro at any step, whatever the state of the
                // campaign camera or settings UI.
                GoLive();
            }

        }
        private IEnumerator BeginIntro()
        {
            // The button is collapsed first so it can scale in after the text has faded in.
            m_NextButton.transform.localScale = Vector3.zero;
            m_IntroText.text = textLines[m_IntroStep];
            yield return m_IntroText.FadeTo(1, 0.5f);

            yield return m_NextButton.transform.ScaleTo(Vector3.one, 0.3f, Axis.XYZ).Ease(Curve.BackOut);

            // On the first step the voice starts only after the text and button animations finish,
            // whereas NextStep plays it while the text fades in.
            m_AudioSource.clip = voSoundClips[m_IntroStep];
            m_AudioSource.Play();
            m_IconPulse.Replace(this, PulseIcon());

        }

        /// <summary>
        /// Waits two seconds, grows the button to 1.2x and back through a yoyo loop, then replaces
        /// itself with a fresh copy, so it repeats until m_IconPulse is stopped or disposed.
        /// </summary>
        private IEnumerator PulseIcon()
        {
            yield return 2f;
            yield return m_NextButton.transform.ScaleTo(Vector3.one * 1.2f, 0.2f, Axis.XYZ).Ease(Curve.QuadOut).YoyoLoop(2, false);
            m_IconPulse.Replace(this, PulseIcon());
        }
               
        private IEnumerator NextStep()
        {
            // Stops the pulse and hides the button so a half-finished pulse cannot leave it
            // enlarged during the transition.
            m_IconPulse.Stop();
            m_NextButton.transform.localScale = Vector3.zero;
            m_IntroStep++;
            // The camera move starts at the new index right away and runs alongside the text fade
            // on its own handle.
            UpdateCameraPosition();

            // A quick 0.1 second fade-out lets the new line and clip swap in while the text is
            // invisible.
            yield return m_IntroText.FadeTo(0, 0.1f);
            m_IntroText.text = textLines[m_IntroStep];
            //Play VO
            m_AudioSource.clip = voSoundClips[m_IntroStep];
            m_AudioSource.Play();
            yield return m_IntroText.FadeTo(1, 0.5f);
            yield return m_NextButton.transform.ScaleTo(Vector3.one, 0.3f, Axis.XYZ).Ease(Curve.BackOut);
            m_IconPulse.Replace(this, PulseIcon());
        }
        private void UpdateCameraPosition()
        {
            // Within range, the step's move code drives MoveCamera; past the last line the camera
            // snaps straight to DefaultCameraPos.
            if (m_IntroStep < textLines.Length)
            {
                m_CameraMovement.Stop();
                m_CameraMovement.Replace(this, MoveCamera(cameraMovements[m_IntroStep]));
            }
            else
            {
                Transform camTransform = PlayerManager.desktopPlayer.cameraController.transform;
                camTransform.position = DefaultCameraPos.position;
                camTransform.rotation = DefaultCameraPos.rotation;
            }
        }

        /// <summary>
        /// The step's cameraPos transform is the resting pose; each mode first places the camera
        /// away from it, then tweens back over 5 seconds with a quad ease-out. For example, mode 2
        /// with a target at (0, 5, 0) starts at (-10, 5, 0) and glides to (0, 5, 0). Codes outside
        /// 1 to 9 leave the camera where it is.
        /// </summary>
        private IEnumerator MoveCamera(int moveMode)
        {
            Transform camTransform = PlayerManager.desktopPlayer.cameraController.transform;
            m_OriginalCamPos = cameraPos[m_IntroStep].position;
            m_OriginalCamRot = cameraPos[m_IntroStep].rotation;
            switch (moveMode)
            {
                case 0:
                 yield break;

                case 1:
                    camTransform.position = cameraPos[m_IntroStep].position + Vector3.up * 10 ;
                    camTransform.rotation = m_OriginalCamRot;
                    yield return camTransform.MoveTo(m_OriginalCamPos, 5,Axis.XYZ).Ease(Curve.QuadOut);
                 yield break;
                
                case 2:
                    camTransform.position = cameraPos[m_IntroStep].position + Vector3.left * 10;
                    camTransform.rotation = m_OriginalCamRot;
                    yield return camTransform.MoveTo(m_OriginalCamPos, 5, Axis.XYZ).Ease(Curve.QuadOut);
                 yield break;
                
                case 3:
                    camTransform.position = cameraPos[m_IntroStep].position + Vector3.forward * 10;
                    camTransform.rotation = m_OriginalCamRot;
                    yield return camTransform.MoveTo(m_OriginalCamPos, 5, Axis.XYZ).Ease(Curve.QuadOut);
                 yield break;
                
                case 4:
                    camTransform.position = cameraPos[m_IntroStep].position + Vector3.down * 10;
                    camTransform.rotation = m_OriginalCamRot;
                    yield return camTransform.MoveTo(m_OriginalCamPos, 5, Axis.XYZ).Ease(Curve.QuadOut);
                 yield break;
                
                case 5:
                    camTransform.position = cameraPos[m_IntroStep].position + Vector3.right * 10;
                    camTransform.rotation = m_OriginalCamRot;
                    yield return camTransform.MoveTo(m_OriginalCamPos, 5, Axis.XYZ).Ease(Curve.QuadOut);
                 yield break;
                
                case 6:
                    camTransform.position = cameraPos[m_IntroStep].position + Vector3.back * 10;
                    camTransform.rotation = m_OriginalCamRot;
                    yield return camTransform.MoveTo(m_OriginalCamPos, 5, Axis.XYZ).Ease(Curve.QuadOut);
                 yield break;
                
                case 7:
                    camTransform.position = m_OriginalCamPos;
                    // The position is already final here, so only rotation animates: case 7 adds
                    // 20 to yaw, case 8 subtracts 20, and case 9 adds 20 to pitch.
                    camTransform.rotation = Quaternion.Euler(m_OriginalCamRot.eulerAngles.x, m_OriginalCamRot.eulerAngles.y + 20, m_OriginalCamRot.eulerAngles.z);
                    yield return camTransform.RotateQuaternionTo(m_OriginalCamRot, 5).Ease(Curve.QuadOut);
                 yield break;

                case 8:
                    camTransform.position = m_OriginalCamPos;
                    camTransform.rotation = Quaternion.Euler(m_OriginalCamRot.eulerAngles.x, m_OriginalCamRot.eulerAngles.y - 20, m_OriginalCamRot.eulerAngles.z);
                    yield return camTransform.RotateQuaternionTo(m_OriginalCamRot, 5).Ease(Curve.QuadOut);
                 yield break;
                
                case 9:
                    camTransform.position = m_OriginalCamPos;
                    camTransform.rotation = Quaternion.Euler(m_OriginalCamRot.eulerAngles.x + 20, m_OriginalCamRot.eulerAngles.y, m_OriginalCamRot.eulerAngles.z);
                    yield return camTransform.RotateQuaternionTo(m_OriginalCamRot, 5).Ease(Curve.QuadOut);
                 yield break;
            }
        }

        /// <summary>
        /// Reverses StartIntro: pops the hotkey context, restores the UI it hid, releases the idle
        /// baby and sets Playspace live mode back, then reveals HiddenObjects. It can run at any
        /// step, including from Escape before the last line.
        /// </summary>
        public void GoLive()
        {
            Singleton<HotKeyManager>.I.RemoveContext(this);
            hintUI.SetActive(true);
            topUI.SetActive(true);
            bottomUI.SetActive(true);
            objectiveUI.SetActive(true);
            // Deactivating this object also stops Update, so later clicks no longer reach the
            // intro.
            this.gameObject.SetActive(false);
            CampaignCamUI.GetComponent<CampaignCam>().Dispose();
            CampaignCamUI.SetActive(false);
            m_IconPulse.Dispose();
            m_IntroRoutine.Dispose();
            m_CameraMovement.Dispose();
            idleBaby.stayIdle = false;
            Playspace.SetLiveMode(false);
            foreach (var item in HiddenObjects)
            {
                item.SetActive(true);
            }
        }
    }





}
