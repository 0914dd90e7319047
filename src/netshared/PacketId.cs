namespace netshared
{
    /// <summary>
    /// Ids start at 1, so 0 names no packet. Every value here is shared between client and server
    /// and must stay fixed, since both sides map these numbers to packet types.
    /// </summary>
    public enum PacketId
    {
        InternalPacket = 1,             // is for internal server needs, cannot be used outside
        EventPacket = 2,                // is for generating events, cannot be used outside now
        NoPacket = 3,                   // not a packet
        /// <summary>
        /// Ids 4 to 10 are held back so entries can be added before FirstUserPacket without moving
        /// any user id.
        /// </summary>
        ReserverPacket1 = 4,
        ReserverPacket2 = 5,
        ReserverPacket3 = 6,
        ReserverPacket4 = 7,
        ReserverPacket5 = 8,
        ReserverPacket6 = 9,
        ReserverPacket7 = 10,           // reserved for internal use

        /// <summary>
        /// A user packet id is any value from 11 up to, but not including, PacketId_last.
        /// </summary>
        FirstUserPacket = 11,           // must be the very first user packet. Set all next user packets right after it

        NotificationPacket = 12,        // is the server's request to the client to display message to the user
        PingPacket = 13,                // is to ping server
        PongPacket = 14,                // is a server's response to PingPacket
        TestPacket = 15,                // test packet
        TestPacketResponse = 16,        // response to a test packet
        LoginPacket = 17,               // is to login
        LogoutPacket = 18,              // is to logout
        GameErrorPacket = 19,           // is to generate error
        SysMessagePacket = 20,          // gives info or error to the client
        LoggedInPacket = 21,            // logged in
        DisconnectPacket = 22,          // gets sent by the server when it needs to disconnect client immediately
        RedirectToServerPacket = 23,    // is to redirect player from the lobby to the server
        ServerNotAvailableYet = 24,     // is to say that the server is not available yet, usually sent upon Login
        BoughtItemsPacket = 25,         // items that player bought successfuly with BuyLotPacket packet or other item purchase
        IncomingMailPackage = 26,       // new mail message(s)
        MailMessagesRequest = 27,       // request a batch of mail messages from the server
        MailMessageReadPacket = 28,     // marks mail message as read
        MailMessageMarkedReadBySeverPacket = 29,
        BuyLotPacket = 30,              // buy a lot from shop. Upon a successful purchase will receive BoughtItemsPacket response

        RouteGameErrorPacket = 31,           // the same as GameErrorPacket but routed to brain
        /// <summary>
        /// EventId also has ObjectUnloaded and ObjectDestroyed, numbered 1 and 2 there. Do not mix
        /// the two enums' numbers.
        /// </summary>
        ObjectUnloaded = 32,
        ObjectDestroyed = 33,

        BigTestPacket = 34,

        UserAdminCommandPacket = 35,         // send user command for admin(
        UserAdminCommandResponsePacket = 36, // response for user admin command

        PvpArenaPlayerRegisterRequest = 37,         // player requests to register in PVP queue
        PvpArenaPlayerUnregisterRequest = 38,       // player requests to unregister from PVP queue
        PvpArenaPlayerBattleFinishedPacket = 39,    // player sends info about battle result
        PvpArenaPlayerDesertRequest = 40,           // player sends that he deserted
        PvpArenaRatingTableUpdate = 41,             // server replicates rating info to other services
        PvpArenaRatingTopRequest = 42,              // player requests rating table top
        PvpArenaPlayerInfoPacket = 43,              // brain returns player pvp info
        PvpArenaPlayerInfoRequest = 44,             // player requests pvp info
        SubscribeToPvpArenaRequest = 45,            // make node serve client_id for pvp arena callbacks
        PvpArenaTournamentTableRequest = 46,        // player request pvp tournament table
        PvpArenaTournamentTableUpdate = 47,         // point-to-point update of current tournament table
        PvpArenaHistBattleEnemyDetailsRequest = 48, // pvp hist enemy details request
        PvpArenaHistBattleEnemyDetailsPacket = 49,  // pvp hist enemy details response
        
        /// <summary>
        /// No member has the value 50; the explicit numbers jump from 49 to 51.
        /// </summary>
        PvpArenaRevangeRequest = 51,                // player request to revange his loss
        PvpArenaAvatarUpdate = 52,                  // player send requst to ours probally auth server to replicate own avat image|| push to other services
        PvpArenaAvatarRequest = 53,                 // cache avat request
        PvpArenaPlayerAvatarPacket = 54,            // ourprobaly auth server sent this | other services response

        ServerLogMessagePacket = 55,
        PvpArenaBattleStartedByClientPacket = 56,   // player is timing forcing push btn start. 
        PvpArenaBattleStateSyncPacket = 57,         // Opponent sends regularly this packet to other player. Based on it's started time
        PvpArenaClientBattleState = 58,             // for back round battle recovery server -> user message

        /// <summary>
        /// Has no explicit value, so it is one past the member before it: 58 + 1 = 59. New packets
        /// must be added above it to keep it last and keep it an upper bound.
        /// </summary>
        PacketId_last
    }
}
