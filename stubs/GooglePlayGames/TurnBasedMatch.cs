// Stands in for the Google Play Games plug-in's TurnBasedMatch, which MatchDelegate
// (src/GooglePlayGames/BasicApi/Multiplayer) carries. None is played on this platform.
namespace GooglePlayGames.BasicApi.Multiplayer
{
    public class TurnBasedMatch
    {
    }
}
