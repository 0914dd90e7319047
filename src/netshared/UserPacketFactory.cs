/*
 * Turns a numeric packet id into a new, empty UserPacket of the matching class, to be filled by
 * deserialization. Each case calls a parameterless constructor, so every listed type must keep
 * one. Ids without a case end in UnknownPacketException, among them ping, pong, login and logout.
 * A new user packet type therefore needs both a PacketId value and a case in this switch before it
 * can be created here.
 */
namespace netshared
{
    public class UserPacketFactory : IFactory<UserPacket>
    {
        // for de-serialization
        public UserPacketFactory()
        {
        }

        /// <summary>
        /// Create keeps no state between calls, so this one shared object can serve every caller.
        /// </summary>
        public static readonly UserPacketFactory INSTANCE = new UserPacketFactory();

        public UserPacket Create(ushort id)
        {
            // The ushort is cast straight to PacketId, so every value reaches the switch, and any
            // value with no case falls to default.
            switch ((PacketId) id)
            {
                // Each case builds a new object, so callers never receive a shared instance such
                // as DisconnectPacket.Instance.
                case PacketId.NotificationPacket:
                    return new NotificationPacket();
                case PacketId.GameErrorPacket:
                    return new GameErrorPacket();
                case PacketId.IncomingMailPackage:
                    return new IncomingMailPackage();
                case PacketId.LoggedInPacket:
                    return new LoggedInPacket();
                case PacketId.DisconnectPacket:
                    return new DisconnectPacket();
                case PacketId.MailMessagesRequest:
                    return new MailMessagesRequest();
                case PacketId.MailMessageReadPacket:
                    return new MailMessageReadPacket();
                case PacketId.MailMessageMarkedReadBySeverPacket:
                    return new MailMessageMarkedReadBySeverPacket();
                case PacketId.RedirectToServerPacket:
                    return new RedirectToServerPacket();
                // The id, not the class name, selects the case, so classes without the Packet
                // suffix are created the same way.
                case PacketId.ServerNotAvailableYet:
                    return new ServerNotAvailableYet();
                case PacketId.SysMessagePacket:
                    return new SysMessagePacket();
                case PacketId.TestPacket:
                    return new TestPacket();
                case PacketId.PvpArenaPlayerRegisterRequest:
                    return new PvpArenaPlayerRegisterRequest();
                case PacketId.PvpArenaPlayerUnregisterRequest:
                    return new PvpArenaPlayerUnregisterRequest();
                case PacketId.PvpArenaPlayerBattleFinishedPacket:
                    return new PvpArenaPlayerBattleFinishedPacket();
                case PacketId.PvpArenaPlayerDesertRequest:
                    return new PvpArenaPlayerDesertRequest();
                case PacketId.PvpArenaRatingTableUpdate:
                    return new PvpArenaRatingTableUpdate();
                case PacketId.PvpArenaRatingTopRequest:
                    return new PvpArenaRatingTopRequest();
                case PacketId.PvpArenaPlayerInfoRequest:
                    return new PvpArenaPlayerInfoRequest();
                case PacketId.PvpArenaPlayerInfoPacket:
                    return new PvpArenaPlayerInfoPacket();
                case PacketId.PvpArenaTournamentTableRequest:
                    return new PvpArenaTournamentTableRequest();
                case PacketId.PvpArenaTournamentTableUpdate:
                    return new PvpArenaTournamentTableUpdate();
                case PacketId.PvpArenaHistBattleEnemyDetailsRequest:
                    return new PvpArenaHistBattleEnemyDetailsRequest();
                case PacketId.PvpArenaHistBattleEnemyDetailsPacket:
                    return new PvpArenaHistBattleEnemyDetailsPacket();
                case PacketId.PvpArenaRevangeRequest:
                    return new PvpArenaRevangeRequest();
                case PacketId.PvpArenaAvatarUpdate:
                    return new PvpArenaAvatarUpdate();
                case PacketId.PvpArenaAvatarRequest:
                    return new PvpArenaAvatarRequest();
                case PacketId.PvpArenaPlayerAvatarPacket:
                    return new PvpArenaPlayerAvatarPacket();
                case PacketId.PvpArenaBattleStartedByClientPacket:
                    return new PvpArenaBattleStartedByClientPacket();
                case PacketId.PvpArenaBattleStateSyncPacket:
                    return new PvpArenaBattleStateSyncPacket();
                case PacketId.SubscribeToPvpArenaRequest:
                    return new SubscribeToPvpArenaRequest();
                case PacketId.UserAdminCommandPacket:
                    return new UserAdminCommandPacket();
                case PacketId.UserAdminCommandResponsePacket:
                    return new UserAdminCommandResponsePacket();
                case PacketId.ServerLogMessagePacket:
                    return new ServerLogMessagePacket();

                // Also reached by defined ids that have no case, such as LoginPacket or
                // LogoutPacket. The thrown message names the id and this factory.
                default:
                    throw new UnknownPacketException(id, "UserPacketFactory");
            }
        }
    }
}
