/*
 * Static NPC data read from JSON. The opt-in properties map named keys, and AdditionalDeserialize
 * reads from the raw JObject what needs hand parsing: location list and speech balloon
 * coordinates. That method reads ID and OwnedEvents, so it expects the mapped properties to be
 * filled already. Name falls back from shortName to title.
 */
using System;
using System.Collections.Generic;
using Events;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

using JsonSerializer = Newtonsoft.Json.JsonSerializer;

[JsonObject(MemberSerialization.OptIn)]
[JsonConverter(typeof(AdditionalDeserializeJsonConverter<NPCStaticInfo>))]
public class NPCStaticInfo : IAdditionalDeserializable
{
    public const int MainCharacterID = 3466;

    [JsonProperty]
    private string shortName;

    [JsonProperty]
    private string title;

    public NPCStaticInfo()
    {
    }

    [JsonProperty]
    public int ID { get; private set; }

    /// <summary>
    /// Uses title only when shortName is null. An empty shortName is still returned.
    /// </summary>
    public string Name
    {
        get { return shortName ?? title; }
    }

    [JsonProperty]
    public string Icon { get; private set; }

    [JsonProperty("windowImage")]
    public string FullLengthImage { get; private set; }

    [JsonProperty("offset")]
    public float OffsetPersonaImage { get; private set; }

    [JsonProperty("stationOffset")]
    public float PersonaImageStationOffset { get; private set; }

    [JsonProperty("bgImage")]
    public string BackgroundImage { get; private set; }

    [JsonProperty("iconDialog")]
    public string IconForDialog { get; private set; }

    /// <summary>
    /// Not mapped by attribute. AdditionalDeserialize fills it, and it stays an empty list when
    /// "place" or its inner array is absent.
    /// </summary>
    public List<ObjectTypeAndId> Locations { get; private set; }

    /// <summary>
    /// Keeps the zero vector unless "coords" is present. RightBalloonPosition behaves the same way.
    /// </summary>
    public Vector2 LeftBalloonPosition { get; private set; }

    public Vector2 RightBalloonPosition { get; private set; }

    [JsonProperty("replics")]
    [JsonConverter(typeof(NewDialogueJsonConverter))]
    public Dialogue DefaultReplics { get; private set; }

    [JsonProperty("replicsTo")]
    [JsonConverter(typeof(NewDialogueJsonConverter))]
    public Dialogue ReplicsOnDeliverCargo { get; private set; }

    [JsonProperty("replicsFrom")]
    [JsonConverter(typeof(NewDialogueJsonConverter))]
    public Dialogue ReplicsOnGiveCargo { get; private set; }

    [JsonProperty("socialReport")]
    public bool SocialReport { get; private set; }

    [JsonProperty("ownedEvents")]
    public int[] OwnedEvents { get; private set; }

    [JsonProperty("condActivation")]
    [JsonConverter(typeof(ConditionJsonConverter))]
    public Conditions.Condition ActivationCondition { get; private set; }

    /// <summary>
    /// Any exception is logged with the NPC id and rethrown. For example, "coords" without "left",
    /// or with fewer than two numbers, throws during the indexing below.
    /// </summary>
    public void AdditionalDeserialize(JsonSerializer serializer, JObject obj)
    {
        try
        {
            Locations = new List<ObjectTypeAndId>();
            var place = obj["place"];
            if (place != null)
            {
                var arr = place["arr.special.1"];
                if (arr != null)
                {
                    // Each element goes through the same serializer, so its settings and
                    // converters apply to ObjectTypeAndId.
                    foreach (var location in (JArray) arr)
                    {
                        Locations.Add(serializer.Deserialize<ObjectTypeAndId>(location.CreateReader()));
                    }
                }
            }

            var coords = obj["coords"];
            if (coords != null)
            {
                var left = (JArray) coords["left"];
                LeftBalloonPosition = new Vector2((float) left[0], (float) left[1]);
                var right = (JArray) coords["right"];
                RightBalloonPosition = new Vector2((float) right[0], (float) right[1]);
            }

            // Normalized to an empty array so callers can loop over it without a null check.
            if (OwnedEvents == null)
            {
                OwnedEvents = new int[0];
            }
        }
        catch (Exception)
        {
            Log.Print("Can't load NPC: " + ID);
            // A bare throw keeps the original stack trace.
            throw;
        }
    }

    public override string ToString()
    {
        return Name + " [" + ID + "]";
    }
}
