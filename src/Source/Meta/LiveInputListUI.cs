/*
 * Builds a scrolling list of the inputs used by the active transmitters, grouped under one header
 * per transmitter category. Category headers, input rows and action labels come from three prefab
 * pools parented to a hidden pool root. Reload runs on enable and when the active transmitter
 * changes in live mode. It frees every spawned item, then rebuilds from the manager's active
 * transmitters, using static scratch collections to merge actions that share an input code. A
 * one-frame-delayed routine then fits the scroll view to the content. As a preloader it prewarms
 * all three pools and reports progress.
 */
using TMPro;
using UnityEngine;
using BeauPools;
using BeauCast;
using UnityEngine.UI;
using BeauRoutine;
using System;
using BeauUtil;
using System.Collections.Generic;
using System.Collections;

namespace Lorbetor {
    public class LiveInputListUI : MonoBehaviour, IPreloader {
        #region Inspector

        [SerializeField] private TextMeshProUGUI m_ActionItemTemplate = null;
        [SerializeField] private LiveInputItem m_InputItemTemplate = null;
        [SerializeField] private TransmitterCategoryItem m_CategoryItemTemplate = null;

        [SerializeField] private Transform m_PoolRoot = null;

        [SerializeField] private ScrollRect m_ScrollView = null;
        [SerializeField] private RectTransform m_ListRoot = null;

        [SerializeField] private PlatformMode m_PlatformMode = PlatformMode.Desktop;

        #endregion

        // input code, input entry
        private static Dictionary<int, LiveInput> s_TmpInputs = new Dictionary<int, LiveInput>();
        /// <summary>
        /// Shared scratch list, filled and cleared within each category pass, so it is empty
        /// between passes.
        /// </summary>
        private static List<LiveInput> s_TmpSortedInputs = new List<LiveInput>();

        private PrefabPool<LiveInputItem> m_InputPool;
        private PrefabPool<TextMeshProUGUI> m_ActionPool;
        private PrefabPool<TransmitterCategoryItem> m_CategoryPool;

        /// <summary>
        /// Items spawned by the last Reload, so the next Reload can return them to their pools with
        /// FreeAll.
        /// </summary>
        private List<TransmitterCategoryItem> m_CategoryItems = new List<TransmitterCategoryItem>();
        private List<LiveInputItem> m_InputItems = new List<LiveInputItem>();
        private List<TextMeshProUGUI> m_ActionItems = new List<TextMeshProUGUI>();

        private Messenger m_Messenger;
        private TransmitterManager m_Manager;

        /// <summary>
        /// Held so each Reload replaces the pending resize instead of running another alongside it.
        /// </summary>
        private Routine m_ResizeRoutine;

        private void Awake() {
            m_Manager = Singleton<RobotManager>.I.transmitterManager;
            m_Messenger = Messenger.Require(this);
            m_Messenger.Register<Transmitter>(Transmitter.Message.ActiveChanged, OnActiveTransmitterChanged);
            // Unallocated pooled instances sit under this inactive root, so they stay hidden.
            m_PoolRoot.gameObject.SetActive(false);
            EnsurePools();
        }

        private void OnEnable() {
            Reload();
        }

        /// <summary>
        /// Skipped while disabled or outside live mode; OnEnable reloads anyway when the list is
        /// enabled again.
        /// </summary>
        private void OnActiveTransmitterChanged(Transmitter inTransmitter) {
            if (isActiveAndEnabled && Playspace.liveMode) {
                Reload();
            }
        }

        /// <summary>
        /// Creates each pool lazily, so Awake and PreloadImpl can both call it in either order. The
        /// initial sizes are 4, 8 and 16.
        /// </summary>
        private void EnsurePools() {
            if (m_CategoryPool == null) {
                m_CategoryPool = new PrefabPool<TransmitterCategoryItem>(4, m_CategoryItemTemplate, m_PoolRoot, null, true, true);
            }
            if (m_InputPool == null) {
                m_InputPool = new PrefabPool<LiveInputItem>(8, m_InputItemTemplate, m_PoolRoot, null, true, true);
            }
            if (m_ActionPool == null) {
                m_ActionPool = new PrefabPool<TextMeshProUGUI>(16, m_ActionItemTemplate, m_PoolRoot, null, true, true);
            }
        }

