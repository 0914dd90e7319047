/*
 * Reads from an editor token a condition, a chance, and buff infos looked up by ID in the parsed
 * editor data.
 */
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class BuffsWithConditionAndProbability
{
    public BuffsWithConditionAndProbability(JToken t)
    {
        // The percentage becomes a fraction, so 25 gives 0.25.
        Chance = t["input.number.1"].Value<int>() * 0.01f;
        Buffs = (t["arr.window.impact.number.1"] as JArray).Select(a => Data.EditorParsedData.S.Buffs[a["id"].Value<int>()]).ToArray();
        Condition = Conditions.Condition.Parse(t["cond.1"]);
    }

    public BuffStaticInfo[] Buffs;
    public float Chance;
    public Conditions.Condition Condition;
}
