/*
 * Logs the sprite renderer's material main texture once at Start.
 */
using UnityEngine;

public class deleteme : MonoBehaviour
{
    void Start()
    {
        print(GetComponent<SpriteRenderer>().material.mainTexture);
    }
}
