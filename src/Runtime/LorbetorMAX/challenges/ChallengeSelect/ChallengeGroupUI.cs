/*
 * Shows a list of inventory groups by drawing InventoryGroupUI items from a shared PrefabPool
 * under this transform. Init runs from Awake or from the first LoadUI, whichever comes first, and
 * records the starting height. LoadUI grows the item list to match the groups and forwards the bit
 * counts to each item. FreeUI returns every item to the pool that the last LoadUI supplied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BeauPools;
using BeauRoutine;
using BeauUtil;
using I2.Loc;
using Lorbetor;
using Lorbetor.GameModes;
using Lorbetor.Progression;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Lorbetor
{
    internal class ChallengeGroupUI: MonoBehaviour
    {
        private RectTransform m_RectTransform;
        private float m_FullHeight;
        private PrefabPool<InventoryGroupUI> m_GroupPool;

        private List<InventoryGroupUI> m_Groups;

        private bool m_Initialized;

        void Awake()
        {
            Init();
        }

        private void Init()
        {
            if (m_Initialized) return;
            // Init can run from both Awake and LoadUI; the flag makes the second call do nothing,
            // so the full height is read only once.
            m_Initialized = true;
            m_RectTransform = (RectTransform)this.transform;
            m_FullHeight = m_RectTransform.sizeDelta.y;
            m_Groups = new List<InventoryGroupUI>();
        } // Init

        public void LoadUI(InventoryGroup[] inUnlockGroups, PrefabPool<InventoryGroupUI> inGroupPool, int inRequiredBits, int staleBits, int currentBits)
        {
            Init();
            m_GroupPool = inGroupPool;

            // Only groups past the current item count get a new pooled item, so loading 5 groups
            // after 3 allocates 2 more.
            var newGroups = inUnlockGroups.Skip(m_Groups.Count);
            foreach (var newGroup in newGroups)
            {
                m_Groups.Add(m_GroupPool?.Alloc(this.transform));
            }

            var groups = inUnlockGroups.Zip(m_Groups, (a, b) => (a, b));
            foreach (var (group, groupUI) in groups)
            {
                groupUI?.LoadUI(group, inRequiredBits, staleBits, currentBits);
            }

            // With no groups the whole object is hidden and the height reset is skipped.
            if (inUnlockGroups.Length == 0)
            {
                gameObject.SetActive(false);
                return;
            }


            SetHeight(m_FullHeight);
        } // LoadUI

        void SetHeight(float height)
        {
            m_RectTransform.sizeDelta = new Vector2(m_RectTransform.sizeDelta.x, height);
        }

        public void FreeUI()
        {
            foreach(var item in m_Groups)
            {
                m_GroupPool.Free(item);
            }
            m_Groups.Clear();
        }
    }
}
