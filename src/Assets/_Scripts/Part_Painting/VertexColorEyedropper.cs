/*
 * Runs the eyedropper that samples a color from the scene into a ColorPicker. Activate branches on
 * the hand. A VR hand gets a VREyedropperSession that runs on its own and later calls Deactivate.
 * The desktop hand gets a screen sampling session and a pixel request, a custom cursor, a preview
 * that follows the mouse, and an input-blocker button whose click commits the color. Deactivate
 * releases the handles, stops the routines and resets the cursor. Both ends broadcast
 * ActiveStateChanged.
 */
using System.Collections;
using System.Collections.Generic;
using AdvancedColorPicker;
using Algebraic;
using BeauCast;
using BeauRoutine;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Lorbetor.ColorSampling;
using Lorbetor.ColorSampling.Types;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace Lorbetor
{
    public class VertexColorEyedropper : MonoBehaviour
    {
        public static class Message
        {
            public static readonly MsgType<bool> ActiveStateChanged = MsgType.Declare<bool>("VertexColorEyedropper.ActiveStateChanged").Force().Immediate();
        }
        
        [SerializeField] private ColorPicker m_Picker = null;
        
        //DESKTOP
        [SerializeField] private Button m_InputBlocker = null;
        [SerializeField] private Image m_PreviewImage = null;
        [SerializeField] private RectTransform m_PreviewImageContainer = null;
        [SerializeField] private TextMeshProUGUI m_DebugText = null; //dev use only

        //VR
        //see VREyedropperSession

        private bool m_IsActive = false;
        private Hand m_Hand = null;
        
        private Texture2D cachedImage = null;
        private Color cachedColor;
        
        private Routine m_UpdatePreviewRoutine;
        private Routine m_RunSampleRoutine;
        
        /// <summary>
        /// Holds the desktop session and pixel handles together so Deactivate can release both. It
        /// is empty while inactive or in VR.
        /// </summary>
        private QuickOption<(SessionHandle, PixelColorHandle)> m_Handles = default;

        //DESKTOP
        private PointerEventData m_UIEventData = null;
        /// <summary>
        /// Reused with the pointer event data for every UI raycast, so per-frame sampling does not
        /// allocate new objects.
        /// </summary>
        private List<RaycastResult> m_UIRaycastResults = new List<RaycastResult>(4);
        private RectTransform m_Viewport = null;

        public System.Action OnActivated = null;
        public System.Action OnDeactivated = null;

        private Messenger m_Messenger;
        
        private void Awake()
        {
            // A 1x1 texture marked HideAndDontSave, so it is neither shown in the hierarchy nor
            // saved with the scene.
            cachedImage = new Texture2D(1, 1, TextureFormat.RGB24, false);
            cachedImage.hideFlags = HideFlags.HideAndDontSave;

            m_UIEventData = new PointerEventData(EventSystem.current);
            m_PreviewImageContainer.gameObject.SetActive(false);
            m_DebugText.text = string.Empty;
            
            m_Messenger = Messenger.Require(this);
        }
        
        private void Start()
        {
            m_Viewport = PlayerManager.desktopPlayer.UI.viewport.rectTransform;
        }
        
        public void Activate(Hand inHand)
        {
            // The blocker is enabled on both platforms. When it is missing, only an error is
            // logged and activation continues.
            if (m_InputBlocker)
            {
                m_InputBlocker.gameObject.SetActive(true);
            }
            else
            {
                Debug.LogError("[VertexColorEyedropper] Eyedropper input blocker is not set up properly! In desktop - please fix! In VR - certain UI may close the eyedropper prematurely");
            }
            
            m_IsActive = true;
            m_Hand = inHand;
            if (inHand is VRHandBase hand)
            {
                // The session is not kept here; its own End later calls Deactivate on this
                // component.
                var session = new VREyedropperSession();
                session.Start(this, m_Picker, hand);
            }
            else if (inHand is DesktopHand desktopHand)
            {
                if (ColorSamplerJobManager.I.TryGetValue(out var colorManager))
                {
                    Cursor.SetCursor(colorManager.EyedropperCursor, colorManager.EyeDropperHotspot, CursorMode.Auto);
                    var sessionHandle = colorManager.CreateScreenSession(desktopHand);
                    var pixelHandle = colorManager.pixelSource.RegisterRequest();
                    m_Handles = new QuickOption<(SessionHandle, PixelColorHandle)>((sessionHandle, pixelHandle));
                    // Hosted on this component, unlike the preview routine below.
                    m_RunSampleRoutine.Replace(this, SampleVertexAtMouseRoutine(colorManager, sessionHandle, pixelHandle));
                }

                m_UpdatePreviewRoutine.Replace(UpdatePreviewImagePositionRoutine());
                m_PreviewImageContainer.gameObject.SetActive(true);

                if (m_InputBlocker)
                {
                    // Clearing listeners first keeps repeated activations from stacking
                    // SelectColor callbacks on the blocker.
                    m_InputBlocker.onClick.RemoveAllListeners();
                    m_InputBlocker.onClick.AddListener(SelectColor); 
                }
            }

            OnActivated?.Invoke();
            m_Messenger.Broadcast(VertexColorEyedropper.Message.ActiveStateChanged, true);
        }
        
        public void Deactivate()
        {
            m_IsActive = false;
            
            if (m_InputBlocker)
            {
                m_InputBlocker.gameObject.SetActive(false);
            }

            // Handles are released and cleared only when the color manager is reachable. Otherwise
            // they stay stored for a later Deactivate.
            if (m_Handles.TryGetValue(out (SessionHandle, PixelColorHandle) handle))
            {
                if (ColorSamplerJobManager.I.TryGetValue(out var colorManager))
                {
                    colorManager.EndSession(handle.Item1);
                    colorManager.pixelSource.UnregisterRequest(handle.Item2);
                    
                    m_Handles = default;
                }
            }
        
            m_PreviewImageContainer.gameObject.SetActive(false);

            m_RunSampleRoutine.Stop();
            m_UpdatePreviewRoutine.Stop();
            // A null texture sets the cursor back to the default.
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
            
            OnDeactivated?.Invoke();
            m_Messenger.Broadcast(VertexColorEyedropper.Message.ActiveStateChanged, false);
        }

        private void SelectColor()
        {
            // Commits the color the sampler last reported, then shuts the eyedropper down.
            m_Picker.CurrentColor = cachedColor;
            Deactivate();
        }
        
        private IEnumerator UpdatePreviewImagePositionRoutine()
        {
            while (true)
            {
                // Moves the preview after the frame finishes, using that frame's mouse position.
                yield return Routine.WaitForEndOfFrame();
                m_PreviewImageContainer.transform.position = Input.mousePosition;
            }
        }
        
        private IEnumerator SampleVertexAtMouseRoutine(ColorSamplerJobManager colorManager, SessionHandle sessionHandle, PixelColorHandle pixelHandle)
        {
            while (true)
            {
                yield return null;

                // When the mouse is over UI or outside the camera's pixel rect, the color comes
                // from the screen pixel under the mouse. Otherwise it comes from the sampling
                // session.
                if (IsHandOverUIMinusInputBlocker())
                {
                    if (!colorManager.pixelSource.TryGetColorAtMouse(pixelHandle, out var result))
                    {
                        m_DebugText.text = "no_mouse_color"; //DEV use only
                    }
                    else
                    {
                        OnColorConfirmed(result);
                    }
                }
                else
                {
                    if (colorManager.TryGetColorForSession(sessionHandle, out var result))
                    {
                        OnColorConfirmed(result); //This is the color shown next to eyedropper cursor
                    }
                }
            }
        }

        private bool IsHandOverUIMinusInputBlocker()
        {
            // Mouse positions outside the camera's pixel rect count as over UI.
            if (PlayerManager.desktopPlayer.cameraController.camera.pixelRect.Contains(Input.mousePosition))
            {
                m_UIEventData.position = Input.mousePosition;
                EventSystem.current.RaycastAll(m_UIEventData, m_UIRaycastResults);
                
                // More than two raycast hits counts as over UI; two or fewer is treated as the
                // scene.
                return m_UIRaycastResults.Count > 2;
            }

            return true;
        }
        
        private void OnColorConfirmed(Color inColor)
        {
            // The cached color and the preview swatch change together, so what is shown is what
            // SelectColor commits.
            cachedColor = inColor;
            m_PreviewImage.color = inColor;
        }
    }
}
