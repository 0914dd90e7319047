// Stands in for the SponsorPay rewarded-video plug-in that SocialStats and UIGlobal call. There are
// no videos on this platform: nothing is shown and no reward ever arrives.
public class SponsorPayImplPlugin
{
    public static readonly SponsorPayImplPlugin Instance = new SponsorPayImplPlugin();

    /// <summary>
    /// Where the player asked for the video from, kept for the report of a reward.
    /// </summary>
    public static FreeGoldPlace CachedGoldPlace;

    public void Init(string appId, string securityToken, string userId)
    {
    }

    public void ShowVideo()
    {
    }
}
