namespace GooglePlayGames.BasicApi
{
    using GooglePlayGames.BasicApi.Multiplayer;

    /// <summary>
    /// A delegate called to notify the client about an incoming
    /// invitation. If <c>shouldAutoAccept</c> is true, the invitation should
    /// be accepted immediately.
    /// </summary>
    public delegate void InvitationReceivedDelegate(Invitation invitation, bool shouldAutoAccept);
}
