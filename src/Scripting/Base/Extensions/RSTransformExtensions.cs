/*
 * Maps a TransformVector choice to the matching world-space axis of a transform. The opposite
 * directions come from negating forward, up and right. Any value without a case throws an
 * ArgumentException that names the bad input.
 */
using System;
using UnityEngine;

namespace Lorbetor.Scripting
{
    static public class TransformVectorSourceExtensions
    {
        static public Vector3 GetVector(this Transform inTransform, TransformVector inSource)
        {
            switch (inSource)
            {
                case TransformVector.Forward:
                    return inTransform.forward;

                case TransformVector.Back:
                    return -inTransform.forward;

                case TransformVector.Up:
                    return inTransform.up;

                case TransformVector.Down:
                    return -inTransform.up;

                case TransformVector.Left:
                    // Left is the negated right axis, since Transform has no left property.
                    return -inTransform.right;

                case TransformVector.Right:
                    return inTransform.right;

                default:
                    throw new ArgumentException("Unknown transform vector type " + inSource.ToString(), "inSource");
            }
        }
    }
}
