/*
 * Abstract base for badge animations: exposes visibility, shows against a target rect, and hides
 * by returning a routine.
 */
using BeauRoutine;
using BeauRoutine.Extensions;
using BeauUtil;
using Cinemachine.Utility;
using UnityEngine;

namespace Lorbetor
{
    public abstract class BadgeAnim : MonoBehaviour
    {
        public abstract bool isVisible { get; }

        public abstract Routine Hide();
        
        public abstract void Show(RectTransform inTarget);
    }
}
