/*
 * When the action starts, it fixes the reward again for every bank entry whose bonus is a box
 * bonus, then refreshes the currency controller if one exists. When the action is removed, it only
 * does the refresh. It reads nothing beyond the base settings.
 */
using Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

using Object = UnityEngine.Object;

public class BonusBoxAction : SaleAction
{
    public BonusBoxAction() {}

    public override void AdditionalDeserialize(JsonSerializer serializer, JObject obj)
    {
        base.AdditionalDeserialize(serializer, obj);
    }

    public override void OnStart(bool isNew)
    {
        foreach (var entry in Data.EditorParsedData.S.BankEntries.Values)
        {
            var bonus = entry.Bonus as BankEntryInfo.BoxBonus;
            // An entry whose bonus is null or of another type gives null from the as-cast and is
            // skipped.
            if (bonus == null) continue;

            // True is passed on every start, whatever the isNew argument says.
            bonus.FixReward(entry.ID, true);
        }

        if (CurrencyController.Instance != null)
        {
            CurrencyController.Instance.UpdateInfo();
        }
    }

    public override void OnRemove()
    {
        if (CurrencyController.Instance != null)
        {
            CurrencyController.Instance.UpdateInfo();
        }
    }
}
