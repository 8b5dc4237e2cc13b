/*
 * Keeps a start panel floating at the headset position until the user presses start, then fixes
 * that spot and swaps the panel for a tablet. Rig messages set and clear the head transform, and
 * the per-frame update eases the panel toward it. The start click saves the position into static
 * fields, so any instance enabled later, while the platform stays in VR, opens at the saved spot
 * with the tablet already showing. Leaving VR clears the flag, so the next enable starts over.
 * VRUIElementData is a separate serializable snapshot of one hand UI element's local transform,
 * looked up by enum.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BeauCast;
using BeauRoutine;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UpdateDispatching;

namespace Lorbetor
{
    [Serializable]
    public class VRUIElementData : BeauData.ISerializedObject
    {
        public VRUIElement elementId;
        public Vector3 localPosition;
        public Vector3 localEulerAngles;
        public Vector3 localScale;

        /// <summary>
        /// Leaves every field at its default for Serialize to fill.
        /// </summary>
        public VRUIElementData() { }

        public VRUIElementData(VRUIElement elementId, HandUI inUI)
        {
            this.elementId = elementId;
            // t is used without a null check, so an id that GetElementTransform does not map
            // throws here.
            Transform t = GetElementTransform(elementId, inUI);
            VRToolButton vt = GetElementVRToolButton(elementId, inUI);
            this.localPosition = t.localPosition;
            this.localEulerAngles = t.localEulerAngles;
            // For ids backed by a tool button, the scale is BaseScale applied to all three axes
            // rather than the transform's current scale; BaseScale 1.2 records (1.2, 1.2, 1.2).
            this.localScale = vt != null ? new Vector3(vt.BaseScale, vt.BaseScale, vt.BaseScale) : t.localScale;
        }

        /// <summary>
        /// Some ids resolve to a parent or child of the named object rather than the object itself;
        /// unmapped ids give null.
        /// </summary>
        static public Transform GetElementTransform(VRUIElement elementId, HandUI inUI)
        {
            switch (elementId)
            {
                case VRUIElement.Button1:
                    return inUI.button1.transform;
                case VRUIElement.Button2:
                    return inUI.button1.transform;
                case VRUIElement.RadialMenu:
                    return inUI.upButton.transform.parent;
                case VRUIElement.Trigger:
                    return inUI.triggerButton.transform;
                case VRUIElement.Grip:
                    if (Application.isPlaying)
                    {
                        return inUI.gripButton.HandedButton.transform;
                    }
                    else
                    {
                        // Outside play mode, the hand's handedness is copied to the grip button
                        // first, so HandedButton resolves to the side that matches the hand.
                        inUI.gripButton.handedness = inUI.hand.handedness;
                        return inUI.gripButton.HandedButton.transform;
                    }
                case VRUIElement.ControllerModel:
                    VRHand h = inUI.hand as VRHand;
                    // Unity's bool conversion is false for a failed cast and for a destroyed
                    // object, and both fall back to the hand's own transform.
                    if (h)
                    {
                        return h.ControllerModel.transform;
                    }
                    return inUI.hand.transform;
                case VRUIElement.OffsetParent:
                    // Uses the hand's first child, which throws if the hand has no children.
                    return inUI.hand.transform.GetChild(0);
                case VRUIElement.InteractionPoint:
                    return inUI.laserPointer.transform.parent;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Lets the constructor read BaseScale; every id without a tool button returns null, so the
        /// constructor falls back to the transform scale.
        /// </summary>
        static public VRToolButton GetElementVRToolButton(VRUIElement elementId, HandUI inUI)
        {
            switch (elementId)
            {
                case VRUIElement.Button1:
                    return inUI.button1;
                case VRUIElement.Button2:
                    return inUI.button1;
                case VRUIElement.RadialMenu:
                    return null;
                case VRUIElement.Trigger:
                    return inUI.triggerButton;
                case VRUIElement.Grip:
                    return inUI.gripButton.HandedButton;
                case VRUIElement.OffsetParent:
                    return null;
                default:
                    return null;
            }
        }

        public void Serialize(BeauData.Serializer ioSerializer)
        {
            // The string keys identify each field in the serialized data, so renaming one breaks
            // reading data written with the old key.
            ioSerializer.Enum("elementId", ref elementId);
            ioSerializer.Serialize("localPosition", ref localPosition);
            ioSerializer.Serialize("localEulerAngles", ref localEulerAngles);
            ioSerializer.Serialize("localScale", ref localScale);
        }
    }

    public class VRFollowUI : MonoBehaviour, IUpdateHandler
    {
        [SerializeField] private GameObject m_StartUI = null;
        [SerializeField] private Button m_StartButton = null;
        [SerializeField] private GameObject m_Tablet = null;
        [SerializeField] private float m_Speed = 5f;

        private Messenger m_Messenger;
        private Quaternion m_StopRotation;
        private Routine m_StartRoutine;
        private Transform m_Target;
        /// <summary>
        /// Static, so calibration is shared by every instance and survives this object being
        /// disabled or recreated.
        /// </summary>
        private static bool s_Calibrated = false;
        private static Vector3 s_CalibratedPosition;

        /// <summary>
        /// Captured in Awake so each uncalibrated enable can undo the shrink and pop-in that
        /// StartRoutine applied.
        /// </summary>
        private float m_StartUIScale;
        private Vector3 m_UncalibratedTabletPosition;
        private Quaternion m_UncalibratedTabletRotation;

        private void Awake()
        {
            m_StartUIScale = m_StartUI.transform.localScale.x;
            m_UncalibratedTabletPosition = m_Tablet.transform.localPosition;
            m_UncalibratedTabletRotation = m_Tablet.transform.localRotation;

            m_Messenger = Messenger.Require(this)
                .Register<VRPlayer.Rig>(VRPlayer.Message.RigActivated, OnRigActivated)
                .Register<VRPlayer.Rig>(VRPlayer.Message.RigWillDeactivate, OnRigWillDeactivate)
                .Register<PlatformMode>(Platform.Message.ModeWillChange, OnPlatformModeWillChange);

            m_StartButton.onClick.AddListener(OnStartClick);
        }

        private void OnEnable()
        {
            if (s_Calibrated)
            {
                // Calibrated: the panel jumps to the saved spot and the follow update is never
                // registered, so it stays there.
                transform.localPosition = s_CalibratedPosition;
                m_Tablet.SetActive(true);
                m_StartUI.SetActive(false);
            }
            else
            {
                m_StartUI.transform.localScale = new Vector3(m_StartUIScale, m_StartUIScale, m_StartUIScale);
                m_Tablet.transform.localPosition = m_UncalibratedTabletPosition;
                m_Tablet.transform.localRotation = m_UncalibratedTabletRotation;
                m_StartButton.enabled = true;
                m_Tablet.SetActive(false);
                m_StartUI.SetActive(true);
                UpdateContract.RegisterUpdate(this);
            }
        }

        private void OnDisable()
        {
            // Only the uncalibrated path registers the update, and an active start panel marks
            // that path.
            if (m_StartUI.gameObject.activeSelf)
            {
                UpdateContract.DeregisterUpdate(this);
            }
        }

        void IUpdateHandler.OnUpdate()
        {
            // ReferenceEquals bypasses Unity's destroyed-object null overload and only tests for a
            // cleared reference.
            if (!ReferenceEquals(m_Target, null))
            {
                Vector3 curPos = transform.position;
                Vector3 targetPos = m_Target.position;

                // The factor uses unscaled time, so time scale does not affect it. With m_Speed 5
                // at 0.02 s, each frame covers 10% of the remaining gap; Lerp clamps the factor to
                // 1, so a frame longer than 0.2 s snaps the panel onto the target.
                float speed = m_Speed * Time.unscaledDeltaTime;
                curPos.z = Mathf.Lerp(curPos.z, targetPos.z, speed);
                curPos.x = Mathf.Lerp(curPos.x, targetPos.x, speed);
                curPos.y = Mathf.Lerp(curPos.y, targetPos.y, speed);
                transform.position = curPos;
            }
        }

        private void OnRigActivated(VRPlayer.Rig inRig)
        {
            m_Target = inRig.hmdTransform;
            if (!ReferenceEquals(m_Target, null))
            {
                Vector3 targetPosition = m_Target.position;
                Vector3 localPosition = transform.parent.InverseTransformPoint(targetPosition);
                // Snaps to the head when the rig comes up, but never below 0.7 in the parent's
                // space; a head at local y 0.4 puts the panel at y 0.7 with the same x and z.
                if (localPosition.y < 0.7f)
                {
                    localPosition.y = 0.7f;
                    transform.localPosition = localPosition;
                }
                else
                {
                    transform.position = targetPosition;
                }
            }
        }

        private void OnRigWillDeactivate(VRPlayer.Rig inRig)
        {
            m_Target = null;
        }

        private void OnPlatformModeWillChange(PlatformMode inMode)
        {
            if (inMode != PlatformMode.VR)
            {
                // Only the flag is cleared; s_CalibratedPosition is overwritten by the next start
                // click.
                s_Calibrated = false;
            }
        }

        private void OnStartClick()
        {
            // The point the panel has followed to becomes the fixed spot used by later enables.
            s_CalibratedPosition = transform.localPosition;
            s_Calibrated = true;

            m_StartButton.enabled = false;
            // Following stops so the panel stays at the saved spot while the animations play.
            UpdateContract.DeregisterUpdate(this);
            m_StartRoutine.Replace(this, StartRoutine()).SetPhase(RoutinePhase.Update);
        }

        private IEnumerator StartRoutine()
        {
            // Shrinks the start panel to 10% of its current scale over 0.4 s before hiding it.
            yield return m_StartUI.transform.ScaleTo(m_StartUI.transform.localScale.x * 0.1f, 0.4f).ForceOnCancel(true).Ease(Curve.CubeOut);
            m_StartUI.SetActive(false);
            yield return PopInRoutine(m_Tablet, 0f);
        }

        private IEnumerator PopInRoutine(GameObject inObject, float delay)
        {
            yield return delay;

            inObject.SetActive(true);
            // From() runs the tween from 10% of the tablet's current scale up to that scale, so
            // the tablet grows to its normal size with an overshooting ease.
            yield return Routine.Inline(inObject.transform.ScaleTo(inObject.transform.localScale.x * 0.1f, 0.4f).From().ForceOnCancel(true).Ease(Curve.BackOut));
        }
    }
}
