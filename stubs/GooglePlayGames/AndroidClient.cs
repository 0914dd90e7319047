// Stands in for the Google Play Games plug-in's Android client. There are no Google Play services on
// this platform, so nobody signs in through it.
namespace GooglePlayGames.Android
{
    public class AndroidClient : GooglePlayGames.BasicApi.IPlayGamesClient
    {
    }
}
