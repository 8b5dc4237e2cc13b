/*
 * Draws link lines from one microcontroller part to each peripheral linked to it, plus an optional
 * preview line used while a new port is being assigned. UpdateLinks rebuilds the assigned-link
 * renderers from the robot's port map and reuses renderers by port id through two swapped
 * dictionaries. Start also runs a per-frame routine that stretches the preview line toward a hand.
 * Every renderer is spawned from, and recycled back to, RobotManager. Stop and
 * StopPreviewingAssignment release only the preview line, while RecycleLinks releases the cached
 * assigned lines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BeauRoutine;
using BeauUtil;
using BeauPools;
using Algebraic;
using Lorbetor.Data;
using UnityEngine;

namespace Lorbetor
{
    public class LinkRenderingSession
    {
        private Routine m_TrackingRoutine;
        
        /// <summary>
        /// Only the id is kept, and the part is looked up again through FindPart whenever it is
        /// needed.
        /// </summary>
        private uint m_MicroControllerId;
        private Hand hand;
        private ScriptHubLinkRenderer m_PreviewLink = null;
        public bool previewing
        {
            get { return m_PreviewLink != null; }
        }

        /// <summary>
        /// The renderers shown after the last UpdateLinks, keyed by port id.
        /// </summary>
        private Dictionary<uint, ScriptHubLinkRenderer> m_LinkCache = new Dictionary<uint, ScriptHubLinkRenderer>();
        /// <summary>
        /// Scratch map that is filled during a rebuild and then swapped with m_LinkCache, so no new
        /// dictionary is allocated on each call.
        /// </summary>
        private Dictionary<uint, ScriptHubLinkRenderer> m_TempLinkCache = new Dictionary<uint, ScriptHubLinkRenderer>();

        public LinkRenderingSession(uint microControllerId)
        {
            m_MicroControllerId = microControllerId;
        }
		
        public void Start(Hand hand)
        {
            this.hand = hand;
            // Assigned lines are built before the tracking loop starts. hand must already be set
            // here because the loop reads it on its first frame.
            UpdateLinks();
            // Replace stops any earlier tracking routine, so only one loop drives the preview
            // line.
            m_TrackingRoutine.Replace(UpdateTrackingRoutine());
        }

        public void Stop()
        {
            if (m_PreviewLink)
            {
                Singleton<RobotManager>.I.RecycleLinkRenderer(m_PreviewLink);
                m_PreviewLink = null;
            }
            // hand is cleared only after the routine is stopped, because the loop dereferences it
            // every frame.
            m_TrackingRoutine.Stop();
            hand = null;
        }
		
        private IEnumerator UpdateTrackingRoutine()
        {
            if (!m_PreviewLink)
            {
                m_PreviewLink = Singleton<RobotManager>.I.SpawnLinkRenderer();
            }
            m_PreviewLink.SetAsAssigningState();
            // The microcontroller is looked up once, and the loop keeps using that same part.
            var microcontroller = Singleton<RobotManager>.I.FindPart(m_MicroControllerId);
			
            while (true)
            {
                // Standalone mode casts a ray from the camera toward the hand and ends it at the
                // controller's distance from the camera. For example, if the controller is 4 units
                // from the camera, the endpoint lies 4 units along the camera-to-hand direction.
                if (Platform.mode == PlatformMode.Standalone)
                {
                    Vector3 camPos = PlayerManager.activePlayer.cameraTransform.position;
                    Vector3 ctrlPt = microcontroller.worldCenter;
                    Vector3 handPt = hand.transform.position;
                    float dist = (ctrlPt - camPos).magnitude;
                    Vector3 norm = (handPt - camPos).normalized;
                    Vector3 hitPt = camPos + dist * norm;
                    m_PreviewLink.SetPoint(ctrlPt, hitPt);
                }
                else
                {
                    Vector3 ctrlPt = microcontroller.worldCenter;
                    Vector3 handPt = hand.transform.position;
                    VRHandBase vrHand = hand as VRHandBase;
                    if (vrHand != null)
                    {
                        // A VR hand uses its UI sphere position instead of its transform.
                        handPt = vrHand.UI.spherePosition;
                    }
                    m_PreviewLink.SetPoint(ctrlPt, handPt);
                }
                // Waits one frame. The loop only ends when the routine is stopped.
                yield return null;
            }
        }

        public void UpdateLinks()
        {
            Part microController = Singleton<RobotManager>.I.FindPart(m_MicroControllerId);
            
            // Prefers the current build robot and falls back to the microcontroller's own robot.
            // If no link map exists for the id, nothing changes at all.
            var robot = Singleton<RobotManager>.I.buildRobot ?? microController.robot;
            
            if (robot.TryGetPartLink(m_MicroControllerId, out var portMap))
            {
                var microPos = microController.worldCenter;
                // Holds one renderer per peripheral, together with the port id it is drawn for.
                using (var links = PooledDictionary<uint, (ScriptHubLinkRenderer, uint?)>.Create())
                {
                    foreach (var entry in portMap)
                    {
                        uint portId = entry.Key;
                        uint peripheralId = entry.Value;
                        Part peripheral = Singleton<RobotManager>.I.FindPart(peripheralId);
                        if (peripheral)
                        {
                            // A second port linked to the same peripheral does not get its own
                            // line. Instead, the existing line's port id becomes null. For
                            // example, if ports 1 and 2 both link to peripheral 7, there is one
                            // line, and it is marked with null.
                            if (links.TryGetValue(peripheralId, out var existing))
                            {
                                links[peripheralId] = (existing.Item1, null);
                                continue;
                            }
                            
                            ScriptHubLinkRenderer r;
                            // Removing the renderer from the old cache takes ownership of it.
                            // Whatever stays in m_LinkCache afterwards is no longer used and gets
                            // recycled below.
                            if (m_LinkCache.TryGetValue(portId, out r))
                            {
                                m_LinkCache.Remove(portId);
                            }
                            else
                            {
                                r = Singleton<RobotManager>.I.SpawnLinkRenderer();
                            }
                            
                            m_TempLinkCache[portId] = r;
                            r.SetPoint(microPos, peripheral.worldCenter);
                            links[peripheralId] = (r, portId);
                        }
                    }
                    
                    // States are applied after the loop because a peripheral's port id is only
                    // final once every port has been seen.
                    foreach (var next in links.Values)
                    {
                        var r = next.Item1;
                        var maybePortId = next.Item2;
                        r.SetAsAssignedState(maybePortId);
                    }
                }

                // The leftovers are ports that were unlinked, ports whose peripheral is missing,
                // or extra ports to an already-drawn peripheral.
                foreach (var entry in m_LinkCache)
                {
                    var existing = entry.Value;
                    Singleton<RobotManager>.I.RecycleLinkRenderer(existing);
                }
                m_LinkCache.Clear();
                // After the swap, m_TempLinkCache holds the emptied old dictionary, ready for the
                // next rebuild.
                var swap = m_LinkCache;
                m_LinkCache = m_TempLinkCache;
                m_TempLinkCache = swap;
            }
        }

        /// <summary>
        /// Returns every cached assigned line and the preview line to RobotManager, then empties
        /// the cache.
        /// </summary>
        public void RecycleLinks()
        {
            foreach (var r in m_LinkCache.Values)
            {
                Singleton<RobotManager>.I.RecycleLinkRenderer(r);
            }
            if(m_PreviewLink)
                Singleton<RobotManager>.I.RecycleLinkRenderer(m_PreviewLink);
            m_LinkCache.Clear();
        }

        /// <summary>
        /// Points the preview line from the microcontroller to the target part. The line is created
        /// and set to the assigning state only when none exists yet.
        /// </summary>
        public void PreviewAssignment(Part target)
        {
            var microController = Singleton<RobotManager>.I.FindPart(m_MicroControllerId);
            if (!microController)
            {
                Debug.LogError(string.Format("[{0}] Microcontroller part is missing", GetType()));
                return;
            }
            
            if (!m_PreviewLink)
            {
                m_PreviewLink = Singleton<RobotManager>.I.SpawnLinkRenderer();
                m_PreviewLink.SetAsAssigningState();
            }
            
            m_PreviewLink.SetPoint(microController.worldCenter, target.worldCenter);
        }

        /// <summary>
        /// Releases only the preview line, after which previewing reports false.
        /// </summary>
        public void StopPreviewingAssignment()
        {
            if (m_PreviewLink)
            {
                Singleton<RobotManager>.I.RecycleLinkRenderer(m_PreviewLink);
                m_PreviewLink = null;
            }
        }
    }
}
