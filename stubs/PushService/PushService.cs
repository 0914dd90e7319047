// Stands in for the push-notification plug-in that WSrvClient calls on pause and resume: there are
// no notifications on this platform, so nothing is scheduled or cleared.
public static class PushService
{
    /// <summary>
    /// Schedules the local notifications, as the game goes to the background.
    /// </summary>
    public static void InitAll()
    {
    }

    /// <summary>
    /// Removes the scheduled notifications, as the game comes back.
    /// </summary>
    public static void ClearAll()
    {
    }
}
