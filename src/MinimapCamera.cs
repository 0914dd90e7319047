/*
 * Moves the minimap camera between the main camera's position and a distant point over AnimTime
 * seconds of real time. StartAnim sets the direction and start time. Update interpolates each
 * frame and, once the time has passed, runs the finishing steps. Zooming in ends minimap mode.
 * Zooming out makes the minimap button clickable, opens the legend the first time and shows the
 * grid.
 */
using UnityEngine;

public class MinimapCamera : MonoBehaviour
{
    public bool IsAnimationInProgress
    {
        get { return enableAnim; }
    }

    public float AnimTime = 0.3f;
    bool zoomOut = true;

    bool enableAnim;
    float startTime;
    Vector3 maxPos;

    void Start()
    {
        // A point 18000 units back along the main camera's forward direction from the world
        // origin, taken once at Start.
        maxPos = new Vector3(0f, 0f, 0f) - Camera.main.transform.forward * 18000f;
    }

    void Update()
    {
        if (enableAnim)
        {
            if (zoomOut)
            {
                // Vector3.Lerp clamps the fraction to 1, so late frames sit exactly on the target.
                gameObject.transform.position = Vector3.Lerp(Camera.main.transform.position, maxPos, (SpaceTime.realtimeSinceStartup - startTime) / AnimTime);
            }
            else
            {
                gameObject.transform.position = Vector3.Lerp(maxPos, Camera.main.transform.position, (SpaceTime.realtimeSinceStartup - startTime) / AnimTime);
            }

            // The comparison is strict, so a frame landing exactly on AnimTime does not finish
            // yet.
            if (SpaceTime.realtimeSinceStartup - startTime > AnimTime)
            {
                enableAnim = false;
                if (!zoomOut)
                {
                    FreeSpaceLevel.S.EndDisableMinimap();
                }
                else
                {
                    FreeSpaceModeController.Instance.MiniMapButton.Clickable = true;
                    if (!PlayerContext.S.WasMinimapLegendOpen)
                    {
                        FreeSpaceModeController.Instance.MiniMapLegendButton.Checked = true;
                        PlayerContext.S.WasMinimapLegendOpen = true;
                    }

                    ActionScreenCamera.S.MinimapGrid.SetActiveRecursively(true);
                }

                // It doesn't matter what assigned to DisableUpdates during animation
                // Only at the end should be set correct value
                if (UIArrows.Instance.ArrowsPanel != null)
                    UIArrows.Instance.ArrowsPanel.DisableUpdates = zoomOut;
            } 
        }
    }

    public void StartAnim(bool zoomOut)
    {
        this.zoomOut = zoomOut;
        enableAnim = true;
        gameObject.active = true;
        if (zoomOut)
        {
            gameObject.transform.position = Camera.main.transform.position;
        } 

        startTime = SpaceTime.realtimeSinceStartup;
    }

    public void SkipAnimation()
    {
        if (enableAnim)
        {
            // Backdates the start just past AnimTime and runs Update at once, so the finishing
            // steps happen immediately.
            startTime = SpaceTime.realtimeSinceStartup - AnimTime - 0.001f;
            Update();
        }
    }

    public void StopAnimation()
    {
        // Clears the flag without running any finishing steps.
        enableAnim = false;
    }
}
