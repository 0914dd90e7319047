/*
 * Timing values come from the live engine while Recorder is recording, and from the values stored
 * by Recorder.NextFrame otherwise, so replayed code sees the recorded timing.
 */
using Analysis;
using UnityEngine;

public sealed class Time2
{
    public static float deltaTime
    {
        get
        {
            if (Recorder.Recording)
            {
                return Time.deltaTime;
            }
            // Stays zero until NextFrame has read a frame in replay mode.
            return Recorder.DeltaTime;
        }
    }

    public static float realtimeSinceStartup
    {
        get
        {
            if (Recorder.Recording)
            {
                return Time.realtimeSinceStartup;
            }
            return Recorder.RealtimeSinceStartup;
        }
    }

    public static float time
    {
        get
        {
            if (Recorder.Recording)
            {
                return Time.time;
            }
            return Recorder.FrameTime;
        }
    }

    public static float timeScale
    {
        get
        {
            if (Recorder.Recording)
            {
                return Time.timeScale;
            }
            return Recorder.TimeScale;
        }
    }
}
