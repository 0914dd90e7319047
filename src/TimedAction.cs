using UnityEngine;
using System;

internal class TimedAction
{
    public Action Action;
    public float Time;

    public TimedAction(Action action, float time)
    {
        Action = action;
        Time = time;
    }

    public void ExecuteImmediately()
    {
        // MinValue puts the due time before any SpaceTime.time value, so the action compares as
        // already due.
        Time = float.MinValue;
    }

    //Created for executing at current time
    public static TimedAction CreateNow(Action action)
    {
        return new TimedAction(action, SpaceTime.time); // executes immediately
    }
    
    //Created for executing at current time with delay
    public static TimedAction CreateDelayed(Action action, float minDelay, float maxDelay)
    {
        // The due time is the current time plus a random delay between minDelay and maxDelay.
        return new TimedAction(action, SpaceTime.time + UnityEngine.Random.Range(minDelay, maxDelay));
    }
}
