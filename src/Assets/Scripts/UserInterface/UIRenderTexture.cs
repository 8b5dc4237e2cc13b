/*
 * Keeps a render texture matching the on-screen size of a RawImage and the pipeline's MSAA sample
 * count, renders a camera into it and shows it through that image. The component receives late
 * updates only while enabled, and each one rebuilds the texture when the size or sample count no
 * longer match. The old texture is released before its replacement is created. The image and
 * camera stay hidden until a texture exists.
 */
using UnityEngine;
using UpdateDispatching;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace Lorbetor 
{
    public class UIRenderTexture : MonoBehaviour, ILateUpdateHandler
    {
        [SerializeField] UnityEngine.UI.RawImage m_RawImage = null;
        [SerializeField] Camera m_LayerCamera = null;
        
        RenderTexture m_RenderTexture = null;
        UniversalRenderPipelineAsset m_RenderPipelineAsset = null;

        private void OnEnable() 
        {
            UpdateContract.RegisterLateUpdate(this);
            // Image and camera are shown only if a texture was built earlier; otherwise the first
            // late update that creates one turns them on.
            m_RawImage.enabled = m_LayerCamera.enabled = m_RenderTexture != null;
            m_RenderPipelineAsset = GraphicsSettings.renderPipelineAsset as UniversalRenderPipelineAsset;
        }

        private void OnDisable() 
        {
            UpdateContract.DeregisterLateUpdate(this);
        }

        private void OnDestroy()
        {
            ReleaseRenderTexture();
        }

        private void ReleaseRenderTexture()
        {
            if (m_RenderTexture != null)
            {
                m_RenderTexture.Release();
                Destroy(m_RenderTexture);
            }
        }

        public void OnLateUpdate() 
        {
            var rect = m_RawImage.rectTransform.rect;
            // The cast truncates, so a 200.7 × 99.9 rect gives a 200 × 99 texture.
            var newSize = new Vector2Int((int)rect.width, (int)rect.height);

            // A zero width or height skips rebuilding and keeps any existing texture.
            if (newSize.x != 0 && newSize.y != 0)
            {
                // A change in the pipeline's MSAA setting, for example 4x to 2x, also forces a
                // rebuild.
                if (m_RenderTexture == null || m_RenderTexture.width != newSize.x || m_RenderTexture.height != newSize.y ||
                    m_RenderPipelineAsset.msaaSampleCount != m_RenderTexture.antiAliasing)
                {
                    var renderTextureDesc = new RenderTextureDescriptor(newSize.x, newSize.y, RenderTextureFormat.ARGB32, 24)
                    {
                        msaaSamples = m_RenderPipelineAsset.msaaSampleCount
                    };

                    ReleaseRenderTexture();
                    m_RenderTexture = new RenderTexture(renderTextureDesc);
                    m_LayerCamera.targetTexture = m_RenderTexture;
                    m_RawImage.texture = m_RenderTexture;

                    m_RawImage.enabled = m_LayerCamera.enabled = true;
                }
            }

            // This runs every frame, even when no rebuild happened, so a 600-pixel-tall camera
            // gets size 300 and one world unit covers one pixel.
            m_LayerCamera.orthographicSize = m_LayerCamera.pixelHeight / 2.0f;
        }
    }
}
