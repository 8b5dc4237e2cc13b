/*
 * Renders previews of objects in a separate scene that is loaded additively, and turns a
 * RenderTexture into PNG bytes. RenderPreview waits for the preview scene to load, finds its
 * PreviewCamera and detaches the object from its parent. It then turns off the main scene's
 * lights, hides part selection, makes the preview scene active and renders. Afterwards it restores
 * the lights and the selection, then makes the main scene active again. A scene-will-load message
 * clears the cached load operation and camera, so the next preview loads and finds them again.
 */
using System;
using System.Collections;
using BeauCast;
using BeauPools;
using BeauRoutine;
using BeauUtil;
using I2.Loc;
using Lorbetor.Preview.Internal;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

namespace Lorbetor.Preview
{
    [ResourcePrefab("Singletons/PreviewRenderer")]
    public class PreviewRenderer : Singleton<PreviewRenderer>
    {
        [SerializeField, ReadOnly] private string m_ScenePath;
        private int m_SceneIndex;
        private PreviewCamera m_PreviewCamera;
        private AsyncOperation m_LoadOperation;
        private Messenger m_Messenger;

        public string scenePath
        {
            get { return m_ScenePath; }
        }

        protected override void Awake()
        {
            base.Awake();
            m_Messenger = Messenger.Require(this);
            m_Messenger.Register(SceneLoader.Message.WillLoad, OnSceneWillLoad);
        }
        /// <summary>
        /// The load is started at most once and cached; later calls just wait for it to finish. If
        /// starting fails, the operation stays null, so the next call tries again.
        /// </summary>
        public IEnumerator LoadScene()
        {
            if (m_LoadOperation == null)
            {
                m_SceneIndex = SceneUtility.GetBuildIndexByScenePath(m_ScenePath);
                m_LoadOperation = SceneManager.LoadSceneAsync(m_ScenePath, LoadSceneMode.Additive);
                if (m_LoadOperation == null)
                {
                    Debug.LogWarning("[PreviewRenderer] Could not create load operations. " + m_ScenePath);
                    yield break;
                }
                m_LoadOperation.allowSceneActivation = true;
            }

            while (m_LoadOperation.isDone == false)
            {
                yield return null;
            }
        }

        public IEnumerator RenderPreview(GameObject inObject, Func<Transform, Bounds> inBoundsFunc, 
            Quaternion inOffsetRotation, Quaternion inCameraRotation, RenderTexture inTarget)
        {
            yield return LoadScene();

            // After loading, the scene is looked up by the same path.
            Scene previewScene = SceneManager.GetSceneByPath(m_ScenePath);

            if (m_PreviewCamera == null)
            {
                // The camera is looked up once and cached until the next scene load clears it.
                m_PreviewCamera = previewScene.FindObject<PreviewCamera>(false);
            }

            if (m_PreviewCamera != null)
            {
                Scene mainScene = SceneManager.GetActiveScene();
                // The object is taken out of its hierarchy and is not put back under a parent
                // here.
                inObject.transform.SetParent(null);

                using (var lights = PooledList<Light>.Create())
                {
                    mainScene.FindObjects(false, lights);
                    // Every main-scene light found is turned off so it does not light the preview.
                    // Each one is turned back on afterwards, whatever its state was before.
                    for (int i = lights.Count - 1; i >= 0; i--)
                    {
                        lights[i].enabled = false;
                    }

                    bool selectedVisible = false;
                    // Part selection visibility is saved and hidden only if a RobotManager exists,
                    // and is restored under the same check.
                    if (RobotManager.Exists)
                    {
                        selectedVisible = RobotManager.I.partSelection.isVisible;
                        RobotManager.I.partSelection.isVisible = false;
                    }

                    // The preview scene is made active for the render, and the main scene is made
                    // active again after it.
                    SceneManager.SetActiveScene(previewScene);
                    // Renders with no extra offset and a scale of 1.
                    m_PreviewCamera.Render(inObject, inBoundsFunc, Vector3.zero, inOffsetRotation, 1, inCameraRotation, inTarget);
                    if (RobotManager.Exists)
                    {
                        RobotManager.I.partSelection.isVisible = selectedVisible;
                    }

                    foreach (Light light in lights)
                    {
                        light.enabled = true;
                    }
                }
                SceneManager.SetActiveScene(mainScene);
            }
            else
            {
                Debug.LogWarning("[PreviewManager] Could not find preview camera in preview scene.");
            }
        }

        private void OnSceneWillLoad()
        {
            // The preview scene is loaded again on the next RenderPreview.
            m_LoadOperation = null;
            m_PreviewCamera = null;
        }
    }

    static public class PreviewUtil
    {
        /// <summary>
        /// Returns at once; the callback runs frames later from a routine.
        /// </summary>
        static public void GetRenderTextureData(RenderTexture inTarget, Action<byte[]> onFillBuffer)
        {
            Routine.Start(GetTextureDataImpl(inTarget, onFillBuffer));
        }

        static private IEnumerator GetTextureDataImpl(RenderTexture inTarget, Action<byte[]> onFillBuffer)
        {
            byte[] data = null;
            // The texture matches the target's size and graphics format, so ReadPixels copies it
            // one to one.
            Texture2D renderedTexture = new Texture2D(inTarget.width, inTarget.height, inTarget.graphicsFormat, UnityEngine.Experimental.Rendering.TextureCreationFlags.None);
            // Waits a frame before reading the target.
            yield return null;
            RenderTexture.active = inTarget;
            // ReadPixels copies from the active RenderTexture, so the target is made active first.
            renderedTexture.ReadPixels(new Rect(0, 0, inTarget.width, inTarget.height), 0, 0);
            yield return null;

            data = renderedTexture.EncodeToPNG();

            // The active target is cleared and the temporary texture destroyed before the callback
            // runs; the callback gets only the PNG bytes.
            RenderTexture.active = null;
            UnityEngine.Object.Destroy(renderedTexture);

            // A null callback is allowed, and the encoded bytes are then dropped.
            if (onFillBuffer != null)
            {
                onFillBuffer(data);
            }
        }
    }
}
