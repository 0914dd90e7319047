/*
 * Launch rules for one event, read from JSON: parent event, type, activation condition, owners,
 * chronicle and contract level range. Init normalizes the loaded values and is meant to run after
 * deserialization. The level getters prefer the nested contractLevels array and use the plain
 * fields only when that array is absent.
 */
using System;
using Conditions;
using Data;
using Events;
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
public class GameEventLaunchInfo
{
    /// <summary>
    /// When present, the first inner array is read as [min, max]. For example, [[3,7]] gives
    /// ContractMinLevel 3 and ContractMaxLevel 7.
    /// </summary>
    [JsonProperty("contractLevels")]
    [JsonConverter(typeof(NumberedArrayJsonConverter<int[]>))]
    private int[][] contractLevels;

    /// <summary>
    /// Fallback values, used only when contractLevels is null. The setters, and so Init's defaults,
    /// write here.
    /// </summary>
    private int contractMinLevel;
    private int contractMaxLevel;

    public GameEventLaunchInfo()
    {
    }

    [JsonProperty]
    public int ID { get; set; }

    [JsonProperty("parent")]
    public int? PreviousEventID { get; set; }

    [JsonProperty]
    public GameEventType Type { get; set; }

    [JsonProperty("shortName")]
    public string Name { get; set; }

    [JsonProperty("conditions")]
    public Condition ActivationCondition { get; set; }

    [JsonProperty("eventOwner")]
    [JsonConverter(typeof(OwnersJsonConverter))]
    public ObjectTypeAndId[] Owners { get; private set; }

    [JsonProperty("showOwnerStationEventInFreespace")]
    public bool AutoLaunchEventNotOnOwnerStation { get; private set; }

    [JsonProperty("chronicle")]
    public int? ChronicleID { get; set; }

    [JsonProperty("dialogContractLaunchEvent")]
    public int? DialogContractLaunchEventID { get; private set; }

    public int ContractMinLevel
    {
        get { return contractLevels == null ? contractMinLevel : contractLevels[0][0]; }
        set { contractMinLevel = value; }
    }

    public int ContractMaxLevel
    {
        get { return contractLevels == null ? contractMaxLevel : contractLevels[0][1]; }
        set { contractMaxLevel = value; }
    }

    /// <summary>
    /// False when there is no chronicle. Otherwise it reads the flag from that chronicle's entry.
    /// </summary>
    public bool IsMainQuest
    {
        get { return ChronicleID != null && ChronicleID.HasValue && EditorParsedData.S.Chronicles[ChronicleID.Value].IsMain; }
    }

    public bool IsAdventureContract
    {
        get { return ChronicleID != null && ChronicleID.HasValue && EditorParsedData.S.Chronicles[ChronicleID.Value].IsAdventure; }
    }

    public void Init()
    {
        // An always-true condition is kept only for events with a parent. Without a parent it is
        // replaced by a FalseCondition.
        if (ActivationCondition is TrueCondition)
        {
            if (PreviousEventID == null)
            {
                ActivationCondition = new FalseCondition();
            }
        }

        if (Type == GameEventType.Contract)
        {
            // A zero read from contractLevels makes this branch write the fallback field, which
            // the getter does not read while that array exists.
            if (ContractMinLevel == 0)
            {
                ContractMinLevel = ContractSystemSettings.S.DefaultContractMinLevel;
            }
            if (ContractMaxLevel == 0)
            {
                ContractMaxLevel = ContractSystemSettings.S.DefaultContractMaxLevel;
            }
        }
    }
}
