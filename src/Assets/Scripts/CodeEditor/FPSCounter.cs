/*
 * Counts frames and elapsed time, then shows their ratio on a TextMesh about ten times a second.
 */
using UnityEngine;

public class FPSCounter : MonoBehaviour {
    public TextMesh tm;
    float updateRate = 10f;             // 10 updates per second.
 
    private float frameCount = 0;
    private float dt = 0;
    private float fps = 0;
    // Update is called once per frame
    void Update()
    {
        frameCount++;
        dt += Time.deltaTime;
        if (dt > 1f/updateRate) 
        {
            fps = Mathf.RoundToInt((frameCount / dt));
            frameCount = 0;
            // Carries the overshoot past 0.1 s into the next window.
            dt -= 1f/updateRate;
            tm.text = "FPS: " + fps.ToString();
        }
    }
}
