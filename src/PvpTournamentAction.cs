/*
 * A PVP tournament sale action that reads a finish title and a finish text for first, second and
 * third place. Its start and removal hooks do nothing. The base class gives it a permanent
 * timeline instead of reading one from settings.
 */
using Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class PvpTournamentAction : SaleAction
{
    public string[] FinishTitles { get; private set; }
    public string[] FinishTexts { get; private set; }
    /// <summary>
    /// Nothing in this class assigns this operation; it is only exposed for other code to set and
    /// read.
    /// </summary>
    public SavedAsyncOps.GainReward ClaimRewardOp { get; set; }

    public PvpTournamentAction() {}

    public override void AdditionalDeserialize(JsonSerializer serializer, JObject obj) {
        base.AdditionalDeserialize(serializer, obj);

        var settings = obj["settings"];
        // Both arrays always have length three, with index 0, 1 and 2 holding the first, second
        // and third place text.
        FinishTexts = new string[3];
        FinishTitles = new string[3];
        FinishTitles[0] = settings["input.tstring.first.1"].Value<string>();
        FinishTexts[0] = settings["textarea.tstring.first.1"].Value<string>();
        FinishTitles[1] = settings["input.tstring.second.1"].Value<string>();
        FinishTexts[1] = settings["textarea.tstring.second.1"].Value<string>();
        FinishTitles[2] = settings["input.tstring.third.1"].Value<string>();
        FinishTexts[2] = settings["textarea.tstring.third.1"].Value<string>();
    }

    public override void OnStart(bool isNew) {

    }

    public override void OnRemove() {

    }
}
