/*
 * Plays a looping glow on a sprite, fading it, tinting it toward pulseColor and scaling it, until
 * StopAnim is called. StopAnim restores the color and scale captured in Start and marks the sprite
 * as opened. The glow starts in Start only while hasBeenOpened is false, so setting that flag
 * beforehand suppresses it.
 */
using System.Collections;
using BeauRoutine;
using UnityEngine;

namespace Lorbetor
{
    public class TabletButtonPulse : MonoBehaviour
    {
        /// <summary>
        /// The glowing pulse of the Gear
        /// If the player has never clicked on the Gear:
        /// play the routine "gear glow"
        /// </summary>
        public bool hasBeenOpened = false;
        private float _speed = 0.6f;
        /// <summary>
        /// Target scale passed to ScaleTo on the X and Y axes.
        /// </summary>
        private float _scale = .25f;
        public Color pulseColor = Color.white;

        private SpriteRenderer _img;

        private Routine _routine;

        private Color _defaultColor;
        private Vector3 _defaultScale;

        private void Start()
        {
            _img = GetComponent<SpriteRenderer>();
            _defaultColor = _img.color;
            _defaultScale = this.transform.localScale;
            if (!hasBeenOpened)
            {
                _routine.Replace(this, StartAnim());
            }
        
        }
        public void StopAnim()
        {
            _routine.Dispose();
            // Restoring after disposal is needed because a stopped tween leaves the sprite partway
            // through a pulse.
            _img.color = _defaultColor;
            this.transform.localScale = _defaultScale;
            hasBeenOpened = true;
        }

        IEnumerator StartAnim()
        {
            // Combine runs the fade, tint and scale tweens together on the same duration and
            // curve, so the three effects stay in phase.
            yield return Routine.Combine(
                _img.FadeTo(0.8f, _speed).Ease(Curve.Smooth).YoyoLoop(false),
                _img.ColorTo(pulseColor, _speed, ColorUpdate.FullColor).Ease(Curve.Smooth).YoyoLoop(false),
                _img.transform.ScaleTo(_scale, _speed, Axis.XY).Ease(Curve.Smooth).YoyoLoop(false)
                );
        }
    }
}
