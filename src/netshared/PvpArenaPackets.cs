/*
 * Declares the JSON-shaped messages for a PvP arena: record types, packets that derive from
 * PvpArenaUserPacket (a UserPacket), and events that derive from EventPacket. Each concrete packet
 * identifies itself by overriding Id with a PacketId value, and each concrete event does so by
 * overriding EventId. Fields carry short JsonProperty keys, so those keys rather than the member
 * names form the wire format and must stay the same on both ends. Several packets override IsBig
 * and return true when their list payload is present, or unconditionally when they carry avatar
 * bytes.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace netshared
{
  [JsonObject(MemberSerialization.OptIn)]
  public class PvpArenaRatingTableEntry
  {
    [JsonProperty("rec")]
    public PvpArenaPlayerRecord PlayerRecord;
  }

  /// <summary>
  /// A player summary used in rating tables; OptIn limits its JSON to the keyed members below.
  /// </summary>
  [JsonObject(MemberSerialization.OptIn)]
  public class PvpArenaPlayerRecord
  {
    /// <summary>
    /// Has no JsonProperty, so under OptIn it is never serialized; its obsolete note points callers
    /// to Rating.
    /// </summary>
    [Obsolete("use Rating ", false)]
    public int Rang;

    [JsonProperty("id")]
    public PlayerId PlayerId;

    [JsonProperty("nm")]
    public string Name;

    [JsonProperty("lvl")]
    public short Level;

    [JsonProperty("win")]
    public Int32 WonCount;

    [JsonProperty("los")]
    public Int32 LostCount;

    [JsonProperty("rat")]
    public Int32 Rating;

    [JsonProperty("pt")]
    public Int32 Points;

    [JsonProperty("exp")]
    public Int32 Exp;

    [JsonProperty("av")]
    public Int32 AvatarId;

    [JsonProperty("crc")]
    public long AvatarCrc;

    [JsonProperty("sid")]
    public long StatsId;

    /// <summary>
    /// Prints only name, level, win and loss counts and rating; ids, points and experience are left
    /// out.
    /// </summary>
    public override string ToString()
    {
      return string.Format("Name={0}, Level={1}, WonCount={2}, LostCount={3}, Rating={4}", Name, Level, WonCount, LostCount, Rating);
    }
  }

  /// <summary>
  /// Has no JSON attributes, so Json.NET falls back to its default and writes both public fields
  /// under their own names.
  /// </summary>
  public class PvpArenaBattlePlayer
  {
    public PvpArenaPlayerRecord Record;
    public PvpArenaPlayer Player;
  }

  public abstract class PvpArenaUserPacket : UserPacket
  {
    protected PvpArenaUserPacket()
    {
    }
  }

  /// <summary>
  /// The source-id constructor passes the sender to EventPacket, while the empty one serves
  /// deserialization.
  /// </summary>
  public abstract class PvpArenaEvent : EventPacket
  {
    public PvpArenaEvent()
    {
    }

    public PvpArenaEvent(TypedObjectId srcId) : base(srcId)
    {
    }
  }

  public class PvpArenaPlayerInfoRequest : PvpArenaUserPacket
  {
    /// <summary>
    /// A short, so the requested size is capped at 32767.
    /// </summary>
    [JsonProperty("bh")]
    public short BattleHistorySize;

    public override PacketId Id { get { return PacketId.PvpArenaPlayerInfoRequest; } }
  }

  public class PvpArenaPlayerInfoPacket : PvpArenaUserPacket
  {
    [JsonProperty("tp")]
    public int PastTournamentPlace;

    [JsonProperty("my")]
    public PvpArenaRatingTableEntry MyEntry;

    [JsonProperty("lbats")]
    public List<PvpArenaBattleRecord> LastBattles;

    public override PacketId Id { get { return PacketId.PvpArenaPlayerInfoPacket; } }
    /// <summary>
    /// True only when LastBattles is present, so a reply without history is not flagged as big.
    /// </summary>
    public override bool IsBig { get { return LastBattles != null; } }
  }

  public class PvpArenaRatingTopRequest : PvpArenaUserPacket
  {
    /// <summary>
    /// Uses the same keys as the tournament table request, so the two request shapes serialize
    /// identically apart from the packet id.
    /// </summary>
    [JsonProperty("base")]
    public int StartIndex;

    [JsonProperty("max")]
    public int MaxCount;

    [JsonProperty("subs")]
    public bool Subscribe;

    public override PacketId Id { get { return PacketId.PvpArenaRatingTopRequest; } }
  }

  #region Knight Rating Table

  public class PvpArenaRatingTableUpdate : PvpArenaUserPacket
  {
    /// <summary>
    /// These update keys differ from the request keys (bas versus base), so each side must use
    /// these exact strings.
    /// </summary>
    [JsonProperty("bas")]
    public int StartIndex;

    [JsonProperty("entrs")]
    public List<PvpArenaRatingTableEntry> Entries;

    [JsonProperty("plc")]
    public int PlayerPlace;

    [JsonProperty("plr")]
    public PvpArenaRatingTableEntry Player;

    public override PacketId Id { get { return PacketId.PvpArenaRatingTableUpdate; } }
    /// <summary>
    /// Flagged big whenever an entries list is attached, even an empty one, because only null gives
    /// false.
    /// </summary>
    public override bool IsBig { get { return Entries != null; } }
  }
  #endregion

  #region Knight Tournament Table

  public class PvpArenaTournamentTableRequest : PvpArenaUserPacket
  {
    [JsonProperty("base")]
    public int StartIndex;

    [JsonProperty("max")]
    public int MaxCount;

    [JsonProperty("subs")]
    public bool Subscribe;

    public override PacketId Id { get { return PacketId.PvpArenaTournamentTableRequest; } }
  }

  public class PvpArenaTournamentTableUpdate : PvpArenaUserPacket
  {
    [JsonProperty("bas")]
    public int StartIndex;

    [JsonProperty("entrs")]
    public List<PvpArenaRatingTableEntry> Entries;

    [JsonProperty("plc")]
    public int PlayerPlace;

    [JsonProperty("plr")]
    public PvpArenaRatingTableEntry Player;

    [JsonProperty("ft")]
    public TimeSpan TimeTillEnd;

    [JsonProperty("pls")]
    public Place[] Places;

    public override PacketId Id { get { return PacketId.PvpArenaTournamentTableUpdate; } }
    public override bool IsBig { get { return Entries != null; } }

    /// <summary>
    /// Each Place holds just an array of award items, under the key awrd.
    /// </summary>
    public class Place
    {
      [JsonProperty("awrd")]
      public PvpRatingAwardItem[] Award;
    }
  }
  #endregion


  public class PvpArenaPlayerRegisterRequest : PvpArenaUserPacket
  {
    [JsonProperty("savtr")]
    public bool SendEnemyAvatarWithBattle;

    /// <summary>
    /// This parameterless constructor lets Json.NET create the packet and then fill Player through
    /// its private setter, which the JsonProperty attribute allows.
    /// </summary>
    public PvpArenaPlayerRegisterRequest()
    {
    }

    public PvpArenaPlayerRegisterRequest(PvpArenaPlayer player)
    {
      Player = player;
    }

    /// <summary>
    /// Can be set only through the constructor or by deserialization.
    /// </summary>
    [JsonProperty("player")]
    public PvpArenaPlayer Player { get; private set; }

    public override PacketId Id { get { return PacketId.PvpArenaPlayerRegisterRequest; } }
  }

  public class PvpArenaPlayerUnregisterRequest : PvpArenaUserPacket
  {
    /// <summary>
    /// Carries no fields; the packet id alone conveys the request.
    /// </summary>
    public override PacketId Id { get { return PacketId.PvpArenaPlayerUnregisterRequest; } }
  }

  public class PvpArenaPlayerDesertRequest : PvpArenaUserPacket
  {
    public override PacketId Id { get { return PacketId.PvpArenaPlayerDesertRequest; } }
  }

  public class PvpArenaPlayerBattleFinishedPacket : PvpArenaUserPacket
  {
    /// <summary>
    /// Same pattern as the register request: the empty constructor is there for deserialization,
    /// and the other one fixes BattleResult.
    /// </summary>
    public PvpArenaPlayerBattleFinishedPacket()
    {
    }

    public PvpArenaPlayerBattleFinishedPacket(PvpArenaBattleResult battleResult)
    {
      BattleResult = battleResult;
    }

    [JsonProperty("res")]
    public PvpArenaBattleResult BattleResult { get; private set; }

    public override PacketId Id { get { return PacketId.PvpArenaPlayerBattleFinishedPacket; } }
  }


  /// <summary>
  /// Derives from UserPacket directly, not from PvpArenaUserPacket.
  /// </summary>
  public class SubscribeToPvpArenaRequest : UserPacket
  {
    public SubscribeToPvpArenaRequest()
    {
    }

    public SubscribeToPvpArenaRequest(bool subscribe)
    {
      Subscribe = subscribe;
    }

    [JsonProperty("sb")]
    public bool Subscribe { get; private set; }

    public override PacketId Id { get { return PacketId.SubscribeToPvpArenaRequest; } }
  }

  public class PvpArenaHistBattleEnemyDetailsRequest : PvpArenaUserPacket
  {
    /// <summary>
    /// The details reply repeats BattleId and EnemyId under the same keys, bid and eid.
    /// </summary>
    [JsonProperty("bid")]
    public Int64 BattleId;

    [JsonProperty("eid")]
    public PlayerId EnemyId;

    public override PacketId Id { get { return PacketId.PvpArenaHistBattleEnemyDetailsRequest; } }
  }

  public class PvpArenaHistBattleEnemyDetailsPacket : PvpArenaUserPacket
  {
    [JsonProperty("pnfo")]
    public PvpArenaPlayer PlayerInfo;

    [JsonProperty("bid")]
    public Int64 BattleId;

    [JsonProperty("eid")]
    public PlayerId EnemyId;

    public override PacketId Id { get { return PacketId.PvpArenaHistBattleEnemyDetailsPacket; } }
  }

  public class PvpArenaRevangeRequest : PvpArenaUserPacket
  {
    [JsonProperty("eid")]
    public PlayerId EnemyId;

    [JsonProperty("bid")]
    public Int64 BattleId;

    /// <summary>
    /// Unlike in the register request, Player here is a public field and can be set directly.
    /// </summary>
    [JsonProperty("player")]
    public PvpArenaPlayer Player;

    public override PacketId Id { get { return PacketId.PvpArenaRevangeRequest; } }
  }

  public class PvpArenaAvatarUpdate : PvpArenaUserPacket
  {
    [JsonProperty("avtr")]
    public byte[] Avatar;

    [JsonProperty("crc")]
    public Int64 AvatarCrc;

    /// <summary>
    /// Always reported as big, whether or not Avatar is null.
    /// </summary>
    public override bool IsBig
    {
      get { return true; }
    }

    public override PacketId Id { get { return PacketId.PvpArenaAvatarUpdate; } }
  }

  public class PvpArenaAvatarRequest : PvpArenaUserPacket
  {
    [JsonProperty("plr")]
    public PlayerId PlayertId;

    public override PacketId Id { get { return PacketId.PvpArenaAvatarRequest; } }
  }

  public class PvpArenaPlayerAvatarPacket : PvpArenaUserPacket
  {
    [JsonProperty("plr")]
    public PlayerId PlayertId;

    [JsonProperty("avtr")]
    public byte[] Avatar;

    /// <summary>
    /// Typed UInt32 here, while PvpArenaAvatarUpdate uses Int64 and the player record uses long,
    /// although all three use the key crc.
    /// </summary>
    [JsonProperty("crc")]
    public UInt32 AvatarCrc;

    public override bool IsBig
    {
      get { return true; }
    }

    public override PacketId Id { get { return PacketId.PvpArenaPlayerAvatarPacket; } }
  }

  public class PvpArenaBattleStartedByClientPacket : PvpArenaUserPacket
  {
    public override PacketId Id { get { return PacketId.PvpArenaBattleStartedByClientPacket; } }
  }

  public class PvpArenaBattleStateSyncPacket : PvpArenaUserPacket
  {
    [JsonProperty("st")]
    public BattleStateId State;

    [JsonProperty("bid")]
    public Int64 BattleId;

    /// <summary>
    /// Read and written through DateTimeConverter instead of Json.NET's default date handling.
    /// </summary>
    [JsonProperty("bst")]
    [JsonConverter(typeof(DateTimeConverter))]
    public DateTime BattleStarTime;

    public override PacketId Id { get { return PacketId.PvpArenaBattleStateSyncPacket; } }
  }

  public class PvpArenaBattleStartedEvent : PvpArenaEvent
  {
    public PvpArenaBattleStartedEvent()
    {
    }

    /// <summary>
    /// Only BattleId is set here; BattleType, TimeLimit, Enemies and Friends are public fields that
    /// the caller fills afterwards.
    /// </summary>
    public PvpArenaBattleStartedEvent(TypedObjectId src, Int64 battleId) : base(src)
    {
      BattleId = battleId;
    }

    [JsonProperty("id")]
    public Int64 BattleId { get; private set; }

    [JsonProperty("bt")]
    public BattleType BattleType;

    [JsonProperty("tl")]
    public TimeSpan TimeLimit;

    /// <summary>
    /// Each entry pairs a rating record with the player's data.
    /// </summary>
    [JsonProperty("en")]
    public PvpArenaBattlePlayer[] Enemies;

    [JsonProperty("fr")]
    public PvpArenaBattlePlayer[] Friends;

    public override EventId EventId { get { return EventId.PvpArenaBattleStartedEvent; } }
  }

  public class PvpArenaBattleActuallyStartedEvent : PvpArenaEvent
  {
    public PvpArenaBattleActuallyStartedEvent()
    {
    }

    public PvpArenaBattleActuallyStartedEvent(TypedObjectId src, Int64 battleId) : base(src)
    {
      BattleId = battleId;
    }

    /// <summary>
    /// The same kind of id as in the started event, but under the key bid rather than id.
    /// </summary>
    [JsonProperty("bid")]
    public Int64 BattleId { get; private set; }

    public override EventId EventId { get { return EventId.PvpArenaBattleActuallyStartedEvent; } }
  }


  public class PvpArenaBattleFinishedEvent : PvpArenaEvent
  {
    public PvpArenaBattleFinishedEvent()
    {
    }

    /// <summary>
    /// Sets all eight values; BattleId and Entry are public fields, while the rest are properties
    /// with private setters.
    /// </summary>
    public PvpArenaBattleFinishedEvent(TypedObjectId srcId, PlayerId playerId, Int64 battleId, Int32 pointsAdded, Int32 ratingAdded, Int32 expAdded, PvpArenaRatingTableEntry entry, PvpArenaBattleResultStatus battleResultStatus, ItemIDAndAmount[] award) : base(srcId)
    {
      PlayerId = playerId;
      BattleId = battleId;
      PointsAdded = pointsAdded;
      RatingAdded = ratingAdded;
      ExpAdded = expAdded;
      Entry = entry;
      BattleResultStatus = battleResultStatus;
      Award = award;
    }

    [JsonProperty("plr")]
    public PlayerId PlayerId { get; private set; }

    [JsonProperty("btlid")]
    public Int64 BattleId;

    [JsonProperty("entry")]
    public PvpArenaRatingTableEntry Entry;

    [JsonProperty("addpt")]
    public Int32 PointsAdded { get; private set; }

    [JsonProperty("addrt")]
    public Int32 RatingAdded { get; private set; }

    [JsonProperty("addexp")]
    public Int32 ExpAdded { get; private set; }

    [JsonProperty("stat")]
    public PvpArenaBattleResultStatus BattleResultStatus { get; private set; }

    /// <summary>
    /// Holds whatever array the constructor received, including null.
    /// </summary>
    [JsonProperty("awrd")]
    public ItemIDAndAmount[] Award { get; private set; }

    public override EventId EventId { get { return EventId.PvpArenaBattleFinishedEvent; } }
  }

  /// <summary>
  /// Carries the queue as a delta: changed items in full, removed ones by id only.
  /// </summary>
  public class PvpArenaQueueChangeEvent : PvpArenaEvent
  {
    [JsonProperty("ch")]
    public List<PvpArenaQueueItem> Changed;

    [JsonProperty("del")]
    public List<PvpArenaPlayerId> Removed;

    public PvpArenaQueueChangeEvent()
    {
    }

    /// <summary>
    /// Unlike the other arena event constructors, this one takes a ServiceId as its source.
    /// </summary>
    public PvpArenaQueueChangeEvent(ServiceId src) : base(src)
    {
    }

    /// <summary>
    /// The EventId member is named PvpArenaQueueChangedEvent, which differs from the class name.
    /// </summary>
    public override EventId EventId { get { return EventId.PvpArenaQueueChangedEvent; } }
  }

  #region Rewards

  /// <summary>
  /// Derives from EventPacket directly rather than PvpArenaEvent, as do both tournament events
  /// below.
  /// </summary>
  public class PvpArenaRatingPlaceEvent : EventPacket
  {
    [JsonProperty("place")]
    public int PlaceNumber;

    [JsonProperty("leag")]
    public short LeagueId;

    [JsonProperty("plr")]
    public PlayerId PlayerId;

    [JsonProperty("award")]
    public PvpRatingAwardItem[] Award;

    public PvpArenaRatingPlaceEvent()
    {
    }

    public PvpArenaRatingPlaceEvent(ServiceId arenaId) : base(arenaId)
    {
    }

    public override EventId EventId { get { return EventId.PvpArenaRatingPlaceEvent; } }
  }

  #endregion

  #region Tournament
  /// <summary>
  /// TimeTillEnd is a duration, not a point in time, so receivers must apply it to their own clock.
  /// </summary>
  public class PvpArenaTournamentStartedEvent : EventPacket
  {
    [JsonProperty("ed")]
    public TimeSpan TimeTillEnd;

    public PvpArenaTournamentStartedEvent()
    {
    }

    public PvpArenaTournamentStartedEvent(ServiceId arenaId) : base(arenaId)
    {
    }

    public override EventId EventId { get { return EventId.PvpArenaTournamentStartedEvent; } }
  }

  /// <summary>
  /// Has the same shape and key as the start event but is sent under its own EventId.
  /// </summary>
  public class PvpArenaTournamentEndChangedEvent : EventPacket
  {
    [JsonProperty("ed")]
    public TimeSpan TimeTillEnd;

    public PvpArenaTournamentEndChangedEvent()
    {
    }

    public PvpArenaTournamentEndChangedEvent(ServiceId arenaId) : base(arenaId)
    {
    }

    public override EventId EventId { get { return EventId.PvpArenaTournamentEndChangedEvent; } }
  }
  #endregion // Tournament
}
