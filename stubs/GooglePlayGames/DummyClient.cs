// Stands in for the Google Play Games plug-in's DummyClient, the client used in the editor: nobody
// signs in through it.
namespace GooglePlayGames.BasicApi
{
    public class DummyClient : IPlayGamesClient
    {
    }
}
