/*
 * Runs one VR eyedropper pass for a hand. Start opens a transform-based sampling session on the
 * hand's laser pointer, ends the hand's tool and opens the eyedropper UI, and a per-frame routine
 * then feeds sampled colors to the preview. The trigger commits the last sampled color to the
 * picker and button 1 cancels. Both paths go through End, which releases the session, restarts the
 * tool and calls back into the eyedropper's Deactivate.
 */
using System.Collections;
using AdvancedColorPicker;
using Algebraic;
using BeauRoutine;
using Lorbetor.ColorSampling;
using Lorbetor.ColorSampling.Types;
using UnityEngine;

namespace Lorbetor
{
    public class VREyedropperSession
    {
        private VertexColorEyedropper m_Eyedropper = null;
        private ColorPicker m_Picker = null;
        private VRHandBase m_Hand = null;
        private Color cachedColor;

        private QuickOption<SessionHandle> m_SamplingHandle;
        private Routine m_RunRoutine;
        
        public void Start(VertexColorEyedropper inEyedropper, ColorPicker inColorPicker, VRHandBase inHand)
        {
            m_Eyedropper = inEyedropper;
            m_Picker = inColorPicker;
            
            m_Hand = inHand;
            // A hand with Default handedness defers to its other hand when one exists, so sampling
            // and UI follow that hand instead.
            if (inHand.handedness == Handedness.Default && inHand.otherHand != null)
            {
                m_Hand = inHand.otherHand;
            }
            
            if (ColorSamplerJobManager.I.TryGetValue(out var colorManager))
            {
                // Closes any session this object already holds before opening a new one, so a
                // repeated Start does not leave a session open.
                if (m_SamplingHandle.TryGetValue(out var samplingHandle))
                {
                    colorManager.EndSession(samplingHandle);
                }
                    
                var newHandle = colorManager.CreateTransformSession(m_Hand.UI.laserPointer.transform, m_Hand.hoverLayerMask);
                m_SamplingHandle = new QuickOption<SessionHandle>(newHandle);
                    
                // Without a color manager no routine runs, yet the tool is still ended and the UI
                // opened below.
                m_RunRoutine.Replace(SampleVertexAtHandRoutine(colorManager, newHandle));
            }

            m_Hand.UI.tool.End();
            m_Hand.UI.laserPointer.isOn = true;
            m_Hand.UI.EyedropperUI.Open();
        }
        
        private IEnumerator SampleVertexAtHandRoutine(ColorSamplerJobManager colorManager, SessionHandle samplingHandle)
        {
            while (true)
            {
                yield return null;

                if (m_Hand.input.GetTriggerDown())
                {
                    SelectColor();
                }
                else if (m_Hand.input.GetButton1Down())
                {
                    End();
                }
                
                // The preview and cached color change only when the manager has a result.
                // Otherwise the last value stays and is what SelectColor commits.
                if (colorManager.TryGetColorForSession(samplingHandle, out var color))
                {
                    OnColorConfirmed(color);
                }
            }
        }
        
        private void OnColorConfirmed(Color inColor)
        {
            m_Hand.UI.EyedropperUI.ColorPreviewImage.color = inColor;
            cachedColor = inColor;
        }
        
        private void SelectColor()
        {
            m_Picker.CurrentColor = cachedColor;
            End();
        }

        public void End()
        {
            // Stops the loop first, so no further input or color is processed once ending begins.
            m_RunRoutine.Stop();
            
            if (ColorSamplerJobManager.I.TryGetValue(out var colorManager) && m_SamplingHandle.TryGetValue(out var samplingHandle))
            {
                colorManager.EndSession(samplingHandle);
            }

            m_Hand.UI.tool?.Start(m_Hand);
            m_Hand.UI.EyedropperUI.Close();

            m_Eyedropper.Deactivate();
        }
    }
}