        private void Reload() {
            // Action labels are parented under input items, so they are freed first, then inputs,
            // then category headers.
            FreeAll(m_ActionItems, m_ActionPool);
            FreeAll(m_InputItems, m_InputPool);
            FreeAll(m_CategoryItems, m_CategoryPool);

            HotKeyManager hotKeys = Singleton<HotKeyManager>.I;

            var activeTransmitters = m_Manager.activeTransmitters;

            using (var usedCategories = PooledList<TransmitterCategory>.Create()) {
                // gather used transmitter categories
                for (int i = 0; i < activeTransmitters.Count; i++) {
                    TransmitterCategory category = activeTransmitters[i].category;
                    // Contains keeps one entry per category, in order of first appearance among
                    // the active transmitters.
                    if (!usedCategories.Contains(category)) {
                        usedCategories.Add(category);
                    }
                }

                // iterate through used transmitter categories
                for (int catIdx = usedCategories.Count - 1; catIdx >= 0; catIdx--) {
                    TransmitterCategory category = usedCategories[catIdx];
                    bool isHandCategory = TransmitterUtil.IsHandCategory(category);

                    // create category item
                    TransmitterCategoryMetadata categoryMetadata = m_Manager.resources.GetCategoryMetadata(category);
                    TransmitterCategoryItem categoryItem = m_CategoryPool.Alloc(m_ListRoot);
                    categoryItem.SetStyle(categoryMetadata);
                    m_CategoryItems.Add(categoryItem);

                    // Rescans every active transmitter for the current category, and each action
                    // name takes its transmitter's main color.
                    for (int transIdx = 0; transIdx < activeTransmitters.Count; transIdx++) {
                        if (activeTransmitters[transIdx].category == category) {
                            ListProperty<TransmitterAction> actions = activeTransmitters[transIdx].actions;
                            TransmitterMetadata transMeta = activeTransmitters[transIdx].manager.resources.GetTransmitterMetadata(activeTransmitters[transIdx].id);
                            Color nameColor = transMeta.mainColor;

                            for (int actIdx = 0; actIdx < actions.Count; actIdx++) {
                                int inputCode = actions[actIdx].inputCode.Value;

                                LiveInput input;
                                // Keying by input code merges actions that share a code into one
                                // row, even from different transmitters. The row keeps the first
                                // transmitter's ID and hot key. For example, two transmitters both
                                // using code 3 yield one row with two colored names.
                                if (!s_TmpInputs.TryGetValue(inputCode, out input)) {
                                    input = new LiveInput();
                                    input.transmitterID = activeTransmitters[transIdx].id;
                                    input.inputCode = inputCode;
                                    // Only hand categories look up a hot key; other rows keep the
                                    // default value 0 and so show the input-code name.
                                    if (isHandCategory) {
                                        input.hotKey = hotKeys.GetHandTransmitterCode(category, (HandInputCode) inputCode);
                                    }
                                    s_TmpInputs.Add(inputCode, input);
                                }

                                input.names.Add(new ColorNamePair() { name = actions[actIdx].name.Value, color = nameColor });
                            }
                        }
                    }

                    // gather into sortable list
                    s_TmpSortedInputs.AddRange(s_TmpInputs.Values);
                    s_TmpInputs.Clear();

                    // if hand category, sort by order of input
                    if (isHandCategory) {
                        var handMeta = m_Manager.resources.handInputMetadata;
                        // Sorts by each code's index in handMeta. A code not found there gets -1
                        // and sorts ahead of all found codes.
                        s_TmpSortedInputs.Sort((a, b) => Array.FindIndex(handMeta, (m) => (int) m.inputCode == a.inputCode).CompareTo(Array.FindIndex(handMeta, (m) => (int) m.inputCode == b.inputCode)));
                    }

                    for (int listIdx = 0; listIdx < s_TmpSortedInputs.Count; listIdx++) {
                        var input = s_TmpSortedInputs[listIdx];

                        var inputItem = m_InputPool.Alloc(m_ListRoot);
                        m_InputItems.Add(inputItem);

                        // Gamepad mode, or a row without a hot key, shows the input-code name;
                        // otherwise the hot key is shown. Both paths then bind the transmitter and
                        // input code.
                        if (input.hotKey == 0 || m_PlatformMode == PlatformMode.Gamepad) {
                            string bg = m_Manager.resources.GetInputCodeName(input.inputCode, category, m_PlatformMode);
                            inputItem.SetInputName(bg);
                            inputItem.SetTransmitter(input.transmitterID, input.inputCode);
                        } else {
                            inputItem.SetHotKey(input.hotKey);
                            inputItem.SetTransmitter(input.transmitterID, input.inputCode);
                        }

                        for (int nameIdx = 0; nameIdx < input.names.Count; nameIdx++) {
                            // Labels are parented under their row but tracked in m_ActionItems, so
                            // Reload frees them separately.
                            TextMeshProUGUI namePair = m_ActionPool.Alloc(inputItem.transform);
                            m_ActionItems.Add(namePair);
                            ColorNamePair colorNamePair = input.names[nameIdx];
                            namePair.text = colorNamePair.name;
                            namePair.color = colorNamePair.color;
                        }
                    }

                    s_TmpSortedInputs.Clear();
                }
            }

            // Replace stops any resize still pending from an earlier Reload before starting this
            // one.
            m_ResizeRoutine.Replace(this, OnContentDimensionChanged());
        }

