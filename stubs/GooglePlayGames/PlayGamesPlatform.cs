// Stands in for the Google Play Games plug-in's PlayGamesPlatform, which SocialStats activates. It
// takes the client that PlayGamesClientFactory gives for the platform; sign-in itself goes through
// the engine's Social, where nobody is signed in.
using GooglePlayGames.BasicApi;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        private static PlayGamesPlatform instance;

        private readonly IPlayGamesClient client;

        private PlayGamesPlatform(IPlayGamesClient client)
        {
            this.client = client;
        }

        public static void Activate()
        {
            if (instance == null)
            {
                instance = new PlayGamesPlatform(PlayGamesClientFactory.GetPlatformPlayGamesClient());
            }
        }
    }
}
