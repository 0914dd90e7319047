/*
 * A fuel sale action whose configured reward is a drop table. On start, it rolls the table into a
 * fixed list of item rewards. On removal, it clears the manager's fuel end time, blocks the action
 * for one repeat period and launches a saved claim operation. It then waits until a dialog may be
 * shown and IsPrepareHyper is false, and opens the fuel window.
 */
using System;
using System.Linq;
using Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rewards;

public class FuelAction : SaleAction
{
    /// <summary>
    /// Holds the rewards as parsed from arr.reward.1; the public Reward holds the rolled result
    /// that FixReward produces.
    /// </summary>
    private MultipleRewards reward;

    public MultipleRewards Reward { get; set; }
    public string FinishText { get; set; }
    public SavedAsyncOps.ClaimFuelActionReward ClaimRewardOp { get; set; }

    public FuelAction() {}

    public override void AdditionalDeserialize(JsonSerializer serializer, JObject obj)
    {
        base.AdditionalDeserialize(serializer, obj);

        var settings = obj["settings"];
        reward = new MultipleRewards((JArray)settings["arr.reward.1"]);

        FinishText = settings["textarea.tstring.1"].Value<string>();
    }

    public void FixReward(bool isNew)
    {
        // Only the first configured reward is used, and the cast throws if it is not a
        // DropTableReward.
        var oldReward = (DropTableReward)reward.Rewards[0];

        // The tables are rolled with this action's ID and isNew, and each dropped id and amount
        // pair becomes its own ItemReward.
        Reward = new MultipleRewards(
            DropsManager.S.DropFromTablesFixed(oldReward.DropTableIDs.ToList(), null, ID, isNew)
                .Select(iida => (Reward)new ItemReward(iida.ID, iida.Amount)).ToList());
    }

    public override void OnStart(bool isNew)
    {
        FixReward(isNew);
    }

    public override void OnRemove()
    {
        SaleActionsManager.S.FuelActionEndTime = null;
        // The block lasts one day split by FuelRepeatsPerDay, e.g. 3 repeats give 1440 / 3 = 480
        // minutes from now.
        SaleActionsManager.S.ActionsBlockedTillTimes[ID] =
            DateTime.UtcNow + TimeSpan.FromMinutes(24 * 60 / TimeLine.FuelRepeatsPerDay);

        ClaimRewardOp = new SavedAsyncOps.ClaimFuelActionReward(ID);
        SavedAsyncOpsManager.S.LaunchOp(ClaimRewardOp);

        // The window is deferred instead of shown at once, so removal can happen while dialogs are
        // not allowed.
        new Async()
            .Wait(() => EventsManager.S.CanDialogBeShown(true) && !PlayerContext.S.IsPrepareHyper)
            .Do(() => { SaleActionsManager.S.ShowFuelActionWindow(this); })
            .Run();
    }
}
