using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

/// <summary>
/// Only members marked JsonProperty are read or written; the computed and static lists below are
/// not serialized.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class ChronicleInfo
{
    public static Dictionary<Races, List<int>> ChroniclesOrdered { get; private set; }

    public string Name
    {
        // The short in-game name is preferred; the title is used only when it is null or empty.
        get { return string.IsNullOrEmpty(gameName) ? systemName : gameName; }
    }
    
    [JsonProperty("id")]
    public int ID { get; private set; }

    [JsonProperty("race"), JsonConverter(typeof(StringEnumConverter))]
    public Races Race { get; private set; }

    [JsonProperty("sort")]
    public int Order { get; private set; }

    [JsonProperty("title")]
    private string systemName = null;

    [JsonProperty("shortName")]
    private string gameName = null;

    [JsonProperty("description")]
    public string Description { get; private set; }

    [JsonProperty("task")]
    public string TaskDescription { get; private set; }

    [JsonProperty("finalText")]
    public string FinalText { get; private set; }

    [JsonProperty("note")]
    public string Note { get; private set; }

    [JsonProperty("awards"), JsonConverter(typeof(RewardJsonConverter))]
    public Rewards.MultipleRewards Reward { get; private set; }

    [JsonProperty("character")]
    public int QuestNPCID { get; private set; }

    [JsonProperty("basic")]
    public bool IsMain { get; private set; }

    [JsonProperty("adventure")]
    public bool IsAdventure { get; private set; }

    public bool IsThanksGivingDay
    {
        // Throws if the title was absent from the JSON, since no null check is made.
        get { return systemName.StartsWith("TGD"); }
    }

    /// <summary>
    /// Not set from JSON; filled by InitLists.
    /// </summary>
    public List<int> OrderedQuestList { get; private set; }

    /// <summary>
    /// Builds, once chronicles and event launch infos are loaded, each race's story chronicles in
    /// "sort" order (adventure chronicles stay out; every race gets a list, maybe empty) and each
    /// chronicle's quests in the order their "parent" links chain them, starting from the quest
    /// whose parent lies outside the chronicle.
    /// </summary>
    public static void InitLists()
    {
        var chronicles = Data.EditorParsedData.S.Chronicles.Values;
        ChroniclesOrdered = new Dictionary<Races, List<int>>();
        foreach (Races race in Enum.GetValues(typeof(Races)))
        {
            ChroniclesOrdered[race] = chronicles.Where(a => a.Race == race && !a.IsAdventure).OrderBy(a => a.Order).Select(a => a.ID).ToList();
        }

        foreach (var chronicle in chronicles)
        {
            var quests = Data.EditorParsedData.S.GameEventLaunchInfos.Values.Where(a => a.ChronicleID == chronicle.ID).ToList();
            chronicle.OrderedQuestList = new List<int>();
            var next = quests.FirstOrDefault(a => a.PreviousEventID == null || !quests.Any(b => b.ID == a.PreviousEventID));
            while (next != null)
            {
                chronicle.OrderedQuestList.Add(next.ID);
                var current = next.ID;
                next = quests.FirstOrDefault(a => a.PreviousEventID == current && !chronicle.OrderedQuestList.Contains(a.ID));
            }
        }
    }
}
