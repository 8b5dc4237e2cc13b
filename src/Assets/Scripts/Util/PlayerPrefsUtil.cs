/*
 * Stores booleans in PlayerPrefs as 1 or 0; a missing key reads as false.
 */
using UnityEngine;

public static class PlayerPrefsUtil
{
    public static void SetBool(string name, bool b)
    {
        PlayerPrefs.SetInt(name, (b ? 1 : 0));
    }

    public static bool GetBool(string name)
    {
        return (PlayerPrefs.GetInt(name) == 1);
    }
}
