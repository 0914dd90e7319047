// Stands in for the Google Play Games plug-in's IPlayGamesClient: the platform client that
// PlayGamesClientFactory (src/GooglePlayGames) hands to PlayGamesPlatform. No member is called.
namespace GooglePlayGames.BasicApi
{
    public interface IPlayGamesClient
    {
    }
}
