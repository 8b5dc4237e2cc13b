/*
 * Shows a scaling gizmo between the player's hands. Show stores the hands and activates the
 * object, and OnEnable then registers the per-frame update; Hide clears the hands and deactivates
 * the object, which deregisters it. Each update centers the gizmo between the first two hands
 * facing the headset, stretches a line between them, slides a marker by the controller's
 * normalized scale, and aims a non-stereo camera from the head at the view rectangle.
 */
using System.Collections.Generic;
using BeauUtil;
using TMPro;
using UnityEngine;
using UpdateDispatching;

namespace Lorbetor
{
    public class VRPlayerTransformUI : MonoBehaviour, IUpdateHandler
    {
        [SerializeField] private VRPlayerTransform m_Controller = null;
        [SerializeField] private RectTransform m_ScaleIndicator = null;
        [SerializeField] private TMP_Text m_ScaleLabel = null;
        [SerializeField] private RectTransform m_HandLine = null;
        [SerializeField] private Camera m_ViewCamera = null;
        [SerializeField] private RectTransform m_ViewRect = null;

        private List<VRHandBase> m_Hands = new List<VRHandBase>();
        private VRPlayer m_Player;

        private void OnEnable()
        {
            UpdateContract.RegisterUpdate(this);
        }

        private void OnDisable()
        {
            UpdateContract.DeregisterUpdate(this);
        }

        public void Show(IEnumerable<VRHandBase> inHands)
        {
            // Ignored while already shown, so the hands are collected once per showing; Hide must
            // run before a new set is accepted.
            if (!gameObject.activeSelf)
            {
                m_Player = PlayerManager.vrPlayer;
                m_Hands.AddRange(inHands);
                gameObject.SetActive(true);
            }
        }

        public void Hide()
        {
            if (gameObject.activeSelf)
            {
                m_Hands.Clear();
                gameObject.SetActive(false);
            }
        }

        void IUpdateHandler.OnUpdate()
        {
            // Needs at least two hands from Show; with fewer, this throws every frame.
            Vector3 firstPos = m_Hands[0].hoverSphereTransform.position;
            Vector3 secondPos = m_Hands[1].hoverSphereTransform.position;
            Vector3 diff = secondPos - firstPos;
            Vector3 midPos = (firstPos + secondPos) * 0.5f;
            transform.position = midPos;
            Transform hmd = PlayerManager.vrPlayer.cameraTransform;
            transform.LookAt(hmd, Vector3.up);

            // hand lines
            Vector3 localHandDiff = m_HandLine.parent.InverseTransformVector(diff);
            // Takes an up axis perpendicular to both the hand vector and forward, so the line's
            // local x lies along the hands and its width equals their distance.
            Vector3 up = Vector3.Cross(Vector3.forward, localHandDiff);
            m_HandLine.localRotation = Quaternion.LookRotation(Vector3.Cross(localHandDiff, up), up);
            m_HandLine.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, localHandDiff.magnitude);

            // scale indicator
            Vector2 indicatorPos = m_ScaleIndicator.anchoredPosition;
            float indicatorWidth = m_ScaleIndicator.sizeDelta.x;
            // Inverted, so a controller value of 0 puts the marker at the right end. With width
            // 200 and a controller value of 0.25, the result is 0.75 and x = -100 + 150 = 50.
            float normalizedScale = 1 - m_Controller.normalizedScale;
            if (m_ScaleLabel)
                m_ScaleLabel.text = string.Format("{0:#.##} => {1:#.##}", m_Controller.scale, normalizedScale);
            indicatorPos.x = indicatorWidth * -0.5f + indicatorWidth * normalizedScale;
            m_ScaleIndicator.anchoredPosition = indicatorPos;

            // camera view
            Vector3 hmdPos = hmd.position;
            m_ViewCamera.transform.position = hmdPos;
            m_ViewCamera.transform.LookAt(m_ViewRect);
            m_ViewCamera.stereoTargetEye = StereoTargetEyeMask.None;
            // Twice the arctangent of the rect's world width over its distance from the head,
            // converted from radians to degrees; a width of 1 at distance 1 gives 2 × 45 = 90
            // degrees.
            m_ViewCamera.fieldOfView = 57.29578f * 2f * Mathf.Atan(m_ViewRect.rect.width * m_ViewRect.lossyScale.x / (m_ViewRect.position - hmdPos).magnitude);
        }
    }
}
