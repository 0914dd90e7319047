/*
 * Describes when a bonus or sale is active and how long it still runs. One constructor reads
 * schedule settings from an editor JSON token, filling defaults for absent keys; the other builds
 * a repeating schedule in code. TimeLeftTillEnd combines these settings with shared state in
 * SaleActionsManager, PlayerContext and ComplexEventManager, keyed by ParentID. It returns a
 * negative span when the entry is inactive, and IsActiveNow checks only that sign.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class BonusAndSaleTimeLine
{
    private BonusAndSaleTimeLine()
    {
    }

    [JsonConverter(typeof(EnumMemberPrefixJsonConverter))]
    [EnumMemberPrefix("special.")]
    public enum Types
    {
        Simple,
        Weekly,
        Repeatable,
        Single,
        Periodic,
        Fueling,
        Calendar,
        Pvp
    }

    public BonusAndSaleTimeLine(int parentId, JsonSerializer serializer, JToken t)
    {
        ParentID = parentId;
        Type = serializer.Deserialize<Types>(t["func"].CreateReader());

        // Only Weekly reads a weekday, defaulting to Monday, and only Repeatable, Simple and
        // Calendar read a start date in dd.MM.yyyy form; other kinds keep default values for both.
        if (Type == Types.Weekly)
            WeeklyStartDay = Useful.EnumParse<DayOfWeek>(t["select.days.string.1"].ValueDefaultIfNull("monday"));
        else if (Type == Types.Repeatable || Type == Types.Simple || Type == Types.Calendar)
            StartDate = DateTime.ParseExact(t["input.days.string.1"].ValueDefaultIfNull("01.01.2013"), "dd.MM.yyyy", null);
        StartTime = TimeSpan.Parse(t["input.tstring.time.1"].ValueDefaultIfNull("00:00"));
        // A missing or zero duration becomes 876000 hours, which is 36500 days.
        Duration = TimeSpan.FromHours(t["input.number.duration.1"].ValueDefaultIfNullOrZero(876000));
        DurationAfterLaunch = TimeSpan.FromHours(t["input.number.lifetime.1"].ValueDefaultIfNullOrZero(876000));
        // PeriodicInterval and Interval read the same key as days, but default to 2 and 0
        // respectively when it is absent.
        PeriodicInterval = TimeSpan.FromDays(t["input.number.domain.1"].ValueDefaultIfNull(2));
        PeriodicActionsCount = t["input.number.numPeriod.1"].ValueDefaultIfNull(-1);
        Interval = TimeSpan.FromDays(t["input.number.domain.1"].ValueDefaultIfNull<int>());

        if (Type == Types.Fueling)
            FuelRepeatsPerDay = t["input.number.1"].ValueDefaultIfNull(2);
    }

    public BonusAndSaleTimeLine(int parentId, DateTime startTime, TimeSpan interval, TimeSpan duration)
    {
        ParentID = parentId;
        Type = Types.Repeatable;
        StartDate = startTime;
        Interval = interval;
        Duration = duration;
    }

    public int ParentID { get; private set; }
    public Types Type { get; private set; }
    public DayOfWeek WeeklyStartDay { get; private set; }
    public DateTime StartDate { get; private set; }
    public TimeSpan StartTime { get; private set; }
    public TimeSpan Duration { get; private set; }
    public TimeSpan DurationAfterLaunch { get; private set; }
    public TimeSpan PeriodicInterval { get; private set; }
    public int PeriodicActionsCount { get; private set; }
    public int FuelRepeatsPerDay { get; private set; }

    public TimeSpan Interval { get; private set; }

    public bool IsActiveNow { get { return TimeLeftTillEnd >= TimeSpan.Zero; } }

    public TimeSpan TimeLeftTillEnd
    {
        get
        {
            var now = DateTime.UtcNow;
            DateTime blockTime;
            // A block time later than now hides the entry whatever its kind.
            if (SaleActionsManager.S.ActionsBlockedTillTimes.TryGetValue(ParentID, out blockTime) && blockTime > now)
                return TimeSpan.MinValue;

            if (Type == Types.Pvp)
            {
                if (!PlayerContext.S.Pvp.IsTournamentActive)
                    return TimeSpan.MinValue;

                var result = PlayerContext.S.Pvp.TournamentFinishTime.Value - now;
                // A tournament still flagged active past its finish time reports 1 ms, so the
                // entry stays active until the flag clears.
                if (result < TimeSpan.Zero)
                    return TimeSpan.FromMilliseconds(1);
                return result;
            }

            if (Type == Types.Fueling)
            {
                if (!SaleActionsManager.S.FuelActionEndTime.HasValue)
                    return TimeSpan.MaxValue;
                else return SaleActionsManager.S.FuelActionEndTime.Value - now;
            }

            var start = DateTime.MinValue;

            if (Type == Types.Simple || Type == Types.Calendar)
            {
                start = StartDate;
                start += StartTime;
            }
            else if (Type == Types.Repeatable)
            {
                start = StartDate;
                // Steps whole intervals forward to the latest cycle start before StartTime is
                // added. With a 7-day interval, a start at day 0 and now at day 19.5, start moves
                // to day 7, then day 14, where 5.5 elapsed days end the loop. A zero interval
                // leaves it unchanged.
                while (Interval > TimeSpan.Zero && now - start > Interval)
                    start += Interval;
                start += StartTime;
            }
            else if (Type == Types.Weekly)
            {
                start = now.Date;
                // Walks back from today's midnight to the latest configured weekday, today
                // included.
                while (start.DayOfWeek != WeeklyStartDay)
                    start -= TimeSpan.FromDays(1);
                start += StartTime;
            }
            else if (Type == Types.Single || Type == Types.Periodic)
                start = now;


            // Calendar ignores Duration: from its start it runs for DurationAfterLaunch, and
            // before the start it is inactive.
            if (Type == Types.Calendar)
            {
                if (now < start)
                {
                    return TimeSpan.MinValue;
                }
                return DurationAfterLaunch - (now - start);
            }


            DateTime launchTime;
            var isStarted = SaleActionsManager.S.SingleStartActionsLaunchTimes.TryGetValue(ParentID, out launchTime);
            // A Periodic entry that was never launched offers a full Duration. After launch it
            // runs for DurationAfterLaunch and then stays off for PeriodicInterval. After that it
            // is offered again only while no sale or complex event for ParentID is active and the
            // stored index is absent or below PeriodicActionsCount - 1. With a count of 3, indices
            // 0 and 1 offer it again, while 2 or higher do not.
            if (Type == Types.Periodic)
            {
                if (!isStarted) return Duration;

                var delta = now - launchTime;
                if (delta < DurationAfterLaunch)
                    return DurationAfterLaunch - delta;

                if (delta < DurationAfterLaunch + PeriodicInterval)
                    return TimeSpan.MinValue;

                if (SaleActionsManager.S.ActiveActions.Any(a => a.ID == ParentID) || ComplexEventManager.S.ActiveEvents.Any(a => a.TemplateID == ParentID))
                    return TimeSpan.MinValue;

                if (!SaleActionsManager.S.PeriodicActionsIndex.ContainsKey(ParentID) || SaleActionsManager.S.PeriodicActionsIndex[ParentID] < PeriodicActionsCount - 1)
                    return Duration;
                else
                    return TimeSpan.MinValue;

            }
            else
            {
                if (isStarted)
                {
                    // Single and Simple always report the launch-based remainder, even once it
                    // turns negative; other kinds fall back to their schedule after the launch
                    // window ends.
                    if (launchTime + DurationAfterLaunch > now || Type == Types.Single || Type == Types.Simple)
                        return DurationAfterLaunch - (now - launchTime);
                }
            }

            // Before its start the entry is inactive; after it, the result is Duration minus the
            // elapsed time. A Single entry that was never launched has its start at now, so it
            // reports its full Duration.
            if (now < start)
                return TimeSpan.MinValue;

            return Duration - (now - start);
        }

    }

    public static BonusAndSaleTimeLine CreatePermanent()
    {
        return new BonusAndSaleTimeLine
               {
                   Type = Types.Pvp
               };
    }
}
