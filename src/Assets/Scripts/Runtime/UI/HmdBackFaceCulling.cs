/*
 * Shows either a front object or a back object, depending on which side of this transform the VR
 * camera is on, and keeps exactly one of them active. Updates arrive through the update contract
 * only while the component is enabled.
 */
using UnityEngine;
using UpdateDispatching;

namespace Lorbetor {
    public class HmdBackFaceCulling : MonoBehaviour, IUpdateHandler {
        [SerializeField] private GameObject m_Front = null;
        [SerializeField] private GameObject m_Back = null;

        private void Awake() {
            m_Back.SetActive(true);
            m_Front.SetActive(false);
        }

        private void OnEnable() {
            UpdateContract.RegisterUpdate(this);
        }

        private void OnDisable() {
            UpdateContract.DeregisterUpdate(this);
        }

        public void OnUpdate() {
            Transform cam = PlayerManager.vrPlayer?.cameraTransform;
            if (!cam) {
                return;
            }

            Vector3 dir = ((cam.position - transform.position)).normalized;
            // The camera counts as in front when it lies opposite transform.forward, which is when
            // the dot product is at or below zero.
            bool frontFacing = Vector3.Dot(transform.forward, dir) <= 0;

            if (frontFacing && !m_Front.activeSelf) {
                m_Front.SetActive(true);
                m_Back.SetActive(false);
            } else if (!frontFacing && !m_Back.activeSelf) {
                m_Front.SetActive(false);
                m_Back.SetActive(true);
            }
        }

    }
}
