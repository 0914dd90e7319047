// Stand-in for the game's PvP server (the arena): login with a session key, the player's info and the rating and
// tournament tables from the records it keeps, mail, registration answered by pairing the player with another player
// it has seen (else with a ship of the game's data), battle start and finish with the result and award. The
// battle's result comes as mail. Records and registrations are kept in its folder (arena.txt).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using netshared;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public sealed partial class GameServer
{
    TcpListener _arena;
    long _lastBattle, _lastMail;

    public int PvpPort { get { return ((IPEndPoint)_arena.LocalEndpoint).Port; } }

    // What the arena keeps of a player: the record, the last registration (name, level, ship) and the last battles.
    sealed class Fighter
    {
        public PvpArenaPlayerRecord Record;
        public PvpArenaPlayer Player;
        public List<PvpArenaBattleRecord> Battles = new List<PvpArenaBattleRecord>();
        [JsonIgnore] public List<MailMessage> Mail = new List<MailMessage>();
        [JsonIgnore] public long Battle;
        [JsonIgnore] public Fighter Opponent;
        [JsonIgnore] public DateTime Started;
        [JsonIgnore] public byte[] Avatar = new byte[0];
    }

    List<Fighter> _fighters;

    void StartArena()
    {
        var path = Path.Combine(_folder, "arena.txt");
        _fighters = File.Exists(path) ? JsonConvert.DeserializeObject<List<Fighter>>(File.ReadAllText(path)) : new List<Fighter>();
        _lastBattle = _fighters.SelectMany(f => f.Battles).Select(b => b.BattleId).DefaultIfEmpty().Max();
        _arena = new TcpListener(IPAddress.Loopback, 0);
        _arena.Start();
        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    var s = _arena.AcceptSocket();
                    new Thread(() => Session(s)) { IsBackground = true, Name = "game-server pvp" }.Start();
                }
            }
            catch (Exception) { }
        }) { IsBackground = true, Name = "game-server pvp accept" }.Start();
    }

    void StopArena() { _arena.Stop(); }

    void KeepFighters() { File.WriteAllText(Path.Combine(_folder, "arena.txt"), JsonConvert.SerializeObject(_fighters)); }

    void Session(Socket s)
    {
        GameCrypt crypt = null;
        Fighter me = null;
        Action<UserPacket> send = p => { lock (s) Frames.Send(s, crypt, p); };
        try
        {
            while (true)
            {
                PacketHeader h;
                byte[] wire;
                var p = Frames.Read(s, crypt, out h, out wire);
                if (p == null)
                    continue;
                lock (_lock)
                {
                    var login = p as LoginPacket;
                    if (login != null)
                    {
                        me = Login(login);
                        var key = RandomNumberGenerator.GetBytes(8);
                        send(new LoggedInPacket(me.Record.PlayerId, "", Guid.NewGuid().ToString("N"), 0, key));
                        crypt = Frames.Crypt(key);
                        continue;
                    }
                    foreach (var reply in Handle(me, p))
                    {
                        reply.RequestNum = p.RequestNum;
                        send(reply);
                    }
                }
            }
        }
        catch (Exception) { }
        finally { s.Close(); }
    }

    // A player is known by the user id that the HTTP server gave out (the login's stats id).
    Fighter Login(LoginPacket login)
    {
        var id = long.Parse(login.StatsId);
        var me = _fighters.FirstOrDefault(f => f.Record.PlayerId.GetId() == id);
        if (me == null)
        {
            me = new Fighter { Record = new PvpArenaPlayerRecord { PlayerId = new PlayerId(id), StatsId = id } };
            _fighters.Add(me);
        }
        Print("pvp login of user " + id);
        return me;
    }

    static PvpArenaRatingTableEntry Entry(Fighter f) { return new PvpArenaRatingTableEntry { PlayerRecord = f.Record }; }

    static NotificationPacket Event(EventPacket ev) { return new NotificationPacket(ev); }

    // The players who have registered, by rating or honor; no entries when none were asked for.
    List<PvpArenaRatingTableEntry> Table(Func<PvpArenaPlayerRecord, int> by, int start, int max)
    {
        if (max == 0)
            return null;
        return _fighters.Where(f => f.Player != null).OrderByDescending(f => by(f.Record)).Skip(start).Take(max).Select(Entry).ToList();
    }

    int Place(Fighter me, Func<PvpArenaPlayerRecord, int> by)
    {
        return _fighters.Where(f => f.Player != null).OrderByDescending(f => by(f.Record)).ToList().IndexOf(me) + 1;
    }

    IEnumerable<UserPacket> Handle(Fighter me, UserPacket p)
    {
        var src = new TypedObjectId(me.Record.PlayerId);
        var mailAsk = p as MailMessagesRequest;
        if (mailAsk != null)
            yield return new IncomingMailPackage(me.Mail.ToList());
        var read = p as MailMessageReadPacket;
        if (read != null)
        {
            me.Mail.RemoveAll(m => m.Id.Equals(read.MailId));
            Print("mail " + read.MailId.GetId() + " of user " + me.Record.StatsId + " read");
            yield return new MailMessageMarkedReadBySeverPacket { MailId = read.MailId };
        }
        if (p is PvpArenaPlayerInfoRequest)
            // no entry before the player's first registration
            yield return new PvpArenaPlayerInfoPacket { MyEntry = me.Player != null ? Entry(me) : null, LastBattles = me.Battles.ToList() };
        var top = p as PvpArenaRatingTopRequest;
        if (top != null)
            yield return new PvpArenaRatingTableUpdate { StartIndex = top.StartIndex, Entries = Table(r => r.Rating, top.StartIndex, top.MaxCount), PlayerPlace = Place(me, r => r.Rating), Player = Entry(me) };
        var tournament = p as PvpArenaTournamentTableRequest;
        if (tournament != null)
            // the tournament of the day, by honor points; its first three places win crystals (30, 20, 10)
            yield return new PvpArenaTournamentTableUpdate
            {
                StartIndex = tournament.StartIndex, Entries = Table(r => r.Points, tournament.StartIndex, tournament.MaxCount), PlayerPlace = Place(me, r => r.Points),
                Player = Entry(me), TimeTillEnd = DateTime.UtcNow.Date.AddDays(1) - DateTime.UtcNow,
                Places = new[] { 30, 20, 10 }.Select(n => new PvpArenaTournamentTableUpdate.Place { Award = new[] { new PvpRatingAwardItem { ElementType = PvpRatingAwardElementType.Reals, Count = n } } }).ToArray()
            };
        var register = p as PvpArenaPlayerRegisterRequest;
        var revenge = p as PvpArenaRevangeRequest;
        if (register != null || revenge != null)
        {
            me.Player = register != null ? register.Player : revenge.Player;
            me.Record.Name = me.Player.Name;
            me.Record.Level = (short)me.Player.Level;
            me.Record.AvatarId = me.Player.Ship != null ? me.Player.Ship.ShipTemplateID : 0;
            KeepFighters();
            yield return Event(new PvpArenaPlayerRegisteredEvent(src, me.Record.PlayerId));
            // the opponent: the one asked for, else the player seen last, else a ship of the game's data
            me.Opponent = (revenge != null ? _fighters.FirstOrDefault(f => f.Record.PlayerId.Equals(revenge.EnemyId)) : null)
                ?? _fighters.LastOrDefault(f => f != me && f.Player != null) ?? ShipOfData(me.Player);
            me.Battle = ++_lastBattle;
            Print("user " + me.Record.StatsId + " paired with " + me.Opponent.Record.Name + " (user " + me.Opponent.Record.StatsId + ") in battle " + me.Battle);
            yield return Event(new PvpArenaBattleStartedEvent(src, me.Battle)
            {
                BattleType = BattleType.DUEL, TimeLimit = TimeSpan.FromMinutes(5),
                Enemies = new[] { new PvpArenaBattlePlayer { Record = me.Opponent.Record, Player = me.Opponent.Player } }
            });
        }
        if (p is PvpArenaPlayerUnregisterRequest)
            yield return Event(new PvpArenaPlayerUnregisteredEvent(src, me.Record.PlayerId));
        if (p is PvpArenaBattleStartedByClientPacket)
        {
            me.Started = DateTime.UtcNow;
            yield return Event(new PvpArenaBattleActuallyStartedEvent(src, me.Battle));
        }
        var finished = p as PvpArenaPlayerBattleFinishedPacket;
        if (finished != null && finished.BattleResult.Status != PvpArenaBattleResultStatus.CANCELED)
            yield return Finish(me, finished.BattleResult.Status == PvpArenaBattleResultStatus.WON);
        // refused or fought, the battle ends the player's registration
        if (finished != null)
            yield return Event(new PvpArenaPlayerUnregisteredEvent(src, me.Record.PlayerId));
        var details = p as PvpArenaHistBattleEnemyDetailsRequest;
        if (details != null)
        {
            var enemy = _fighters.FirstOrDefault(f => f.Record.PlayerId.Equals(details.EnemyId));
            yield return new PvpArenaHistBattleEnemyDetailsPacket { BattleId = details.BattleId, EnemyId = details.EnemyId, PlayerInfo = enemy != null ? enemy.Player : null };
        }
        var avatar = p as PvpArenaAvatarUpdate;
        if (avatar != null)
            me.Avatar = avatar.Avatar;
        var avatarAsk = p as PvpArenaAvatarRequest;
        if (avatarAsk != null)
        {
            var of = _fighters.FirstOrDefault(f => f.Record.PlayerId.Equals(avatarAsk.PlayertId));
            yield return new PvpArenaPlayerAvatarPacket { PlayertId = avatarAsk.PlayertId, Avatar = of != null ? of.Avatar : new byte[0] };
        }
    }

    // An opponent from the game's data (its ships table): the first player's ship with items (its weapon) of the player's
    // level or below other than the player's own, fitted with them; it is no user (user 0).
    Fighter ShipOfData(PvpArenaPlayer player)
    {
        var ship = JObject.Parse(File.ReadAllText(Path.Combine(_data, "ships.txt"))).Properties().Select(p => (JObject)p.Value)
            .First(s => (bool?)s["playerShip"] == true && s["items"] != null && (int)s["level"] <= player.Level && (int)s["id"] != player.Ship.ShipTemplateID);
        var info = new PvpShipInfo
        {
            ShipTemplateID = (int)ship["id"], EquipmentIDs = ((JObject)ship["items"]).Properties().Select(i => (int)i.Value[0]).ToArray(),
            AbilityIDs = new int[0], BeltIDs = new int[0], BeltAmounts = new int[0]
        };
        var record = new PvpArenaPlayerRecord { PlayerId = new PlayerId(0), Name = (string)ship["title"], Level = (short)ship["level"], AvatarId = info.ShipTemplateID };
        return new Fighter { Record = record, Player = new PvpArenaPlayer(record.Name, record.Level, info) };
    }

    // The result goes to the record and the player's last battles; the award (honor points by the opponent's level, the
    // experience that the game's data gives for a fleet of that level, rating) comes as mail, announced by a new-mail event.
    UserPacket Finish(Fighter me, bool won)
    {
        var rating = won ? 10 : -Math.Min(10, me.Record.Rating);
        var points = won ? Math.Max(1, (int)me.Opponent.Record.Level) : 0;
        var exp = won ? (int)JObject.Parse(File.ReadAllText(Path.Combine(_data, "levels.txt")))[Math.Max(1, (int)me.Opponent.Record.Level).ToString()]["fleetExp"] : 0;
        me.Record.Rating += rating;
        me.Record.Points += points;
        me.Record.Exp += exp;
        if (won) me.Record.WonCount++; else me.Record.LostCount++;
        var status = won ? PvpArenaBattleResultStatus.WON : PvpArenaBattleResultStatus.LOST;
        me.Battles.Insert(0, new PvpArenaBattleRecord { BattleId = me.Battle, StartTime = me.Started, BattleResult = status, EnemyRecord = Entry(me.Opponent) });
        KeepFighters();
        var ev = new PvpArenaBattleFinishedEvent(new TypedObjectId(me.Record.PlayerId), me.Record.PlayerId, me.Battle, points, rating, exp, Entry(me), status, null);
        var mail = "{\"id\":{\"id\":" + (++_lastMail) + "},\"body\":" + JsonConvert.SerializeObject(new MailMessageBodyRef { Msg = new EventMessageBody { Event = ev } }) + "}";
        me.Mail.Add(JsonConvert.DeserializeObject<MailMessage>(mail));
        Print("battle " + me.Battle + " of user " + me.Record.StatsId + " " + status + ": rating " + me.Record.Rating + ", honor +" + points + ", exp +" + exp + " (mail " + _lastMail + ")");
        return Event(new NewMailMessageEvent(new TypedObjectId(me.Record.PlayerId), true));
    }
}
