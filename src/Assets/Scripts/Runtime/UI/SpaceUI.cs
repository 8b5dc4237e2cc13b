/*
 * Keeps a toggle group and the gizmo tool space setting for one platform mode in step with each
 * other. Awake picks the desktop or the VR property according to m_PlatformMode. OnEnable
 * subscribes to it and pushes its current value into the toggle group, and toggle changes write
 * back to the property. The toggle index casts straight to UnityEngine.Space, so index 0 is World
 * and index 1 is Self.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor {
    /// <summary>
    /// UI for choosing the current gizmo transform space.
    /// </summary>
    public class SpaceUI: MonoBehaviour {
        #region Inspector

        [SerializeField] private EventToggleGroup m_ToggleGroup = null;
        [SerializeField] private CanvasGroup m_CanvasGroup = null;
        [SerializeField] private PlatformMode m_PlatformMode = PlatformMode.DesktopXR;
        [SerializeField] private float m_NoninterableAlpha = 0.1f;
        #endregion // Inspector

        [System.NonSerialized] private Property<UnityEngine.Space> m_Property = null;

        public bool interactable {
            get { return m_CanvasGroup.interactable; }
            set {
                if (value != m_CanvasGroup.interactable) {
                    m_CanvasGroup.interactable = value;
                    m_CanvasGroup.alpha = m_CanvasGroup.interactable ? 1 : m_NoninterableAlpha;
                }
            }
        }

        #region Unity Events

        private void Awake() {
            m_ToggleGroup.onToggleChanged.AddListener(OnToggleChanged);
            // Applies the alpha once at startup, because the interactable setter only updates
            // alpha when the value changes.
            m_CanvasGroup.alpha = m_CanvasGroup.interactable ? 1 : m_NoninterableAlpha;

            var gameSettings = GameSettings.properties;
            m_Property = m_PlatformMode == PlatformMode.DesktopXR ? gameSettings.desktopGizmoToolSpace : gameSettings.vrGizmoToolSpace;
        }

        private void OnEnable() {
            m_Property.OnValueChanged += OnGizmoToolSpaceChanged;
            OnGizmoToolSpaceChanged(m_Property.Value);
        }

        private void OnDisable() {
            // Unsubscribes only while GameSettings reports itself available.
            if (GameSettings.available) {
                m_Property.OnValueChanged -= OnGizmoToolSpaceChanged;
            }
        }

        #endregion // Unity Events

        private void OnToggleChanged(Toggle inToggle) {
            var space = (UnityEngine.Space) m_ToggleGroup.currentToggleIndex;
            // Indexes outside the two enum values, such as -1 or 2, are ignored, so the setting is
            // never given an undefined Space.
            if (space == UnityEngine.Space.Self || space == UnityEngine.Space.World) {
                m_Property.Value = space;
            }
        }

        private void OnGizmoToolSpaceChanged(UnityEngine.Space inSpace) {
            m_ToggleGroup.currentToggleIndex = (int) inSpace;
        }
    }
}
