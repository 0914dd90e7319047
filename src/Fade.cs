/*
 * Draws a black-tinted texture over the main camera's view, with alpha driven by the time since
 * Awake, and survives scene loads until it destroys itself one second later.
 */
using UnityEngine;

public class Fade : MonoBehaviour
{
    public Texture theTexture;

    private float startTime;
    private Rect rectGUI;
    public bool isInverse;

    void Awake()
    {
        DontDestroyOnLoad(this);
        startTime = SpaceTime.time;
        rectGUI = Camera.main.pixelRect;
    }

    void Update()
    {
        if (SpaceTime.time - startTime >= 1.0f)
        {
            Destroy(gameObject);
        }
    }

    void OnGUI()
    {
        float lerpParam;
        // Inverse goes from opaque to clear over one second. Otherwise the overlay is fully opaque
        // after 0.5 s, because Lerp clamps its parameter; at 0.25 s the alphas are 0.75 and 0.5.
        if (isInverse)
        {
            lerpParam = 1.0f + (startTime - SpaceTime.time);
        }
        else
        {
            lerpParam = (SpaceTime.time - startTime) * 2.0f;
        }

        GUI.color = new Color(0, 0, 0, Mathf.Lerp(0, 1, lerpParam));
        GUI.DrawTexture(rectGUI, theTexture);
    }
}
