/*
 * Inventory button for a single part. In Init and on later lock-state changes, it shows the
 * experimental, resizable, configurable and rods-only tags only while the part is not locked and
 * the metadata or prefab has that trait. Spawn creates a robot at the button, spawns the part into
 * it by hash id, starts placement, attaches the part to the hand and broadcasts it.
 */
using BeauCast;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Lorbetor
{
    public class PartButton : InventoryButton<PartButton, PartMetadata>
    {
        public static class Message
        {
            /// <summary>
            /// Listeners receive the spawned Part, and the message is sent only when Spawn produced
            /// one.
            /// </summary>
            public readonly static MsgType<Part> Spawn = MsgType.Declare<Part>("PartButton.Spawn").Discard().Immediate();
        }

        #region Inspector

        [SerializeField] private GameObject m_ExperimentalTag = null;
        [SerializeField] private GameObject m_ResizableTag = null;
        [SerializeField] private GameObject m_ConfigurableTag = null;
        [SerializeField] private GameObject m_RodsOnlyTag = null;

        [SerializeField] protected Image m_CosmeticLockedIcon = null;

        #endregion

        #region Implementation

        public override IInventoryMetadata metadata
        {
            get { return m_Metadata; }
        }

        public override void Init(PartMetadata inMeta, PlatformMode inMode, Action<PartButton> inOnInteract)
        {
            base.Init(inMeta, inMode, inOnInteract);

            if (m_ExperimentalTag)
                m_ExperimentalTag.SetActive(lockState != LockState.Locked && m_Metadata.isExperimental);

            if (m_ResizableTag)
                m_ResizableTag.SetActive(lockState != LockState.Locked && m_Metadata.isResizable);

            if (m_ConfigurableTag)
                m_ConfigurableTag.SetActive(lockState != LockState.Locked && m_Metadata.prefab.properties);

            if (m_RodsOnlyTag)
                m_RodsOnlyTag.SetActive(lockState != LockState.Locked && m_Metadata.prefab.onlySnapsToRod);

            // Unlike the tags, the tooltip warning ignores the lock state.
            m_Tooltip.warning = m_Metadata.isExperimental ? "EXPERIMENTAL" : string.Empty;

            // The listener passes this button to the callback that was given to Init.
            onInteract.AddListener(() => inOnInteract(this));
        }

        protected override void SetLockStateUI(LockStateData inData)
        {
            if (m_ExperimentalTag)
                m_ExperimentalTag.SetActive(lockState != LockState.Locked && m_Metadata.isExperimental);

            if (m_ResizableTag)
                m_ResizableTag.SetActive(lockState != LockState.Locked && m_Metadata.isResizable);

            if (m_ConfigurableTag)
                m_ConfigurableTag.SetActive(lockState != LockState.Locked && m_Metadata.prefab.properties);

            if (m_RodsOnlyTag)
                m_RodsOnlyTag.SetActive(lockState != LockState.Locked && m_Metadata.prefab.onlySnapsToRod);

            base.SetLockStateUI(inData);
        }


        public override Part Spawn(Hand inHand)
        {
            if (m_Metadata.prefab && inHand)
            {
                // In Robot mode the part takes the metadata's icon rotation applied on top of the
                // button's rotation. Otherwise it aligns with the active build zone, or uses no
                // rotation when there is no zone.
                Quaternion inRot = (m_PlatformMode == PlatformMode.Robot)
                                    ? Quaternion.Euler(m_Metadata.iconRotation) * transform.rotation
                                    : (Playspace.activeBuildZone != null) 
                                        ? Playspace.activeBuildZone.transform.rotation 
                                        : Quaternion.identity;

                Robot inRobot = RobotManager.I.SpawnRobot();
                inRobot.transform.SetPositionAndRotation(transform.position, inRot);
                Part inPart = inRobot.SpawnPart(m_Metadata.hashId);

                // The second argument is true only in GridOnly mode.
                inRobot.StartPlacing(m_Metadata, m_PlatformMode == PlatformMode.GridOnly);

                if (inPart)
                {
                    inPart.attachThrowable.ForceAttach(inHand);

                    Messenger.Root.Broadcast(PartButton.Message.Spawn, inPart);
                }

                // Returns null when SpawnPart gave no part; the robot is still created and
                // placement still starts.
                return inPart;
            }

            return null;
        }

        protected override void OnOpenTooltip(TooltipUI inUI)
        {
            inUI.DisplayPartMetadata(m_Metadata);
        }

        protected override Image LockImage()
        {
            // Cosmetic parts show their own locked icon instead of the base one.
            if (m_Metadata.isCosmetic)
                return m_CosmeticLockedIcon;

            return base.LockImage();
        }
        #endregion
    }
}
