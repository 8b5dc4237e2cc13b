using System;
using System.Diagnostics;
using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif // UNITY_EDITOR

namespace Lorbetor.Scripting
{
  static public class RSUtils
  {

    /// <summary>
    /// Marks the object as dirty so its changes are serialized in the editor.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    static public void MarkDirty(UnityEngine.Object inObject)
    {
#if UNITY_EDITOR
      EditorUtility.SetDirty(inObject);
#endif // UNITY_EDITOR
    }

    /// <summary>
    /// Caches the component reference.
    /// </summary>
    static public T CacheComponentRef<T>(this Component inSource, ref T ioRef) where T : Component
    {
      if (!ioRef)
        ioRef = inSource.GetComponent<T>();

      return ioRef;
    }

    /// <summary>
    /// Caches the component reference.
    /// </summary>
    static public T CacheComponentRef<T>(GameObject inSource, ref T ioRef) where T : Component
    {
      if (!ioRef)
        ioRef = inSource.GetComponent<T>();

      return ioRef;
    }
  }
}
