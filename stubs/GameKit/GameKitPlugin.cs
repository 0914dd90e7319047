// Stands in for the GameKit (Game Center) achievements plug-in that SocialStats calls. There is no
// Game Center on this platform: a report never succeeds, so GetResult answers failure (-1; 0 would
// be pending and 1 done).
public static class GameKitPlugin
{
    public static void ResetAchievements()
    {
    }

    public static void ReportAchievements(string achievements)
    {
    }

    public static int GetResult()
    {
        return -1;
    }
}
