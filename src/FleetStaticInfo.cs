/*
 * Holds static data for an NPC fleet template, read with opt-in JSON mapping. The display name,
 * the behavior sets and the activation condition are derived from the raw fields. The activation
 * condition is set in an after-deserialization hook that gates quest-only fleets on the events
 * that reference them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Events;
using Rewards;

[JsonObject(MemberSerialization.OptIn)]
public class FleetStaticInfo
{
    [JsonProperty("id")]
    public int ID { get; private set; }

    [JsonProperty("title")]
    private string systemName = null;

    [JsonProperty("shortName")]
    private string gameName = null;
    
    public string Name
    {
        get
        {
            // An empty or missing short name falls back to the title, e.g. shortName "" with title
            // "A" gives "A".
            return string.IsNullOrEmpty(gameName) ? systemName : gameName;
        }
    }

    [JsonProperty("description")]
    public string Description { get; private set; }
    
    [JsonProperty("level")]
    public int Level { get; private set; }

    [JsonProperty("elite")]
    public bool IsElite { get; private set; }

    [JsonProperty("isBoss")]
    public bool IsBoss { get; private set; }

    [JsonProperty("enemy")]
    public bool IsHostile { get; private set; }

    [JsonConverter(typeof(NumberedArrayJsonConverterInt))]
    [JsonProperty("area")]
    public int[] Areas { get; private set;}

    [JsonConverter(typeof(NumberedArrayJsonConverterInt))]
    [JsonProperty("behavior")]
    public int[] BehaviorSetIDs;

    [JsonConverter(typeof(RewardJsonConverter))]
    [JsonProperty("loot")]
    public MultipleRewards Reward { get; private set; }

    [JsonProperty("num")]
    public int CountInArea { get; private set; }

    public IEnumerable<BehaviorSetInfo> BehaviorSets
    {
        get
        {
            // The IDs are looked up again on each enumeration; every ID must exist in BehaviorSets
            // and cast to BehaviorSetInfo.
            return BehaviorSetIDs.Select(a => (BehaviorSetInfo)Data.EditorParsedData.S.BehaviorSets[a]);
        }
    }

    [JsonProperty("condActivation")]
    [JsonConverter(typeof(ConditionJsonConverter))]
    public Conditions.Condition ActivationCondition
    {
        get;
        private set;
    }

    [JsonProperty("refEvents")]
    private int[] refEvents;

    [JsonProperty("ships")]
    public FleetShipInfo[] Ships { get; private set; }

    [JsonProperty("isQuestFleet")]
    public bool AppearsOnlyForQuest { get; private set; }

    [JsonProperty("behaviorMacros")]
    public int? BossAIID { get; private set; }

    [JsonProperty("useBot")]
    public bool IsUsingPvpAI { get; private set; }
    
    /// <summary>
    /// Runs after Newtonsoft fills the fields, so refEvents and the parsed condition are both
    /// available. Non-quest fleets keep their condition as read.
    /// </summary>
    [OnDeserialized]
    private void OnDeserialized(StreamingContext context)
    {
        if (this.AppearsOnlyForQuest)
        {
            // A quest fleet that no event references can never activate.
            if (refEvents == null || refEvents.Length == 0)
            {
                this.ActivationCondition = new Conditions.FalseCondition();
            }
            else if (!(ActivationCondition is Conditions.TrueCondition))
            {
                // The fleet needs any referencing event to be assigned and the read condition to
                // hold as well.
                this.ActivationCondition = new Conditions.AndCondition(new Conditions.OrCondition(refEvents.Select<int, Conditions.Condition>(a => new Conditions.EventAssignedCondition(a))), this.ActivationCondition);
            }
            else
            {
                // A TrueCondition adds nothing, so only the event check remains, e.g. refEvents
                // [3, 8] gives Or(EventAssigned(3), EventAssigned(8)).
                this.ActivationCondition = new Conditions.OrCondition(refEvents.Select<int, Conditions.Condition>(a => new Conditions.EventAssignedCondition(a)));
            }
        }
    }
}
