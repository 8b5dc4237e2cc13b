/*
 * Keeps one reusable icon model per string key, parked under a root transform. Checkout lends an
 * icon by moving its model under the caller's parent and marking it checked out. Return and
 * ReturnAll move the model back to the root and clear the mark, so each key is lent to only one
 * caller at a time.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Lorbetor
{
    public class ModelIconCache
    {
        #region Attributes

        private Transform m_Root = null;

        private Dictionary<string, IModelIcon> m_Cache = new Dictionary<string, IModelIcon>();

        #endregion

        public ModelIconCache(Transform inRoot)
        {
            m_Root = inRoot;
        }

        public void Cache(string inKey, IModelIcon inIcon)
        {
            inIcon.model.transform.SetParent(m_Root, false);
            // A second icon cached under the same key replaces the first in the dictionary.
            m_Cache[inKey] = inIcon;
        }

        public IModelIcon Checkout(string inKey, Transform inParent)
        {
            IModelIcon inIcon;
            if (m_Cache.TryGetValue(inKey, out inIcon) && !inIcon.checkedOut)
            {
                inIcon.model.transform.SetParent(inParent, false);
                inIcon.OnCheckOut();

                return inIcon;
            }

            // Null covers both an unknown key and an icon that is already lent out.
            return null;
        }

        public void Return(IModelIcon inIcon)
        {
            if (inIcon.checkedOut)
            {
                inIcon.model.transform.SetParent(m_Root, false);
                inIcon.OnReturn();
            }
        }

        public void ReturnAll()
        {
            foreach (IModelIcon icon in m_Cache.Values)
            {
                icon.model.transform.SetParent(m_Root, false);
                if (icon.checkedOut)
                {
                    icon.OnReturn();
                }
            }
        }
    }
}
