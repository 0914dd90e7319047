// Stands in for the Tapjoy offer-wall plug-in that SocialStats, PlayerContext and BonusWindow call.
// There is no offer wall on this platform: nothing is shown and no gift ever arrives.
public class TapjoyImplPlugin
{
    public static readonly TapjoyImplPlugin Instance = new TapjoyImplPlugin();

    /// <summary>
    /// Where the player opened the offer wall from, kept for the report of a reward.
    /// </summary>
    public static FreeGoldPlace CachedGoldPlace;

    public void Init(string appId, string secretKey)
    {
    }

    public void ShowOffers()
    {
    }

    public void FetchGifts()
    {
    }
}
