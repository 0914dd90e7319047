/*
 * Keeps each race's reputation level and points, and looks up level thresholds in
 * Data.EditorParsedData.S.Reputations by race and level number. Json.NET saves only the members it
 * is told to, so level info is recomputed on every read. GainReputation adds points and climbs
 * levels. The static DetermineInfoByPoints maps a point total to a level through the player's
 * entry in PlayerContext.S.Reputation. Pvp points stay cumulative, while other races keep only the
 * points carried past their last threshold.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Linq;

[JsonObject(MemberSerialization.OptIn)]
public class ReputationManager
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Reputation
    {
        [JsonProperty]
        public Races Race;
        [JsonProperty]
        public int Level;
        [JsonProperty]
        public int ReputationPoints;

        /// <summary>
        /// Bar progress. Pvp subtracts the current threshold: with thresholds 100 and 250, 180
        /// points shows 80. At the top pvp level the bar is filled with that level's span (Info
        /// minus PrevInfo). Other races return their stored points unchanged.
        /// </summary>
        public int ReputationPointsClipped
        {
            get
            {
                if (Race == Races.pvp && NextInfo == null)
                {
                    return Info != null ? (Info.NeededReputation - PrevInfo.NeededReputation) : 0;
                }
                else if (Race == Races.pvp)
                {
                    return ReputationPoints - Info.NeededReputation;
                }
                return ReputationPoints;
            }
        }

        /// <summary>
        /// Bar length paired with ReputationPointsClipped. For pvp it is the gap between the
        /// current and next thresholds (150 in that example), or the last-level span. Other races
        /// get the next threshold, or 0 at the top.
        /// </summary>
        public int ReputationNeededPointsClipped
        {
            get
            {
                if (Race == Races.pvp && NextInfo == null)
                {
                    return Info != null ? (Info.NeededReputation - PrevInfo.NeededReputation) : 0;
                }
                else if (Race == Races.pvp)
                {
                    return NextInfo.NeededReputation - Info.NeededReputation;
                }
                return NextInfo != null ? NextInfo.NeededReputation : 0;
            }
        }

        public ReputationInfo PrevInfo
        {
            get
            {
                return Data.EditorParsedData.S.Reputations.Values.FirstOrDefault(a => a.Race == Race && a.Level == Level - 1);
            }
        }
        public ReputationInfo Info
        {
            get
            {
                return Data.EditorParsedData.S.Reputations.Values.FirstOrDefault(a => a.Race == Race && a.Level == Level);
            }
        }
        public ReputationInfo NextInfo
        {
            get
            {
                return Data.EditorParsedData.S.Reputations.Values.FirstOrDefault(a => a.Race == Race && a.Level == Level + 1);
            }
        }

        //for skip in reputation levels...
        public ReputationInfo DetermineInfoByPoints(int points)
        {
            // Walks up from level 1 and returns the first level whose points range, from its
            // threshold up to but excluding the next one, holds the points. Once the walk reaches
            // the last level, that level is returned. With thresholds 0, 100 and 250, 180 points
            // gives level 2 and 300 gives level 3. The result is null when level 1 is undefined.
            int retLevel = 1;
            var info = Data.EditorParsedData.S.Reputations.Values.FirstOrDefault(a => a.Race == Race && a.Level == retLevel);
            ReputationInfo nextInfo = null;
            while (info != null)
            {
                nextInfo = Data.EditorParsedData.S.Reputations.Values.FirstOrDefault(a => a.Race == Race && a.Level == retLevel + 1);
                if (nextInfo == null)
                {
                    return info;
                }
                else
                {
                    if (points >= info.NeededReputation && points < nextInfo.NeededReputation)
                    {
                        return info;
                    }
                }

                retLevel++;
                info = Data.EditorParsedData.S.Reputations.Values.FirstOrDefault(a => a.Race == Race && a.Level == retLevel);
            }
            return info;
        }

        /// <summary>
        /// Truncated integer percent: 30 points against a threshold of 120 gives 25.
        /// </summary>
        public int PercentProgress
        {
            get
            {
                var nextInfo = NextInfo;
                if (nextInfo == null)
                {
                    return 100;
                }
                return ReputationPoints * 100 / NextInfo.NeededReputation;
            }
        }
    }

    [JsonProperty]
    public Dictionary<Races, Reputation> Reputations { get; private set; }

    public ReputationManager()
    {
        Reputations = new Dictionary<Races, Reputation>();
        foreach (var race in Enum.GetValues(typeof(Races)).Cast<Races>())
        {
            Reputations.Add(race, new Reputation() { Race = race, Level = 1 });
        }
    }

    /// <summary>
    /// A positive total picks its level through the static lookup, which reads the player's entry
    /// rather than this instance. Zero or less resets to level 1 with no points.
    /// </summary>
    public void ResetReputation(Races race, int amountToFix)
    {
        if (Reputations[race] != null)
        {
            var rep = Reputations[race];
            if (amountToFix > 0)
            {
                var newInfo = DetermineInfoByPoints(race, amountToFix);
                rep.Level = newInfo.Level;
                rep.ReputationPoints = amountToFix;
            }
            else
            {
                rep.Level = 1;
                rep.ReputationPoints = 0;
            }
        }
    }

    /// <summary>
    /// Gains are ignored at the top level. reputationInfo holds the next level, and the loop climbs
    /// while points reach its threshold. For example, a non-pvp race at 90 points with a next
    /// threshold of 100 that gains 30 ends at level 2 with 20 points.
    /// </summary>
    public void GainReputation(Races race, int amount)
    {
        var rep = Reputations[race];
        var reputationInfo = rep.NextInfo;
        if (reputationInfo == null)
        {
            return;
        }

        rep.ReputationPoints += amount;
        while (rep.ReputationPoints >= reputationInfo.NeededReputation)
        {
            // After landing on the last level, reputationInfo is not advanced and the condition
            // still holds. The points are pinned to that level's threshold and the loop ends.
            if (rep.NextInfo == null)
            {
                rep.ReputationPoints = rep.Info.NeededReputation;
                break;
            }
            //if pvp and there's no rank because of Player level restriction: don't allow gain reputation above
            if (race == Races.pvp && PlayerContext.S.Level < reputationInfo.NeededPlayerLevel)
            {
                // Pinning at the next threshold rather than discarding the gain leaves the pvp bar
                // full, with no level-up raised.
                rep.ReputationPoints = reputationInfo.NeededReputation;
                break;
            }
            else
            {
                // Each level crossed sends its own SocialStats report and passes the new level's
                // info to ReputationLevelUp.
                rep.Level++;

                switch (race)
                {
                    case Races.Geredo:
                        SocialStats.S.ReportReputationLevel(Races.Geredo, rep.Level);
                        break;
                    case Races.Aury:
                        SocialStats.S.ReportReputationLevel(Races.Aury, rep.Level);
                        break;
                    case Races.pvp:
                        SocialStats.S.ReportPvPReputationLevel(rep.Level);
                        break;
                    default:
                        break;
                }

                PlayerContext.S.ReputationLevelUp(rep.Info);

                if (rep.NextInfo != null)
                {
                    if (race != Races.pvp)
                    {
                        // Only non-pvp races spend the threshold; pvp totals stay cumulative,
                        // matching how the clipped values read them.
                        rep.ReputationPoints -= reputationInfo.NeededReputation;
                    }
                    reputationInfo = rep.NextInfo;
                }
            }
        }
    }

    public static string DeterminePvpRank(int pvpPoints)
    {
        var info = DetermineInfoByPoints(Races.pvp, pvpPoints);
        if (info != null)
        {
            return info.Name;
        }
        return String.Empty;
    }

    public static ReputationInfo DeterminePvpInfo(int pvpPoints)
    {
        return DetermineInfoByPoints(Races.pvp, pvpPoints);
    }

    /// <summary>
    /// Borrows the player's own entry, since the level walk needs a Race. Returns null when the
    /// player has no reputation data.
    /// </summary>
    public static ReputationInfo DetermineInfoByPoints(Races race, int points)
    {
        if (PlayerContext.S.Reputation != null && PlayerContext.S.Reputation.Reputations != null && PlayerContext.S.Reputation.Reputations[race] != null)
        {
            var info = PlayerContext.S.Reputation.Reputations[race].DetermineInfoByPoints(points);
            if (info != null)
            {
                return info;
            }
            return null;
        }

        return null;
    }
}
