/*
 * Voting sale action that reads its reward currency, amount and description from the "settings"
 * object after the base deserialization.
 */
#region Using Directives

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System;
using System.Linq;

using Data;

#endregion



public class VotingAction : SaleAction
{
    public Currency CurrencyType { get; private set; }
    public int Value { get; private set; }
    public string RewardDescription { get; private set; }

    public override void AdditionalDeserialize(JsonSerializer serializer, JObject obj)
    {
        base.AdditionalDeserialize(serializer, obj);

        var settings = obj["settings"];
        // The configured currency id is matched against the known currencies, and First throws
        // when none has that id.
        this.CurrencyType = EditorParsedData.S.Currencies.Values.First(a =>
            a.ID == (int)settings["window.currency.number.1"]["id"]).Type;
        this.Value = (int)settings["input.number.count.1"];
        this.RewardDescription = (string)settings["input.tstring.1"];
    }
}
