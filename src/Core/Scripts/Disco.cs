/*
 * Runs a disco sequence when something enters this object's trigger during live mode.
 * InitialStartFloor blacks out the ambient light, plays a breaker sound and waits two seconds.
 * Then it starts the floor tile loop, the film director, the music, the ball material and the
 * disco lights. Last, it sets m_isLive so that Update cycles the ambient colours through colors.
 * timeToDance stops the sequence from starting twice, and leaving live mode calls StopFloor to
 * undo everything. Update also switches between the main and cinematic cameras, toggled with the
 * backquote key.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using BeauCast;
using BeauRoutine;

namespace Lorbetor
{
    public class Disco : MonoBehaviour
    {

        public Color[] colors;
        public int currentIndex = 0;
        private int nextIndex = 0;

        public MeshRenderer discoBall;
        public MeshRenderer discoFloor;

        private Material m_instanceMaterial;

        public GameObject spotlight;
        public GameObject discoLights;

        public float changeColourTime = 2;
        private float timer;
        private bool m_isLive = false;
        private Messenger m_Messenger;
        private Routine m_Routine;

        public FilmDirector filmDirector;
        public AudioSource audioSource;
        public AudioClip breakerSound;
        public Color offLightsColor;

        public GameObject cineCam;
        public GameObject mainCam;

        public bool isCineView;

        public AudioClip music;

        private Color m_defaultSkyColor;
        private Color m_defaultEquatorColor;
        private Color m_defaultGroundColor;
        private Material m_defaultBallMaterial;
        private bool timeToDance;

        // Start is called before the first frame update
        void Start()
        {
            // Fewer than two colours only logs a message, and setup carries on.
            if (colors == null || colors.Length < 2)
            {
                Debug.Log("Need to setup colors array in inspector");
            }
            nextIndex = (currentIndex + 1) % colors.Length;

            m_Messenger = Messenger.Require(this);
            m_Messenger.Register<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged);

            if (discoFloor)
            {
                // Makes a copy of the floor material, so changing its texture offset leaves the
                // original asset untouched. The ball is given this same copy when the sequence
                // starts.
                m_instanceMaterial = new Material(discoFloor.sharedMaterial);
                discoFloor.sharedMaterial = m_instanceMaterial;
            }
            m_defaultBallMaterial = discoBall.sharedMaterial;
            m_defaultSkyColor = RenderSettings.ambientSkyColor;
            m_defaultEquatorColor = RenderSettings.ambientEquatorColor;
            m_defaultGroundColor = RenderSettings.ambientGroundColor;

            cineCam.SetActive(false);
        }

        // Update is called once per frame
        void Update()
        {
            if (m_isLive)
            {
                timer += Time.deltaTime;
                if (timer > changeColourTime)
                {
                    // The index advances and wraps once per changeColourTime, and next always
                    // follows current. With three colours, index 2 is followed by 0.
                    currentIndex = (currentIndex + 1) % colors.Length;
                    nextIndex = (currentIndex + 1) % colors.Length; 
                    timer = 0;
                }

                // The blend factor runs from 0 to 1 across each period. A timer of 1 out of 2
                // seconds gives the halfway colour.
                RenderSettings.ambientLight = Color.Lerp(colors[currentIndex], colors[nextIndex], timer / changeColourTime);
                RenderSettings.ambientEquatorColor = Color.Lerp(colors[currentIndex], colors[nextIndex], timer / changeColourTime);
                RenderSettings.ambientGroundColor = Color.Lerp(colors[currentIndex], colors[nextIndex], timer / changeColourTime);
            }

            if (isCineView)
            {
                // Cameras are switched only when they disagree with isCineView, not on every
                // frame.
                if (mainCam.activeSelf == true)
                {
                    mainCam.SetActive(false);
                    cineCam.SetActive(true);
                }
            }
            else if (!isCineView)
            {
                if (mainCam.activeSelf == false)
                {
                    mainCam.SetActive(true);
                    cineCam.SetActive(false);
                }
            }

            // The change takes effect at the camera check on the next frame.
            if (Input.GetKeyDown(KeyCode.BackQuote))
            {
                isCineView = !isCineView;
            }
        }

        private void OnLiveModeChanged(bool inLive)
        {
            if (!inLive)
            {
                m_isLive = false;
                timeToDance = false;
                StopFloor();
            }
        }

        private void OnTriggerEnter(Collider collider)
        {
            // Later trigger entries do nothing until live mode ends and clears timeToDance.
            if (timeToDance) return;

            if(Playspace.liveMode)
            {
             timeToDance = true;
             m_Routine.Replace(this, InitialStartFloor());
            }
        }

        IEnumerator InitialStartFloor()
        {
            RenderSettings.ambientLight = offLightsColor;
            RenderSettings.ambientEquatorColor = offLightsColor;
            RenderSettings.ambientGroundColor = offLightsColor;
            if (audioSource)
            {
                audioSource.PlayOneShot(breakerSound);
            }

            // Pauses for two seconds in the dark before the show begins.
            yield return 2f;
            if (discoFloor)
            {
                m_Routine.Replace(this, StartFloor());
            }
            if (filmDirector)
            {
                filmDirector.StartFilm();
            }
            if (music)
            {
                audioSource.clip = music;
                audioSource.Play();
            }

            discoBall.sharedMaterial = m_instanceMaterial;
            discoLights.SetActive(true);

            // Only from this point does Update start cycling the ambient colours.
            m_isLive = true;
        }

        IEnumerator StartFloor()
        {
            float[] values = { 0, 0.25f, 0.5f, 0.75f };

            discoFloor.gameObject.SetActive(true);
            int rnd = values.Length;

            // Random.Range with ints leaves out the upper bound, so each axis gets an index from 0
            // to 3. The offset is one of 16 quarter-step combinations.
            int ran = Random.Range(0, rnd);
            int ran2 = Random.Range(0, rnd);

            // Set the floor tile here
            discoFloor.sharedMaterial.SetTextureOffset("_BaseMap", new Vector2(values[ran], values[ran2]));

            yield return 1f;
            // Schedules itself again every second, picking a new tile each time, until m_Routine
            // is stopped.
            m_Routine.Replace(this, StartFloor());
        }
        private void StopFloor()
        {
            discoLights.SetActive(false);
            discoBall.sharedMaterial = m_defaultBallMaterial;
            audioSource.Stop();
            if (discoFloor)
            {
                discoFloor.gameObject.SetActive(false);
            }

            // Stopping m_Routine ends whichever floor routine is running at that point.
            m_Routine.Stop();
            RenderSettings.ambientLight = m_defaultSkyColor;
            RenderSettings.ambientEquatorColor = m_defaultEquatorColor;
            RenderSettings.ambientGroundColor = m_defaultGroundColor;
        }
    }
}
