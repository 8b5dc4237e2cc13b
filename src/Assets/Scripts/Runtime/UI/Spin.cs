/*
 * Rotates this transform about a local axis, with the angle growing by speed per second in
 * degrees. Normally it advances with scaled frame time through the update contract. With
 * m_RunWhilePaused it instead runs a routine started in Awake that measures real time, so it keeps
 * turning when time scale is zero.
 */
using System;
using System.Collections;
using BeauRoutine;
using UnityEngine;
using UpdateDispatching;

namespace Lorbetor {
    public class Spin : MonoBehaviour, IUpdateHandler {
        [SerializeField] private Vector3 m_Axis = Vector3.forward;
        [SerializeField] private float m_Speed = 10 ;
        [SerializeField] private bool m_RunWhilePaused;

        private Routine m_RealTimeRoutine;
        private float m_Angle;
        private Transform m_Transform;

        private void Awake() {
            m_Transform = transform;
            if (m_RunWhilePaused) {
                m_RealTimeRoutine.Replace(this, RealTimeUpdate());
            }
        }

        private void OnEnable() {
            if (!m_RunWhilePaused) {
                UpdateContract.RegisterUpdate(this);
            }
        }

        private void OnDisable() {
            if (!m_RunWhilePaused) {
                UpdateContract.DeregisterUpdate(this);
            }
        }

        public IEnumerator RealTimeUpdate() {
            int fps = Application.targetFrameRate;
            // The step only sets how often the rotation refreshes. The angle grows by the real
            // time measured between refreshes, so 10 degrees per second over 0.5 s adds 5 degrees.
            float stepSize = fps == 0 ? 0 : 1f / fps;
            while (true) {
                float prevTime = Time.realtimeSinceStartup; 
                yield return Routine.WaitRealSeconds(stepSize);
                m_Angle += m_Speed * (Time.realtimeSinceStartup - prevTime);
                m_Transform.localRotation = Quaternion.AngleAxis(m_Angle, m_Axis);
            }
        }

        public void OnUpdate() {
            m_Angle += m_Speed * Time.deltaTime;
            m_Transform.localRotation = Quaternion.AngleAxis(m_Angle, m_Axis);
        }
    }
}
