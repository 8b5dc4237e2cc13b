/*
 * Completes when the resize tool reports a size at least as large as the configured width, height
 * and depth. The axes may be in any orientation. It listens for Resized messages and checks each
 * one with static helpers that try all six ways of assigning the target's dimensions to the
 * reported x, y and z.
 */
using Lorbetor;
using Lorbetor.LorbetorCode;
using BeauRoutine;
using BeauUtil;
using UnityEngine;
using UnityEngine.UI;
using BeauCast;
using TMPro;

namespace Lorbetor
{
    public class ResizeToolObjective : TutorialObjective
    {
        [SerializeField] private int m_Width = 5;
        [SerializeField] private int m_Height = 1;
        [SerializeField] private int m_Depth = 5;

        /// <summary>
        /// Each nested test is reached only when the one before it failed, so the method returns
        /// true as soon as any of the six permutations matches exactly. For example, size (1,5,3)
        /// against target 5,1,3 fails the first two tests and matches the third, with h=5, w=1 and
        /// d=3.
        /// </summary>
        static public bool EqualsSize(Vector3Int inSize, int inWidth, int inHeight, int inDepth)
        {
            int _w = inSize.x;
            int _h = inSize.y;
            int _d = inSize.z;

            if (_w != inWidth || _h != inHeight || _d != inDepth)
            {
                if (_w != inWidth || _h != inDepth || _d != inHeight)
                {
                    if (_h != inWidth || _w != inHeight || _d != inDepth)
                    {
                        if (_h != inWidth || _d != inHeight || _w != inDepth)
                        {
                            if (_d != inWidth || _w != inHeight || _h != inDepth)
                            {
                                return _d == inWidth && _h == inHeight && _w == inDepth;
                            }
                        }
                    }
                }
            }
            
            return true;
        }

        /// <summary>
        /// Uses the same permutation order as EqualsSize, but each axis only has to reach its
        /// target. With target 5,1,5 and size (1,5,6), the first two tests fail because w is 1, and
        /// the third passes because 5&gt;=5, 1&gt;=1 and 6&gt;=5.
        /// </summary>
        static public bool GreaterOrEqualsSize(Vector3Int inSize, int inWidth, int inHeight, int inDepth)
        {
            int _w = inSize.x;
            int _h = inSize.y;
            int _d = inSize.z;

            if (_w < inWidth || _h < inHeight || _d < inDepth)
            {
                if (_w < inWidth || _h < inDepth || _d < inHeight)
                {
                    if (_h < inWidth || _w < inHeight || _d < inDepth)
                    {
                        if (_h < inWidth || _d < inHeight || _w < inDepth)
                        {
                            if (_d < inWidth || _w < inHeight || _h < inDepth)
                            {
                                return _d >= inWidth && _h >= inHeight && _w >= inDepth;
                            }
                        }
                    }
                }
            }
            
            return true;
        }

        #region Listening

        protected override void OnStartListening()
        {
            Messenger.Root.Register<ResizeTool.Message.Args>(ResizeTool.Message.Resized, OnResize);
        }

        protected override void OnStopListening()
        {
            if (Messenger.Root != null)
            {
                Messenger.Root.Deregister<ResizeTool.Message.Args>(ResizeTool.Message.Resized, OnResize);
            }
        }

        private void OnResize(ResizeTool.Message.Args inArgs)
        {
            // Any size that covers the target in some orientation completes, including one larger
            // than it.
            if (GreaterOrEqualsSize(inArgs.size, m_Width, m_Height, m_Depth))
            {
                Complete();
            }
        }

        #endregion // Listening
    }
}
