/*
 * Trigger that owns a disabled camera rendering into its own 1000 by 600 render texture with
 * 16-bit depth and 4x MSAA. The collider is enabled only in live mode, with LevelCamManager
 * toggling it through SetTriggerEnabled. The first non-trigger collider that belongs to a Part
 * renders one snapshot, optionally aiming the camera at that robot's visual center first.
 * triggered then stays true until the trigger is re-enabled.
 */
using UnityEngine;
using BeauUtil;

namespace Lorbetor
{
    /// <summary>
    /// Trigger that renders a snapshot from its camera when a robot part enters it.
    /// </summary>
    public class LevelCamTrigger : MonoBehaviour
    {
        public const int TextureWidth = 1000;
        public const int TextureHeight = 600;

        [SerializeField] private Camera m_Camera = null;
        [SerializeField] private bool m_LookAt = true;
        [SerializeField, HideInInspector] private Collider m_Collider = null;

        private Quaternion m_DefaultRotation;

        public RenderTexture renderTexture { get; private set; }
        public bool triggered { get; private set; }

        private void OnValidate() {
            m_Collider = GetComponent<Collider>();
        }

        private void Awake() {
            // World rotation saved so ResetTrigger can undo any LookAt aim.
            m_DefaultRotation = m_Camera.transform.rotation;
            m_Collider.enabled = Playspace.liveMode;

            RenderTextureDescriptor descriptor = new RenderTextureDescriptor(TextureWidth, TextureHeight, RenderTextureFormat.Default, 16);
            descriptor.msaaSamples = 4;
            renderTexture = new RenderTexture(descriptor);

            // Disabled so the camera renders only on the explicit Render call in TakeSnapshot.
            m_Camera.enabled = false;
            m_Camera.targetTexture = renderTexture;
        }

        private void OnEnable() {
            LevelCamManager.I.RegisterCamTrigger(this);
        }

        private void OnDisable() {
            // Checks existence first, since during teardown the manager may already be gone.
            if (LevelCamManager.Exists) {
                LevelCamManager.I.DeregisterCamTrigger(this);
            }
        }

        private void OnDestroy() {
            // The texture is created in Awake and freed here, tying its lifetime to this
            // component.
            if (renderTexture) {
                Destroy(renderTexture);
            }
        }

        public void SetTriggerEnabled(bool inEnabled) {
            if (inEnabled) {
                // Re-arming restores the camera's aim and clears triggered so a new session can
                // take a new snapshot.
                ResetTrigger();
            }
            m_Collider.enabled = inEnabled;
        }

        private void OnTriggerEnter(Collider other) {
            if (triggered || other.isTrigger) {
                return;
            }

            Part part = other.GetComponentInParent<Part>();
            if (part != null) {
                if (m_LookAt) {
                    m_Camera.transform.LookAt(part.robot.FindVisualCenter());
                }
                TakeSnapshot();
            }
        }

        /// <summary>
        /// Public, so a snapshot can also be taken without any collider entering.
        /// </summary>
        public void TakeSnapshot() {
            m_Camera.Render();
            triggered = true;
            Debug.Log("Results screen snapshot taken");
        }

        private void ResetTrigger() {
            m_Camera.transform.rotation = m_DefaultRotation;
            triggered = false;
        }
    }
}
