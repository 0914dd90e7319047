/*
 * Supplies a current time that is derived from the frame count whenever Time.captureFramerate is
 * positive, so captured runs see a deterministic clock. Now returns the same UTC value.
 */
using System;
using UnityEngine;

internal class DateTimeSubst
{
    public static DateTime UtcNow
    {
        get
        {
            DateTime now = DateTime.UtcNow;
            DateTime dayStart = new DateTime(now.Year, now.Month, now.Day);
            if (Time.captureFramerate <= 0)
                return now;
            // For example, captureFramerate 30 at frame 90 gives three seconds after the current
            // UTC midnight.
            TimeSpan sinceDayStart = TimeSpan.FromSeconds(Time.frameCount * (1f / Time.captureFramerate));
            return dayStart + sinceDayStart;
        }
    }

    public static DateTime Now
    {
        get
        {        
            return UtcNow;
        }
    }
}
