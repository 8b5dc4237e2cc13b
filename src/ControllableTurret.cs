/*
 * Fires pooled pellets while a four-way detector reports on. Each shot applies an impulse to the
 * pellet and an equal, opposite impulse to the part's rigid body. A queue holds the live pellets
 * in firing order. Once it reaches the limit, the oldest pellet is reset and returned to the pool
 * before a new one is allocated, and EndPower returns all of them. The firing interval comes from
 * the emit-rate property through the same formula the bubble machine uses.
 */
using System.Collections.Generic;
using Beaudio;
using BeauPools;
using BeauRoutine;
using BeauUtil;
using UnityEngine;

namespace Lorbetor
{
    public class ControllableTurret : ControllableBase
    {
        [SerializeField] private Pellet pelletPrefab;
        [SerializeField] private Transform m_PelletSpawnPoint;

        [SerializeField] private float forceMultiplier = 100f;

        [SerializeField, Tooltip("Time between pellets at max rate")] float m_MinTimeIntevral = (1/3f);
        [SerializeField] float m_MinEmitRate = 1f;
        [SerializeField] float m_MaxEmitRate = 10f;
        
        /// <summary>
        /// Serves both as the pool size and as the cap on live pellets.
        /// </summary>
        [SerializeField] int m_pelletLimit = 10;
        
        private AudioObject m_AudioObject;

        private PrefabPool<Pellet> m_PelletPool = null;
        private FourWaySignalDetector m_SignalDetector = new FourWaySignalDetector(0, 1, 2, 3, 0.1f, 0.25f);
        private Queue<Pellet> m_livePellets = new Queue<Pellet>();

        private Property<float> m_Power;
        private Property<bool> m_StartsOn;
        private Property<float> m_EmiteRate;
        private float m_Timer;
        

        public override ControllableBase.Class type { get { return ControllableBase.Class.Turret; } }

        #region Events

        protected override void EndPower()
        {
            
            // Each live pellet is reset and freed back to the pool; the queue is emptied
            // afterwards.
            foreach (var pellet in m_livePellets)
            {
                pellet.ResetPellet();
                m_PelletPool.Free(pellet);
            }
            m_livePellets.Clear();
        }

        void Awake()
        {
            // The pool is created in Awake with the limit as its size and is prewarmed up front.
            m_PelletPool = new PrefabPool<Pellet>(m_pelletLimit, pelletPrefab, transform, null, true, true);
            Pool.Prewarm(m_PelletPool);

            // Falls back to the turret's own transform, so shots then travel along its forward
            // axis.
            if (m_PelletSpawnPoint == null)
            {
                m_PelletSpawnPoint = transform;
            }
        }

        void ShootPellet()
        {
            // Recycles the oldest pellet first, so the live count never exceeds the limit. With a
            // limit of 10, the 11th shot frees the first pellet.
            if (m_livePellets.Count >= m_pelletLimit)
            {
                var pellet = m_livePellets.Dequeue();
                pellet.ResetPellet();
                m_PelletPool.Free(pellet);
            }
            
            var newPellet = m_PelletPool.Alloc(m_PelletSpawnPoint.position, false);
            m_livePellets.Enqueue(newPellet);
            // Both impulses are forceMultiplier times the power property. Power 0.5 with the
            // default 100 gives 50 forward on the pellet and 50 backward on the part as recoil.
            newPellet.AddForce(m_PelletSpawnPoint.forward * (forceMultiplier * m_Power.Value), ForceMode.Impulse);
            part.currentRigidbody.AddForce(-m_PelletSpawnPoint.forward * (forceMultiplier * m_Power.Value), ForceMode.Impulse);

            AudioEngine.PostEvent(1699891644, m_AudioObject);

            // With the defaults, an emit rate of 4 gives (10 - 3) / 3, about 2.33 seconds until
            // the next shot.
            m_Timer = m_MinTimeIntevral * (m_MaxEmitRate - (m_EmiteRate.Value - m_MinEmitRate));
        }

        protected override void OnInit()
        {
            m_AudioObject = AudioObject.Require(this);
            m_Power = part.properties.Get<float>("power");
            m_StartsOn = part.properties.Get<bool>("startOn");
            m_EmiteRate = part.properties.Get<float>("emitRate");
        }

        protected override float OnPower(float inPower)
        {
            bool on = m_SignalDetector.Detect(signalListener, out float drive);
            if (on && m_Timer <= 0)
            {
                ShootPellet();
            }
            else if (on)
            {
                // The shot fires on the first tick the timer reaches zero or below.
                m_Timer -= Time.deltaTime;
            }
            else
            {
                // Zeroing the timer while off makes the first tick after turning on fire at once.
                m_Timer = 0;
            }
            return m_PowerDraw * drive * Time.fixedDeltaTime;
        }

        protected override void OnShutdown() { }
        protected override void StartPower()
        {
            // Any stored signal entry of 0 or 3 overrides the startOn property.
            bool forwardSignalSent = (m_ActuatorData.signals.FindIndex(s => s.signal == 0 || s.signal == 3) != -1);
            m_SignalDetector.Reset(m_StartsOn.Value && !forwardSignalSent);
            // When the turret starts on, the first shot waits 0.1 seconds. Otherwise the timer
            // starts at zero and the first on tick fires immediately.
            m_Timer = m_StartsOn.Value && !forwardSignalSent ? 0.1f : 0.0f;
        }
        #endregion //Events
    }
}
