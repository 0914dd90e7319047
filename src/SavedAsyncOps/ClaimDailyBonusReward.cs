/*
 * Replays a saved daily-bonus completion. It claims the matching daily reward and the artifact
 * reward when due, reports the marathon progress, and then lets the base operation finish. The two
 * counters are the only serialized state.
 */
#region Using Directives

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


#endregion



namespace SavedAsyncOps
{
    public class ClaimDailyBonusReward : SavedAsyncOp
    {
        [JsonProperty]
        private int completedDays;
        [JsonProperty]
        private int completedArtifactsParts;

        /// <summary>
        /// A parameterless constructor lets Newtonsoft.Json rebuild the operation from saved data.
        /// </summary>
        public ClaimDailyBonusReward() { }
        public ClaimDailyBonusReward(int days, int parts)
        {
            this.completedDays = days;
            this.completedArtifactsParts = parts;
        }

        public override void ExecuteNormally()
        {
            // Only days 1 to 4 have a daily reward, at index days - 1. For example, days = 3
            // claims DailyRewards[2].
            if (this.completedDays > 0 && this.completedDays < 5)
            {
                DailyBonusInfo.S.DailyRewards[this.completedDays - 1].Claim(null, true, false, true, false);
            }
            if (this.completedArtifactsParts == 4)
            {
                DailyBonusInfo.S.ArtifactReward.Claim(null, true, false, true, false);
            }

            // For day 5 the reported part count is reduced by one. For example, days = 5 and parts
            // = 4 reports (3, 4, level), while days = 3 and parts = 2 reports (2, 2, level).
            SocialStats.S.ReportDataMarathonProgress(this.completedDays == 5 ? this.completedArtifactsParts - 1 : this.completedArtifactsParts, this.completedDays - 1, PlayerContext.S.Level);

            base.ExecuteNormally();
        }
    }
}
