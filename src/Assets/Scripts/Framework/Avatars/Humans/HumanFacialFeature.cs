/*
 * Base class for a face part drawn from a sprite sheet laid out as a grid. It picks a cell by
 * shifting the texture offset through a per-renderer property block. It animates opening and
 * closing by scaling the renderer along Z over a random time.
 */
using System.Collections;
using BeauRoutine;
using Lorbetor.Humans.HumanTypes;
using UnityEngine;

namespace Lorbetor.Humans {
    public class HumanFacialFeature {
        [System.Serializable]
        public struct AnimationData {
            [Header("Size at open and close")]
            public float openScale;
            public float closeScale;
            [Header("Time to open")]
            public float openTimeMin;
            public float openTimeMax;
            [Header("Time to close")]
            public float closeTimeMin;
            public float closeTimeMax;
        }

        private float m_RowSize;
        private float m_ColSize;

        private AnimationData m_AnimData;

        private MeshRenderer m_Renderer;
        private Transform m_RendererTransform;

        private MaterialPropertyBlock propertyBlock;

        public HumanFacialFeature(float inNumberOfRows,float inNumberOfColumns,MeshRenderer inRenderer, AnimationData inAnimationData) {
            // Each cell covers 1/rows of the texture vertically. With 4 rows the size is 0.25, so
            // row 2 starts at an offset of 0.5.
            m_RowSize = 1f / inNumberOfRows;
            m_ColSize = 1f / inNumberOfColumns;

            m_Renderer = inRenderer;
            m_RendererTransform = m_Renderer.transform;

            m_AnimData = inAnimationData;

            propertyBlock = new MaterialPropertyBlock();
        }

        public void SetSprite(int inRow, int inCol) {

            float rowOffset = inRow * m_RowSize;
            float colOffset = inCol * m_ColSize;

            // Reading the existing block first keeps any other per-renderer values. Only
            // _BaseMap_ST changes: tiling stays 1,1, and z,w carry the column and row offsets.
            m_Renderer.GetPropertyBlock(propertyBlock);
            propertyBlock.SetVector("_BaseMap_ST",new Vector4(1f, 1f, colOffset, rowOffset));
            m_Renderer.SetPropertyBlock(propertyBlock);
        }

        public IEnumerator Close(Curve inCurve = Curve.QuadIn) {
      
            float targetScale = m_AnimData.closeScale;
            // Random.Range with float bounds picks a duration between closeTimeMin and
            // closeTimeMax, so every close takes a slightly different time.
            float timeToReach = UnityEngine.Random.Range(m_AnimData.closeTimeMin, m_AnimData.closeTimeMax);

            yield return m_RendererTransform.ScaleTo(targetScale, timeToReach, Axis.Z).Ease(inCurve);
        }

        public IEnumerator Open(Curve inCurve = Curve.QuadOut, bool inbSnapFinish = false) {
            float targetScale = m_AnimData.openScale;
            float timeToReach = UnityEngine.Random.Range(m_AnimData.openTimeMin, m_AnimData.openTimeMax);

            yield return m_RendererTransform.ScaleTo(targetScale, timeToReach, Axis.Z).Ease(inCurve);

            // Snapping sets all three axes to 1, not only Z, and overrides the openScale that was
            // just reached.
            if(inbSnapFinish) m_RendererTransform.localScale = Vector3.one; 

        }

        public void ResetScale() {
            m_RendererTransform.localScale = Vector3.one;
        }
    }
}
