/*
 * Reference-counted flag: each Increment adds a unique handle and each Decrement removes one, the
 * flag is true while any handle is held, and OnStateChange fires on the transitions between none
 * and some.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class SharedFlag
{
    HashSet<uint> handles = new HashSet<uint>();
    uint nextId;
    uint generationStart;

    public event Action<bool> OnStateChange;

    public bool value { get { return handles.Count > 0; } }

    public void Increment(out uint handle)
    {
        handles.Add(nextId);
        if (handles.Count == 1)
        {
            OnStateChange?.Invoke(true);
        }

        handle = nextId++;
    }

    public void Decrement(uint handle)
    {
        // Handles issued before the last Reset are ignored instead of logged as unmatched.
        if (handle < generationStart)
        {
            return;
        }

        if (!handles.Remove(handle))
        {
            Debug.LogError(string.Format("[{0}] Unmatched handle removed. Handle: {1}, currentId: {2}", GetType(), handle, nextId));
            return;
        }

        if (handles.Count == 0)
            OnStateChange?.Invoke(false);
    }

    public void Reset()
    {
        handles.Clear();
        generationStart = nextId;
    }
}
