/*
 * Animates a disco floor by jumping its base texture offset to a random cell of a five-by-five
 * grid. The routine then waits 1f and replaces itself to repeat. Start first gives the renderer
 * its own copy of the material. Entering live mode or OnEnable starts the loop, and leaving live
 * mode stops it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


namespace Lorbetor
{
    public class DiscoFloorOnly : MonoBehaviour
    {

        private BeauCast.Messenger m_Messenger;

        public MeshRenderer discoFloor;

        private Material m_instanceMaterial;

        private BeauRoutine.Routine m_Routine;

        private void Start()
        {
            m_Messenger = BeauCast.Messenger.Require(this);
            m_Messenger.Register( Playspace.Message.LiveModeChanged, new BeauCast.MsgTypedHandler<bool>( OnLiveModeChanged ) );

            // Copying the shared material keeps offset changes from reaching other renderers that
            // use the same material asset.
            m_instanceMaterial = new Material(discoFloor.sharedMaterial);
            discoFloor.sharedMaterial = m_instanceMaterial;
       
        }

        private void OnEnable()
        {
            OnLiveModeChanged(true);
        }

        private void OnLiveModeChanged(bool inLive)
        {
            if (inLive)
            {
                m_Routine.Replace(this, StartFloor());
            }
            else
            {
                StopFloor();
            }
        }

        IEnumerator StartFloor()
        {
            // Steps of 0.2 split the texture into five cells per axis. yPos picks the x offset and
            // xPos the y offset, so yPos 2 and xPos 4 give an offset of (0.4, 0.8).
            float[] offsetArr = new float[5] { 0f, 0.2f, 0.4f, 0.6f, 0.8f };
            int totalOffsetLength = offsetArr.Length;

            int yPos = Random.Range(0, totalOffsetLength);
            int xPos = Random.Range(0, totalOffsetLength);

            discoFloor.sharedMaterial.SetTextureOffset("_BaseMap", new Vector2(offsetArr[yPos], offsetArr[xPos]));

            yield return 1f;

            // Replacing itself keeps the loop running until StopFloor stops m_Routine.
            m_Routine.Replace(this, StartFloor());

        }

        void StopFloor()
        {
            m_Routine.Stop();
        }
    }
}
