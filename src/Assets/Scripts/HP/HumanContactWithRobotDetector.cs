/*
 * Tracks how recently each of a set of rigidbodies touched a robot, either directly or through
 * other tracked bodies, and reports whether any of them still counts. Awake builds one
 * RobotContactLog per rigidbody, adds collision listeners if needed, and wires every listener to
 * all logs. Arrays are matched by index, so m_Rigidbodies and m_CollisionListeners must be the
 * same length. A live-mode change message resets every log, and OnDestroy removes the logs from
 * the shared registry.
 */
using System.Linq;
using UnityEngine;
using BeauUtil;
using UnityEngine.Events;
using Lorbetor.ContactTracing;
namespace Lorbetor.Humans
{
    public class HumanContactWithRobotDetector : MonoBehaviour
    {
        [SerializeField, HideInInspector] private Rigidbody[] m_Rigidbodies;
        [SerializeField] private CollisionListener[] m_CollisionListeners;
        [SerializeField, HideInInspector] private bool isValid;

        private RobotContactLog[] m_Logs;

        private void Awake()
        {
            // One log per rigidbody, in the same order, so m_Logs[i] belongs to m_Rigidbodies[i].
            m_Logs = m_Rigidbodies
                .Select(_ => new RobotContactLog()).ToArray();
            
            // When isValid is false, listeners are added at runtime, replacing any assigned in the
            // inspector.
            if (!isValid) AddListeners();
            
            for(int i=0; i < m_Rigidbodies.Length; i++)
            {
                // A 0.1 second limit is how long a body stays counted after leaving a robot.
                m_Logs[i].Init(m_Rigidbodies[i], .1f);
                // A collision seen by any listener goes to every log here, not just the colliding
                // body's log, so all of this object's bodies share their contacts.
                m_CollisionListeners[i].onCollisionEnter.AddListener(
                    (a) =>
                    {
                        // Collisions with bodies that have no rigidbody are ignored, since the
                        // logs key everything by rigidbody.
                        if (a.rigidbody)
                        {
                            foreach(var log in m_Logs)
                            {
                                log.OnCollisionEnter(a.rigidbody);
                            }
                        }

                    });

                m_CollisionListeners[i].onCollisionExit.AddListener(
                    (a) =>
                    {
                        if (a.rigidbody)
                        {
                            foreach (var log in m_Logs)
                            {
                                log.OnCollisionExit(a.rigidbody);
                            }
                        }

                    });
            }
            BeauCast.Messenger.Require(this).Register(Playspace.Message.LiveModeChanged, () => 
            {
                foreach(var log in m_Logs)
                {
                    log.Reset();
                }
            });
        }

        private void OnDestroy()
        {
            foreach(var log in m_Logs)
            {
                log.Destroy();
            }
        }

        public bool IsDirty(float extraTime = 0)
        {
            // Negative extraTime counts as a grace period: with extraTime 0.5, a log at -0.3
            // seconds still makes this true.
            return m_Logs.Any(a => a.TimeRemaining() > -extraTime);
        }

        [ContextMenu("Add Listeners")]
        void AddListeners()
        {
            // Puts a new CollisionListener on each rigidbody's GameObject, in the same order as
            // m_Rigidbodies.
            m_CollisionListeners = m_Rigidbodies.Select(a => a.gameObject.AddComponent<CollisionListener>()).ToArray();
        }
    }
}
