/*
 * Shows short text messages as a stack of on-screen items that fade out on their own. Log only
 * buffers a message; a routine started in Awake drains the buffer once per frame, takes a pooled
 * item for each message and queues it as active. Each item reports back through a completion
 * callback, which returns the oldest active item to the pool. The active count is held near a
 * maximum by fading the oldest item early. The pool is built lazily, in Awake or during
 * preloading, whichever runs first.
 */
using UnityEngine;
using System.Collections.Generic;
using Lorbetor;
using BeauUtil.Debugger;
using BeauRoutine;
using BeauPools;
using Combinators;

namespace Lorbetor.PlayerLogInternal
{
    /// <summary>
    /// One message row; it holds a single routine handle, so a new Show or Hide replaces whatever
    /// fade was running.
    /// </summary>
    public class PlayerLogItem : MonoBehaviour
    {
        #region Inspector

        [SerializeField] private TMPro.TMP_Text m_Text = null;
        [SerializeField] private CanvasGroup m_CanvasGroup = null;

        #endregion // Inspector

        private Routine m_Routine;

        #region #

        public void Show(string inMessage, float inShowSeconds, float inFadeSeconds, System.Action inCompleteAction)
        {
            // Alpha is restored first because a pooled item comes back faded to zero from its last
            // use.
            m_CanvasGroup.alpha = 1;
            m_Text.text = inMessage;
            // ExecuteWhileDisabled keeps the routine running while the item's object is inactive,
            // so the completion callback still fires.
            m_Routine.Replace(this, ShowRoutine(inMessage, inShowSeconds, inFadeSeconds, inCompleteAction)).ExecuteWhileDisabled();
        }

        public void Hide(float inSeconds, System.Action inCompleteAction)
        {
            m_Routine.Replace(this, HideRoutine(inSeconds, inCompleteAction)).ExecuteWhileDisabled();
        }

        /// <summary>
        /// Stopping also cancels the pending completion callback, so the caller must free the item
        /// itself.
        /// </summary>
        public void StopRoutine()
        {
            m_Routine.Stop();
        }

        #endregion // #

        private System.Collections.IEnumerator ShowRoutine(string inMessage, float inShowSeconds, float inFadeSeconds, System.Action inCompleteAction)
        {
            // BeauRoutine treats a yielded float as a wait in seconds, so the message stays fully
            // visible for inShowSeconds and then fades over inFadeSeconds before the callback
            // runs.
            yield return inShowSeconds;
            yield return m_CanvasGroup.FadeTo(0, inFadeSeconds);
            inCompleteAction?.Invoke();
        }

        private System.Collections.IEnumerator HideRoutine(float inSeconds, System.Action inCompleteAction)
        {
            yield return m_CanvasGroup.FadeTo(0, inSeconds);
            inCompleteAction?.Invoke();
        }
    }

    class PlayerLogUI : MonoBehaviour, IPreloader
    {
        #region Inspector

        /// <summary>
        /// Also sizes the pool at twice its value and caps the message buffer at one more than it.
        /// </summary>
        [SerializeField] private int m_MaxItems = 5;
        [SerializeField] private float m_ShowDuration = 5;
        [SerializeField] private float m_FadeDuration = 0.5f;
        [SerializeField] private float m_OverflowFadeDuration = 0.01f;
        [SerializeField] private Transform m_ListRoot = null;
        [SerializeField] private Transform m_PoolRoot = null;
        [SerializeField] private PlayerLogItem m_ItemTemplate = null;

        #endregion // Inspector

        private Queue<string> m_MessageBuffer  = new Queue<string>();
        private Queue<PlayerLogItem> m_ActiveItems = new Queue<PlayerLogItem>();
        private PrefabPool<PlayerLogItem> m_ItemPool;

        /// <summary>
        /// Set while enabled and cleared on disable only if it still points here, so disabling one
        /// instance doesn't unset another enabled one.
        /// </summary>
        static internal PlayerLogUI current { get; private set; }

        private void Awake()
        {
            // Deactivating the pool root keeps every spare item parented under it inactive.
            m_PoolRoot.gameObject.SetActive(false);
            EnsurePool();
            Routine.Start(this, ProccessBuffer());
        }

        private void OnEnable()
        {
            current = this;
        }

        private void OnDisable()
        {
            if (current == this)
            {
                current = null;
            }
        }

        private void EnsurePool()
        {
            if (m_ItemPool == null)
            {
                m_ItemPool = new PrefabPool<PlayerLogItem>(m_MaxItems * 2, m_ItemTemplate, m_PoolRoot, null, true, true);
            }
        }

        internal void Log(string inMessage)
        {
            // Only the newest m_MaxItems + 1 messages survive between frames; with m_MaxItems at
            // 5, a seventh queued message pushes out the oldest.
            m_MessageBuffer.Enqueue(inMessage);
            if (m_MessageBuffer.Count > m_MaxItems + 1)
            {
                m_MessageBuffer.Dequeue();
            }
        }

        private System.Collections.IEnumerator ProccessBuffer()
        {
            while (true)
            {
                // Waiting a frame first means every message logged during one frame is shown
                // together on the next.
                yield return null;

                while(m_MessageBuffer.TryDequeue(out var message))
                {
                    var view = m_ItemPool.Alloc(m_ListRoot);
                    view.Show(message, m_ShowDuration, m_FadeDuration, DequeueItem);
                    m_ActiveItems.Enqueue(view);

                    // Each new item can push the active count one over the limit; the oldest item
                    // then gets the short overflow fade instead of waiting out its show time.
                    if (m_ActiveItems.Count > m_MaxItems)
                    {
                        // The loop body runs only when more than one item is over the limit, as
                        // when earlier overflow fades are still running: with max 5 and 7 active,
                        // i is 2, so one item is stopped and freed at once and the next oldest is
                        // faded.
                        for(int i = m_ActiveItems.Count - m_MaxItems, j = 1; j < i; ++j)
                        {
                            m_ActiveItems.Peek().StopRoutine();
                            DequeueItem();
                        }
                        m_ActiveItems.Peek().Hide(m_OverflowFadeDuration, DequeueItem);
                    }
                }
            }
        }

        /// <summary>
        /// Always frees the head of the queue, the oldest active item, whichever item's callback
        /// called it.
        /// </summary>
        private void DequeueItem()
        {
            if (m_ActiveItems.Count > 0)
            {
                var item = m_ActiveItems.Dequeue();
                m_ItemPool.Free(item);
            }
        }

        private void HideAndDequeueItem()
        {
            if (m_ActiveItems.Count > 0)
            {
                var item = m_ActiveItems.Dequeue();
                m_ItemPool.Free(item);
            }
        }

        int IPreloader.preloadPriority => 0;

        BeauRoutine.Future<bool> IPreloader.Preload(MonoBehaviour inHost)
        {
            return BeauRoutine.Future.CreateLinked<bool>(PreloadImpl, inHost);
        }

        private System.Collections.IEnumerator PreloadImpl(Future<bool> inFuture)
        {
            EnsurePool();
            // Prewarms one more item per step and reports progress as a fraction of capacity: with
            // capacity 10, step i = 4 prewarms to 5 items and reports 0.5.
            int cap = m_ItemPool.Capacity;
            yield return Async.For(0, m_ItemPool.Capacity, (i) => {
                int iters = i + 1;
                m_ItemPool.Prewarm(iters);
                inFuture.SetProgress((float)iters / cap);
            });
            inFuture.Complete(true);
        }
    }
}
