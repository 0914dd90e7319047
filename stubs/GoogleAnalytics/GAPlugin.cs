// Stands in for the Google Analytics plug-in that SocialStats calls: nothing is recorded.
public static class GAPlugin
{
    public static void Start(string trackingId)
    {
    }

    public static void Stop()
    {
    }

    public static void SessionStart()
    {
    }

    public static void SessionEnd()
    {
    }

    public static void LogEvent(string category, string action, string label, int value = 0)
    {
    }
}
