/*
 * Stores a transform's local position and rotation so they can be written back later or blended
 * between two poses. Because the values are local, a pose restores placement relative to the
 * parent, not in world space.
 */
using System;
using UnityEngine;

namespace Lorbetor.Humans
{
    [Serializable]
    public struct TransformPose
    {
        [SerializeField] private Vector3 m_Position;
        [SerializeField] private Quaternion m_Rotation;

        #region Properties

        public Vector3 position => m_Position;
        public Quaternion rotation => m_Rotation;

        #endregion // Properties

        public TransformPose(Transform inTransform)
        {
            m_Position = inTransform.localPosition;
            m_Rotation = inTransform.localRotation;
        }

        public void Apply(Transform inTransform)
        {
            inTransform.localPosition = m_Position;
            inTransform.localRotation = m_Rotation;
        }

        /// <summary>
        /// Position is blended linearly and rotation spherically; with inT 0.5 the result sits
        /// halfway, and Unity clamps inT to 0..1.
        /// </summary>
        public static TransformPose Interpolate(TransformPose inStart, TransformPose inEnd, float inT)
        {
            return new TransformPose
            {
                m_Position = Vector3.Lerp(inStart.m_Position, inEnd.m_Position, inT),
                m_Rotation = Quaternion.Slerp(inStart.m_Rotation, inEnd.m_Rotation, inT)
            };
        }
    }
}
