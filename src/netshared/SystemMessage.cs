namespace netshared
{
    /// <summary>
    /// Values run 0 to 15 with no gaps. INTERNAL_ERROR is 0, so an unset field reads as an internal
    /// error.
    /// </summary>
    public enum SystemMessage
    {
        INTERNAL_ERROR                     = 0,     // something went really wrong
        FEATURE_IS_NOT_SUPPORTED_YET       = 1,     // self explanitory
        ALL_SERVERS_ARE_FULLY_LOADED       = 2,     // currently error in case no queue support by the system

        /// <summary>
        /// Codes 3 to 10 are marked for user commands only; keep them out of other replies.
        /// </summary>
        PLAYER_NOT_REGISTERED_IN_PVP       = 3,     // USE FOR USER COMMANDS ONLY
        PLAYER_ALREADY_REGISTERED_IN_PVP   = 4,     // USE FOR USER COMMANDS ONLY
        PLAYER_IN_PVP_BATTLE               = 5,     // USE FOR USER COMMANDS ONLY
        CANNOT_FIND_PVP_LEAGUE             = 6,     // USE FOR USER COMMANDS ONLY
        PLAYER_NOT_IN_PVP_BATTLE           = 7,     // USE FOR USER COMMANDS ONLY

        CHEATER_CANNOT_PLAY_PVP            = 8,     // USE FOR USER COMMANDS ONLY
        PVP_REVANGE_IMPOSSIBLE             = 9,     // USE FOR USER COMMANDS ONLY
        YOU_ARE_PVP_CHEATER                = 10,    // USE FOR USER COMMANDS ONLY

        NOT_SUPPORTED_CLIENT_VERSION       = 11,    // need to update client to new one 
        SERVER_DISCONNECTED                = 12,    // used for signaling the server disconnected from the master manager 
        WRONG_RESPONSE                     = 13,    // wrong response from backend server

        WRONG_USER_NAME_OR_PASS            = 14,    // wrong name or password
        NOT_PLAYER_ALREADY_CONNECTED       = 15     // not authorized by brain 
    }
}
