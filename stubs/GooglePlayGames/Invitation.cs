// Stands in for the Google Play Games plug-in's multiplayer Invitation, which
// InvitationReceivedDelegate (src/GooglePlayGames/BasicApi) carries. None arrives on this platform.
namespace GooglePlayGames.BasicApi.Multiplayer
{
    public class Invitation
    {
    }
}
