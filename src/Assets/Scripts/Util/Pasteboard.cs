/*
 * Clipboard that sends strings to the system copy buffer and holds other objects in a static
 * field, clearing the other store on each Set.
 */
using UnityEngine;

public static class Pasteboard
{
    static private object s_Value;

    static public void Set(object inData)
    {
        if (inData is string)
        {
            GUIUtility.systemCopyBuffer = (string) inData;
            s_Value = null;
        }
        else
        {
            GUIUtility.systemCopyBuffer = string.Empty;
            s_Value = inData;
        }
    }

    static public bool TryGet<T>(out T outData)
    {
        if (typeof(T) == typeof(string))
        {
            outData = (T) (object) GUIUtility.systemCopyBuffer;
            return true;
        }

        // Text copied elsewhere after an object Set makes the buffer non-empty and hides that
        // object.
        if (string.IsNullOrEmpty(GUIUtility.systemCopyBuffer))
        {
            if (s_Value != null && s_Value is T)
            {
                outData = (T) s_Value;
                return true;
            }
        }

        outData = default(T);
        return false;
    }
}
