/*
 * Opens a configured location once its unlock time has passed, checking on every tick, and rolls a
 * random reward index once, keeping it in the save. The static info parses the unlock date and
 * time, the location ID and the items needed to attack fleets.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class HalloweenComplexEvent : ComplexEvent
{
    public HalloweenComplexEvent()
    {
    }

    public HalloweenComplexEvent(int tid)
        : base(tid)
    {
    }

    /// <summary>
    /// Null until RollRewardIfNotRolled runs; reading RolledReward before that throws
    /// InvalidOperationException.
    /// </summary>
    [JsonProperty] public int? RolledRewardIndex { get; private set; }

    public Rewards.Reward RolledReward
    {
        get { return ((Rewards.MultipleRewards) I.Reward.Rewards[0]).Rewards[RolledRewardIndex.Value]; }
    }

    public override void Update()
    {
        var specificInfo = (HalloweenComplexEventStaticInfo) I.SpecificInfo;

        if (DateTime.UtcNow > specificInfo.LocationUnlockTime && !PlayerContext.S.Stats.OpenedLocations.Contains(specificInfo.LocationID))
        {
            PlayerContext.S.Stats.OpenLocation(specificInfo.LocationID);
        }
    }

    public void RollRewardIfNotRolled()
    {
        if (RolledRewardIndex.HasValue)
            return;

        // The int Range excludes the upper bound, so 3 rewards give 0, 1 or 2.
        RolledRewardIndex = UnityEngine.Random.Range(0, ((Rewards.MultipleRewards) I.Reward.Rewards[0]).Rewards.Count);
    }
}

public class HalloweenComplexEventStaticInfo : SpecificComplexEventStaticInfo
{
    public HalloweenComplexEventStaticInfo(JObject settings)
    {
        // Missing date or time fields fall back to fixed defaults.
        var dateStr = settings["input.days.string.1"].ValueDefaultIfNull("01.01.2013");
        var timeStr = settings["input.tstring.time.1"].ValueDefaultIfNull("00:00");

        // Expects day, month and four-digit year separated by dots; any other layout throws
        // FormatException.
        var date = DateTime.ParseExact(dateStr, "dd.MM.yyyy", null);
        var time = TimeSpan.Parse(timeStr);

        LocationUnlockTime = date + time;

        LocationID = settings["window.areas.number.1"]["id"].Value<int>();

        // Only the first element of the array is used.
        ItemsNeededToAttackFleets =
            new ItemsNeededToInteract((JObject) settings["arr.special.1"][0]);
    }


    public DateTime LocationUnlockTime { get; private set; }
    public int LocationID { get; private set; }

    public ItemsNeededToInteract ItemsNeededToAttackFleets { get; private set; }
}
