/*
 * Defines JSON data shapes for the PvP arena. These are per-side battle statistics, a battle
 * result pairing a status with player and enemy stats, queue and player-id entries, and a record
 * of a past battle. Every class opts in to serialization with short keys, so only JsonProperty
 * members are written or read.
 */
using System;
using Newtonsoft.Json;

namespace netshared
{
    [JsonObject(MemberSerialization.OptIn)]
    public class PvpArenaBattlePlayerStats
    {
        // for de-serialization
        public PvpArenaBattlePlayerStats()
        {
        }

        [JsonProperty("gdmg")]
        public int GivenDamage;

        [JsonProperty("resthp")]
        public int RestoredHP;

        [JsonProperty("rock")]
        public int UsedRocketCount;

        [JsonProperty("pow")]
        public int UsedPowerCount;
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class PvpArenaBattleResult
    {
        // for de-serialization
        public PvpArenaBattleResult()
        {
        }

        public PvpArenaBattleResult(
            PvpArenaBattleResultStatus status, PvpArenaBattlePlayerStats playerStats, PvpArenaBattlePlayerStats enemyStats)
        {
            Status = status;
            PlayerStats = playerStats;
            EnemyStats = enemyStats;
        }

        /// <summary>
        /// Status is a property while the stats are fields. Under opt-in rules both forms serialize
        /// the same way.
        /// </summary>
        [JsonProperty("st")]
        public PvpArenaBattleResultStatus Status { get; set; }

        [JsonProperty("pl")]
        public PvpArenaBattlePlayerStats PlayerStats;

        [JsonProperty("en")]
        public PvpArenaBattlePlayerStats EnemyStats;

        [JsonProperty("tc")]
        public int TurnCount;

        /// <summary>
        /// Has no JsonProperty, so serialization never writes it and a deserialized result always
        /// has false here.
        /// </summary>
        public bool AutoBattle;
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class PvpArenaQueueItem
    {
        public PvpArenaQueueItem()
        {
        }

        /// <summary>
        /// Private, with no constructor or accessor setting it, so only deserialization fills this
        /// value.
        /// </summary>
        [JsonProperty("id")]
        private PlayerId _playerId;

        [JsonProperty("ord")]
        private int _order;
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class PvpArenaPlayerId
    {
        public PvpArenaPlayerId()
        {
        }

        /// <summary>
        /// Like the queue item's id, this field is reachable only through JSON.
        /// </summary>
        [JsonProperty("id")]
        private PlayerId _playerId;
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class PvpArenaBattleRecord
    {
        public PvpArenaBattleRecord()
        {
        }

        [JsonProperty("bid")]
        public long BattleId;

        [JsonProperty("strt")]
        public DateTime StartTime;

        [JsonProperty("res")]
        public PvpArenaBattleResultStatus BattleResult;

        /// <summary>
        /// Reuses the key "en", which EnemyStats also uses in PvpArenaBattleResult. Keys only need
        /// to be unique within one class.
        /// </summary>
        [JsonProperty("en")]
        public PvpArenaRatingTableEntry EnemyRecord;
    }
}
