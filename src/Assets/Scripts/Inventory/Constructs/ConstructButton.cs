/*
 * Inventory button for a saved construct. Init fetches the construct's robot data asynchronously;
 * once it arrives, the button rewrites that data's transmitter assignments to the transmitter
 * chosen in the surrounding UI and shows a matching transmitter badge and tooltip. Spawn builds a
 * robot from the loaded data and places it so its place part sits at the hand's hover sphere. It
 * then attaches the part to the hand and broadcasts it. TransmitterID.Count means no transmitter
 * is chosen. Interaction listeners are added only after the data has loaded.
 */
using System;
using BeauCast;
using BeauData;
using BeauPools;
using BeauRoutine;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Combinators;

namespace Lorbetor
{
    public class ConstructButton : InventoryButton<ConstructButton, ConstructMetadata>
    {
        static public class Message
        {
            /// <summary>
            /// Carries the place part of each robot that Spawn creates.
            /// </summary>
            static public readonly MsgType<Part> Spawn = MsgType.Declare<Part>("ConstructButton.Spawn").Discard().Immediate();
        }

        [UnityEngine.SerializeField] private Image m_TransmitterBackground = null;
        [UnityEngine.SerializeField] private Image m_TransmitterIcon = null;
        [UnityEngine.SerializeField] private Tooltip m_TransmitterTooltip = null;

        /// <summary>
        /// Count stands for "no transmitter". With it, SyncTransmitterData leaves the robot data
        /// untouched and hides the badge.
        /// </summary>
        private TransmitterID m_TransmitterID = TransmitterID.Count;
        private Hand m_TransmitterTooltipHand = null;

        private RobotData m_Data = null;

        public override IInventoryMetadata metadata
        {
            get { return m_Metadata; }
        }

        public TransmitterID transmitterID
        {
            get { return m_TransmitterID; }
            set
            {
                // Assigning the current value again is skipped, so pushing one ID to many buttons
                // only re-syncs the buttons whose ID actually changed.
                if (m_TransmitterID != value)
                {
                    m_TransmitterID = value;
                    SyncTransmitterData();
                }
            }
        }

        public override void Init(ConstructMetadata inMetadata, PlatformMode inMode, Action<ConstructButton> inOnInteract)
        {
            base.Init(inMetadata, inMode, inOnInteract);

            // Reset so a button given new metadata starts with no transmitter and a hidden badge
            // until transmitterID is set.
            m_TransmitterID = TransmitterID.Count;
            m_TransmitterBackground.gameObject.SetActive(false);
            
            // The callback may run later. Until then m_Data is null, so Spawn returns null and the
            // badge stays hidden. A transmitterID set in the meantime is applied by the
            // SyncTransmitterData call inside the callback.
            inMetadata.GetCachedData((inData) =>
            {
                m_Data = inData;

                SyncTransmitterData();

                // Added only once the data exists, so interactions before loading reach no caller
                // through this button.
                onInteract.AddListener(() => { inOnInteract((ConstructButton) this); });
            });

            // Records which hand opened the transmitter tooltip, so the close handler can compare
            // it with the main tooltip's hand.
            m_TransmitterTooltip.onWillOpen += () => { m_TransmitterTooltipHand = m_TransmitterTooltip.Hand; };
            // Returns true only when the hand that opened the transmitter tooltip is also the main
            // tooltip's hand. In that case a deferred call compares the hands again: if they still
            // match, that hand hovers the main tooltip again; otherwise the transmitter tooltip is
            // closed on that hand's tooltip UI.
            m_TransmitterTooltip.RegisterOnWillCloseDelegate(() =>
            {
                if (m_TransmitterTooltipHand == tooltip.Hand)
                {
                    // Deferred through a routine, so the hand comparison is repeated when the call
                    // actually runs, because the hands can differ by then.
                    Routine.StartCall(() =>
                    {
                        if (m_TransmitterTooltipHand == tooltip.Hand)
                        {
                            tooltip.ForceBeginHover(m_TransmitterTooltipHand);
                        }
                        else
                        {
                            m_TransmitterTooltipHand.tooltipUI.Close(m_TransmitterTooltip);
                        }
                    });
                    return true;
                }

                return false;
            });
        }