        private IEnumerator OnContentDimensionChanged() {
            // Waits a frame before reading m_ListRoot's size, giving layout a chance to update
            // after the rebuild.
            yield return null;
            // resize scroll rect based on available space
            RectTransform rect = (RectTransform) m_ScrollView.transform;
            Vector2 dimensions = rect.sizeDelta;
            // The height is the space from the anchored position to the parent's height, capped at
            // the content height. For example, with a parent 600 high and anchored y 100,
            // available is 500. Content 800 high gives 500, and content 300 high gives 300.
            float availableY = ((RectTransform) rect.parent).rect.height - rect.anchoredPosition.y;
            dimensions.y = Mathf.Min(availableY, m_ListRoot.sizeDelta.y);
            rect.sizeDelta = dimensions;
            // 0 scrolls to the bottom of the range.
            m_ScrollView.verticalNormalizedPosition = 0;
        }

        #region Preloader

        int IPreloader.preloadPriority {
            get { return 0; }
        }

        Future<bool> IPreloader.Preload(MonoBehaviour inHost) {
            // The future is linked to the host, which runs PreloadImpl.
            return Future.CreateLinked<bool>(PreloadImpl, inHost);
        }

        private IEnumerator PreloadImpl(Future<bool> inFuture) {
            EnsurePools();

            int catCap = m_CategoryPool.Capacity;
            int inputCap = m_InputPool.Capacity;

            // A float total, so the progress divisions below don't truncate to integers.
            float totalCap = catCap + inputCap + m_ActionPool.Capacity;

            // Each pool fills in turn, with progress running from the earlier pools' capacities to
            // the total. For example, with capacities 4, 8 and 16 (total 28), progress reads 4/28
            // after headers, 12/28 after inputs and 28/28 at the end.
            yield return Async.For(0, m_CategoryPool.Capacity, (i) => {
                int loadedTest = i + 1;
                m_CategoryPool.Prewarm(loadedTest);
                inFuture.SetProgress(loadedTest / totalCap);
            }, AsyncFlags.HighPriority);

            yield return Async.For(0, m_InputPool.Capacity, (i) => {
                int loadedTest = i + 1;
                m_InputPool.Prewarm(loadedTest);
                inFuture.SetProgress((catCap + loadedTest) / totalCap);
            }, AsyncFlags.HighPriority);

            yield return Async.For(0, m_ActionPool.Capacity, (i) => {
                int loadedTest = i + 1;
                m_ActionPool.Prewarm(loadedTest);
                inFuture.SetProgress((catCap + inputCap + loadedTest) / totalCap);
            }, AsyncFlags.HighPriority);

            inFuture.Complete(true);
        }

        #endregion

        /// <summary>
        /// Returns every item in the list to the given pool and empties the list. Callers must pass
        /// the pool the items came from.
        /// </summary>
        static internal void FreeAll<T>(List<T> inItems, PrefabPool<T> inPool) where T : Component {
            foreach (var item in inItems) {
                inPool.Free(item);
            }

            inItems.Clear();
        }

        /// <summary>
        /// One displayed row: an input code, an optional hot key, the transmitter that first used
        /// the code, and every action name mapped to it.
        /// </summary>
        private sealed class LiveInput {
            public int inputCode;
            public HotKeyCode hotKey;
            public readonly List<ColorNamePair> names = new List<ColorNamePair>();
            public TransmitterID transmitterID;
        }

        private struct ColorNamePair {
            public Color color;
            public string name;
        }
    }
}
