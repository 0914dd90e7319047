// Stands in for the Flurry analytics plug-in that SocialStats calls: nothing is recorded.
public static class FlurryPlugin
{
    public static void Start(string apiKey)
    {
    }

    public static void Stop()
    {
    }

    public static void LogEvent(string eventName)
    {
    }
}