        public override Part Spawn(Hand inHand)
        {
            // Needs both loaded data and a hand; otherwise nothing is spawned and null is
            // returned.
            if (m_Data != null && inHand)
            {
                Robot robot = RobotManager.I.SpawnRobot();

                robot.LoadAsContruct(m_Data, null, true, m_Metadata, m_PlatformMode == PlatformMode.Desktop);

                // In VR the metadata's icon rotation is applied on top of the button's world
                // rotation. On desktop the saved data rotation is used, made relative to the
                // active build zone when one exists.
                Quaternion rotation;
                if (m_PlatformMode == PlatformMode.VR)
                    rotation = Quaternion.Euler(m_Metadata.iconRotation) * transform.rotation;
                else
                {
                    BuildZone zone = Playspace.activeBuildZone;
                    rotation = zone != null ? zone.transform.TransformRotation(m_Data.rotation) : m_Data.rotation;
                }

                // Offset of the place part's center from the robot root, in local space multiplied
                // by the root's local scale. Rotating it and subtracting it from the sphere
                // position puts the part center on the sphere. Example: center at local (0,1,0)
                // with scale 2 gives (0,2,0); with identity rotation the root lands 2 units below
                // the sphere.
                Vector3 vec = robot.cachedTransform.InverseTransformPoint(robot.placePart.worldCenter);
                vec.Scale(robot.cachedTransform.localScale);
                robot.transform.SetPositionAndRotation(inHand.hoverSphereTransform.position - rotation * vec, rotation);
                
                
                // The part is attached before the broadcast, so listeners receive a part that is
                // already held.
                robot.placePart.attachThrowable.ForceAttach(inHand);
                    
                Messenger.Root.Broadcast(Message.Spawn, robot.placePart);

                return robot.placePart;
            }

            return null;
        }

        protected override void SetLockStateUI(LockStateData inData)
        {
            // Re-synced on every lock UI change because the badge images depend on whether the
            // construct is locked.
            SyncTransmitterData();
            
            base.SetLockStateUI(inData);
        }

        protected override void OnOpenTooltip(TooltipUI inUI)
        {
            inUI.DisplayConstructMetadata(m_Metadata);
        }

        private void SyncTransmitterData()
        {
            // Changes the loaded robot data in place, so robots spawned later use the chosen
            // transmitter.
            if (m_Data != null && m_TransmitterID != TransmitterID.Count)
            {
                for (int i = 0; i < m_Data.transmitters.Count; i++)
                {
                    TransmitterData transmitter = m_Data.transmitters[i];
                    if (transmitter.id != m_TransmitterID)
                    {
                        transmitter.id = m_TransmitterID;
                        // The changed element is stored back into the list; for a value-type
                        // element, changing only the local copy would leave the list unchanged.
                        m_Data.transmitters[i] = transmitter;
                    }
                }

                for (int i = 0; i < m_Data.parts.Count; i++)
                {
                    IControllableData controllable = null;
                    // A part either wraps a controllable (PartData) or is one itself; parts that
                    // are neither are skipped.
                    if (m_Data.parts[i] is PartData)
                        controllable = ((PartData) m_Data.parts[i]).controllable;
                    else if(m_Data.parts[i] is IControllableData)
                        controllable = (IControllableData) m_Data.parts[i];

                    if (controllable != null)
                    {
                        controllable.RemapTransmitter(m_TransmitterID);
                    }
                }
            }

            // Hidden when no transmitter is chosen, when the data hasn't loaded yet, or when the
            // construct has no transmitters at all.
            if (m_TransmitterID == TransmitterID.Count || m_Data == null || m_Data.transmitters.Count == 0)
            {
                m_TransmitterBackground.gameObject.SetActive(false);
                return;
            }

            m_TransmitterBackground.gameObject.SetActive(true);

            TransmitterResources resources = RobotManager.I.transmitterManager.resources;
            TransmitterMetadata metadata = resources.GetTransmitterMetadata(m_TransmitterID);
            TransmitterCategory category = TransmitterUtil.GetCategoryForID(m_TransmitterID);

            m_TransmitterBackground.color = metadata.mainColor;
            m_TransmitterIcon.sprite = metadata.icon;
            // The badge object stays active, but its images are disabled while the construct is
            // locked.
            m_TransmitterBackground.enabled = lockState != LockState.Locked;
            m_TransmitterIcon.enabled = lockState != LockState.Locked;

            // Left-category IDs get the left-hand texts; every other category gets the right-hand
            // ones.
            if (category == TransmitterCategory.Left)
            {
                m_TransmitterTooltip.title = resources.leftHandConstructTooltipTitle;
                m_TransmitterTooltip.description = resources.leftHandConstructTooltipDesc;
            }
            else
            {
                m_TransmitterTooltip.title = resources.rightHandConstructTooltipTitle;
                m_TransmitterTooltip.description = resources.rightHandConstructTooltipDesc;
            }
        }
    }
}
