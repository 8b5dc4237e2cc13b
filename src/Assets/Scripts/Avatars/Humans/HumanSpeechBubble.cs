/*
 * Shows a Human's speech bubble as either text or a sprite, timed by a prioritised stack of
 * animations. Requests for text, sprites or suppression each push an animation at a given
 * priority, and the stack plays whichever one is currently winning. When nothing is requested, a
 * lowest-priority default keeps the bubble scaled shut. Initialisation can happen in Awake or
 * lazily on the first public call, so other components may use the bubble before it has woken.
 * Leaving live mode clears every request and snaps the bubble closed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Algebraic;
using BeauCast;
using BeauRoutine;
using BeauRoutine.Extensions;
using BeauUtil;
using static Lorbetor.Playspace;
using Lorbetor.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor.Humans {
    /// <summary>
    /// Unity component used for displaying a Human's speech bubble
    /// </summary>
    public class HumanSpeechBubble : MonoBehaviour {

        public enum SpeechKind {
            None,
            Text,
            Sprite
        }

        /// <summary>
        /// Holds one kind of bubble content: Text keeps a string, Sprite keeps a Sprite, and None
        /// keeps nothing. The kind tells Activate how to cast the stored value.
        /// </summary>
        public struct SpeechState {
            private SpeechKind m_Kind;
            private object m_Value;

            public SpeechKind kind {
                get { return m_Kind; }
            }

            static public SpeechState Text(string text) {
                return new SpeechState() {
                    m_Kind = SpeechKind.Text,
                    m_Value = text
                };
            }

            static public SpeechState Sprite(Sprite sprite) {
                return new SpeechState() {
                    m_Kind = SpeechKind.Sprite,
                    m_Value = sprite
                };
            }

            static public SpeechState None() {
                return new SpeechState() {
                    m_Kind = SpeechKind.None
                };
            }

            /// <summary>
            /// Shows at most one of the two UI objects. None hides both, and each other kind fills
            /// in its own object and hides the other one.
            /// </summary>
            public void Activate(Text textObject, Image imageObject) {
                switch (m_Kind) {
                    case SpeechKind.None:
                        imageObject.gameObject.SetActive(false);
                        textObject.gameObject.SetActive(false);
                        break;
                    case SpeechKind.Text:
                        textObject.text = (string)m_Value;
                        imageObject.gameObject.SetActive(false);
                        textObject.gameObject.SetActive(true);
                        break;
                    case SpeechKind.Sprite:
                        imageObject.sprite = (Sprite)m_Value;
                        textObject.gameObject.SetActive(false);
                        imageObject.gameObject.SetActive(true);
                        break;
                }
            }
        }

        private Messenger m_Messenger;
        public float delay = 0.5f;
        public float decay = 2;

        public Text bubbleText;
        public Image bubbleImage;
        public GameObject talkingIcon;
        private AnimationStack<SpeechState> m_State;
        private bool m_Initialized = false;

        /// <summary>
        /// Returns null until Init has created the stack.
        /// </summary>
        public IEnumerable<Tuple<StateArbiter<int>.Key, SpeechState>> states
        {
            get { return m_State?.states; }
        }

        /// <summary>
        /// Init might already have run if another component called a public method before this
        /// Awake.
        /// </summary>
        private void Awake() {
            if (!m_Initialized) {
                Init();
            }
        }

        private void Init() {
            m_Initialized = true;

            m_Messenger = Messenger.Require(this);
            m_Messenger.Register<bool>(Playspace.Message.LiveModeChanged, OnLiveModeChanged);

            // The None state with KeepBubbleClosed is the lowest-priority base, so the bubble
            // closes and stays closed whenever no higher request is active.
            m_State = new AnimationStack<SpeechState>(OnChange, SpeechState.None(), KeepBubbleClosed(), this, StateArbiter.Priority.Lowest);
        }

        /// <summary>
        /// An empty option means there is no state left to show, so the bubble is snapped shut
        /// straight away.
        /// </summary>
        private void OnChange(QuickOption<SpeechState> state) {
            SpeechState speech;
            if (!state.TryGetValue(out speech)) {
                Stop();
            }
        }

        public void UpdateSpeechBubble(Sprite inSprite, StateArbiter.Priority inPriority = StateArbiter.Priority.Neutral) {
            if (!m_Initialized) {
                Init();
            }

            SpeechState state = SpeechState.Sprite(inSprite);

            Action unused;
            // The removal handle is thrown away, so this request ends only when its animation
            // finishes or a higher priority replaces it.
            m_State.AddAnimation(state, bubbleOn(state), out unused, inPriority);
        }

        public void UpdateSpeechBubble(string inString, StateArbiter.Priority inPriority = StateArbiter.Priority.Neutral) {
            if (!m_Initialized) {
                Init();
            }

            SpeechState state = SpeechState.Text(inString);

            Action unused;
            m_State.AddAnimation(state, bubbleOn(state), out unused, inPriority);
        }

        /// <summary>
        /// Closes the bubble for as long as this request wins on priority. The caller keeps
        /// outHandle and invokes it to remove the suppression.
        /// </summary>
        public void SuppressSpeech(out Action outHandle, StateArbiter.Priority inPriority) {
            if (!m_Initialized) {
                Init();
            }

            m_State.AddAnimation(SpeechState.None(), KeepBubbleClosed(), out outHandle, inPriority);
        }

        /// <summary>
        /// The bubble starts at zero scale, waits for delay, then eases up. It opens to full size
        /// when there is content. When the text is empty and no sprite is set, it shows the talking
        /// icon at half size instead. After decay it shrinks back to zero.
        /// </summary>
        private IEnumerator bubbleOn(SpeechState state) {
            state.Activate(bubbleText, bubbleImage);

            this.transform.localScale = Vector3.zero;
            yield return delay;

            if (bubbleText.text == "" && bubbleImage.sprite == null) {
                talkingIcon.SetActive(true);
                yield return this.transform.ScaleTo(0.5f, 0.5f).Ease(Curve.BackOut);
            }
            else {
                talkingIcon.SetActive(false);
                yield return this.transform.ScaleTo(1, 0.5f).Ease(Curve.BackOut);
            }
            yield return decay;

            yield return bubbleOff();
        }

        private IEnumerator bubbleOff() {
            yield return this.transform.ScaleTo(0, 0.5f).Ease(Curve.BackIn);
        }

        /// <summary>
        /// Waits forever after closing, so this state never ends by itself and holds the bubble
        /// shut until something replaces it.
        /// </summary>
        private IEnumerator KeepBubbleClosed() {
            yield return bubbleOff();

            yield return Routine.WaitForever();
        }

        private void bubbleOffInstant() {
            this.transform.localScale = Vector3.zero;
        }

        /// <summary>
        /// Turning live mode on needs no action here. Turning it off drops every pending request
        /// and skips the closing animation.
        /// </summary>
        private void OnLiveModeChanged(bool inLive) {
            if (!inLive) {
                m_State.Reset();
                bubbleOffInstant();
            }
        }

        public void Stop() {
            bubbleOffInstant();
        }
    }
}
