/*
 * Drives the loading screen. It waits for the platform to be ready, shows the VR info only in VR
 * mode, and asks the scene loader for the main menu when no other load is in progress. Every
 * frame, through UpdateContract while enabled, it shows the loader's progress as a whole
 * percentage and spins two gears in opposite directions.
 */
using BeauRoutine;
using TMPro;
using UnityEngine;
using UpdateDispatching;

namespace Lorbetor
{
    public class LoadingDisplay : MonoBehaviour, IUpdateHandler
    {
        public float    gearSpeed = .2f;

        [SerializeField]
        private Transform m_BigGear = null;
        [SerializeField]
        private Transform m_SmallGear = null;
        [SerializeField]
        public TextMeshPro m_PercentText = null;
        [SerializeField]
        public GameObject m_VRInfo = null;

        private void Awake()
        {
            // we check for VR stuff then autoload menus
            m_VRInfo.SetActive(false);
            
            Routine.Start(this, AutoloadRoutine());
        }

        private System.Collections.IEnumerator AutoloadRoutine()
        {
            yield return Platform.Wait();

            PlatformMode mode = Platform.mode;
            m_VRInfo.SetActive(mode == PlatformMode.VR);


            // autoload main menu if nothing else was loading
            if (SceneLoader.I.loadingIndex == -1)
            {
                SceneLoader.I.LoadMainMenu();
            }
        }

        private void OnEnable()
        {
            UpdateContract.RegisterUpdate(this);
        }

        private void OnDisable()
        {
            UpdateContract.DeregisterUpdate(this);
        }

        public void OnUpdate()
        {
            float progress = SceneLoader.I.progress;

            // Progress 0.456 displays as "46%"; zero or negative progress shows no text.
            m_PercentText.text = progress > 0 ? string.Format("{0:f0}%", SceneLoader.I.progress * 100) : string.Empty;

            // Unscaled time keeps the gears turning even when the time scale is 0. With gearSpeed
            // 0.2, the big gear turns 20 degrees per second and the small one 40 degrees per
            // second the other way.
            float delta = Time.unscaledDeltaTime * gearSpeed;

            m_BigGear.Rotate(Vector3.forward * (delta * 100));
            m_SmallGear.Rotate(Vector3.forward * (delta * -200));
        }

    }
}
