/*
 * Extension methods that search every root GameObject hierarchy of a scene for components of type
 * T, using pooled scratch lists that are released when their using blocks end.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using BeauPools;

namespace UnityEngine.SceneManagement
{
    static public class SceneExt
    {
        static public void FindObjects<T>(this Scene inScene, bool inIncludeInactive, List<T> outObjects)
        {
            // The caller's list is emptied first so it holds only this scene's matches.
            outObjects.Clear();

            using (PooledList<GameObject> roots = PooledList<GameObject>.Create())
            {
                inScene.GetRootGameObjects(roots);
                using (PooledList<T> components = PooledList<T>.Create())
                {
                    foreach(GameObject obj in roots)
                    {
                        // Unity replaces the contents of components on each call, so AddRange
                        // appends just this root's matches.
                        obj.GetComponentsInChildren(inIncludeInactive, components);
                        outObjects.AddRange(components);
                    }
                }
            }
        }

        static public T FindObject<T>(this Scene inScene, bool inIncludeInactive)
        {
            using (PooledList<GameObject> roots = PooledList<GameObject>.Create())
            {
                inScene.GetRootGameObjects(roots);
                foreach(GameObject obj in roots)
                {
                    // Returns from the first root whose hierarchy holds a match; default(T) below
                    // means none was found.
                    T component = obj.GetComponentInChildren<T>(inIncludeInactive);
                    if (component != null)
                        return component;
                }
            }
            return default(T);
        }
    }
}
