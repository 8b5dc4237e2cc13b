/*
 * Renders one object into a RenderTexture from a camera that stays off the rest of the time,
 * framing the object so that it fits the view. Render temporarily switches on the highlight pass,
 * sets MSAA to match the target, and turns on the lights. It rotates and moves the object, works
 * out the camera distance from the object's bounds and the field of view, and renders once. It
 * then puts back the object's transform, the lights, MSAA and the highlight flag.
 */
using System;
using UnityEngine;
using Lorbetor.Rendering;
using UnityEngine.Rendering.Universal;
namespace Lorbetor.Preview.Internal
{
    public class PreviewCamera : MonoBehaviour
    {
        [SerializeField] private Camera m_Camera;
        [SerializeField] private CameraHighlight m_Highlight;
        [SerializeField] private Light[] m_Lights;
        public CameraHighlight highlight { get { return m_Highlight; } }

        private void Awake()
        {
            // Camera, highlight and lights start off, so they only act during Render.
            m_Camera.enabled = false;
            m_Highlight.enabled = false;
            foreach (var light in m_Lights)
            {
                light.enabled = false;
            }
        }

        public void Render(GameObject inObject, Func<Transform, Bounds> inBoundFunc, 
            Vector3 inOffest, Quaternion inOffsetRot, float inScale, Quaternion inCamRot, RenderTexture inTarget)
        {
            // If there is no URP asset, MSAA is left alone and this default is never written back.
            int msaa = 1;
            UniversalRenderPipelineAsset urpAsset = UnityEngine.Rendering.GraphicsSettings.renderPipelineAsset as UniversalRenderPipelineAsset;

            // The global highlight pass flag is saved so it can be restored after the render.
            bool highlightEnabled = RenderHighlightObjectsPass.enabled;
            RenderHighlightObjectsPass.enabled = true;
            if (urpAsset != null)
            {
                msaa = urpAsset.msaaSampleCount;
                // The pipeline's MSAA is set to the target's sample count for this one render.
                urpAsset.msaaSampleCount = inTarget.antiAliasing;
            }

            m_Camera.transform.localRotation = inCamRot;
            // The camera starts at this transform's origin, so the bounds are measured from a
            // known position.
            m_Camera.transform.localPosition = Vector3.zero;
            m_Camera.targetTexture = inTarget;

            foreach (var light in m_Lights)
            {
                light.enabled = true;
            }

            // Generate temporary values for position + rotation
            Vector3 originalPosition = inObject.transform.position;
            // The object's position, rotation and scale are all put back after rendering.
            Quaternion originalRotation = inObject.transform.rotation;
            Vector3 originalScale = inObject.transform.localScale;
            // temporarily rotate to the correct direction
            inObject.transform.rotation = inOffsetRot * originalRotation;
            // calc bounds w/in camera "object's" local space
            var bounds = inBoundFunc(m_Camera.transform);
            // move back to starting position
            inObject.transform.position = originalPosition - this.transform.TransformPoint(bounds.center * inScale);

            // next we figure out the distance the camera has to be from the object's centerpoint in order to fit it fully in frame
            // using tangents we can determine the closest side's size at the centerpoint and therefore determine the distance

            // convert to radians, then divide by 2
            float vertFovRad = m_Camera.fieldOfView * Mathf.Deg2Rad * 0.5f;
            // Width over height, used to turn the vertical half-size into a horizontal one.
            float aspect = m_Camera.aspect;
            // "opposite"/"height" at 1 unit away from camera
            float heightAtDist = Mathf.Tan(vertFovRad);
            // "opposite"/"width" at 1 unit away from camera
            float widthAtDist = heightAtDist * aspect;

            // with these values we have a full range "heightAtDist" and "widthAtDist" for 1 unit from camera
            // we need to figure out what a "half" of that would be at a certain "distance" from the camera
            // using the extents on the bounds, we can determine the amount of "heightAtDist" needed to cover the object on the y axis
            // and the amount of "widthAtDist" needed to cover the object on the x axis
            var extents = bounds.extents;
            // With a 60° FOV, tan(30°) is about 0.577, so extents.y 1 needs 1.73 units. With
            // aspect 1.5 the width is 0.866, so extents.x 1 needs 1.15. Max gives 1.73, and
            // extents.z 0.5 makes the distance 2.23.
            float distanceAtHeight = extents.y / heightAtDist;
            float distanceAtWidth = extents.x / widthAtDist;
            // we do max because we want the extents of the x/y to fit in frame, not just their individual "halves"
            // x/y extents space since it's the only relevant distance for fitting
            float xyDist = Mathf.Max(distanceAtHeight, distanceAtWidth);
            // we add in z extent on top of this since we want it all the way back enough to make sure no Z values are clipped
            float distance = xyDist + extents.z;

            // Moves the camera back along inCamRot's view direction, so it faces the object from
            // the computed distance.
            m_Camera.transform.localPosition = inCamRot * new Vector3(0, 0, -distance);

            // move back opposite of the intended render offset so that it's back in the correct relative position for presentation
            inObject.transform.position += inCamRot * inOffest;
            // Scale is applied after the bounds and distance are measured, so the measurements use
            // the unscaled object.
            inObject.transform.localScale = originalScale * inScale;

            m_Highlight.enabled = true;
            // Renders at once. The highlight is on only during this call.
            m_Camera.Render();
            m_Highlight.enabled = false;
            m_Camera.targetTexture = null;

            // Puts the transform back in the reverse order of the changes made above.
            inObject.transform.SetPositionAndRotation(originalPosition, originalRotation);
            inObject.transform.localScale = originalScale;

            foreach(var light in m_Lights)
            {
                light.enabled = false;
            }

            if (urpAsset != null)
            {
                urpAsset.msaaSampleCount = msaa;
            }

            RenderHighlightObjectsPass.enabled = highlightEnabled;
        }
    }
}
