/*
 * Names one or more templates of one object kind, set either through the constructor or by
 * AdditionalDeserialize from a JObject whose "func" string selects which key holds the ids and
 * which ObjectTypes value applies. Equals compares the type and the ids position by position.
 * GetHashCode agrees with Equals, and the == and != operators settle null cases before delegating
 * to Equals. Name resolves only the first id through the EditorParsedData.S tables.
 */
using System;
using System.Linq;
using Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

[JsonConverter(typeof(AdditionalDeserializeJsonConverter<ObjectTypeAndId>))]
[JsonObject(MemberSerialization.OptIn)]
public class ObjectTypeAndId : IAdditionalDeserializable
{
    public ObjectTypeAndId()
    {
    }

    public ObjectTypeAndId(ObjectTypes type, int[] templateIDs)
    {
        Type = type;
        TemplateIDs = templateIDs;
    }

    public int[] TemplateIDs { get; private set; }

    /// <summary>
    /// Throws if TemplateIDs is null, as after the parameterless constructor, or empty, as after an
    /// array func given an empty array.
    /// </summary>
    public int TemplateID => TemplateIDs[0];


    public ObjectTypes Type { get; private set; }

    public void AdditionalDeserialize(JsonSerializer serializer, JObject t)
    {
        var func = t["func"].Value<string>();
        // The list and task funcs read one object under a single-id key, and the array funcs read
        // every id of a JArray in order. A func not listed here leaves Type and TemplateIDs as
        // they were.
        switch (func)
        {
            case "special.listContainers":
                Type = ObjectTypes.Container;
                TemplateIDs = new[] { t["window.containers.number.1"]["id"].Value<int>() };
                break;
            case "special.listFleets":
            case "task.goToFleet":
                Type = ObjectTypes.Fleet;
                TemplateIDs = new[] { t["window.npcFleet.number.1"]["id"].Value<int>() };
                break;
            case "special.listAsteroids":
                TemplateIDs = new[] { t["window.asteroids.number.1"]["id"].Value<int>() };
                Type = ObjectTypes.Asteroid;
                break;
            case "special.listNPC":
            case "task.deliverItemsToNPC":
            case "task.takeItemsFromNPC":
                TemplateIDs = new[] { t["window.npcs.number.1"]["id"].Value<int>() };
                Type = ObjectTypes.NPC;
                break;
            case "special.listStations":
            case "task.deliverItemsToStation":
            case "task.goToStation":
                TemplateIDs = new[] { t["window.spaceStations.number.1"]["id"].Value<int>() };
                Type = ObjectTypes.Station;
                break;
            case "special.listSpaceObjects":
            case "task.deliverItemsToObject":
            case "task.goToObject":
                TemplateIDs = new[] { t["window.spaceObjects.number.1"]["id"].Value<int>() };
                Type = ObjectTypes.SpaceObject;
                break;
            case "special.listPlanets":
            case "task.deliverItemsToPlanet":
            case "task.goToPlanet":
                TemplateIDs = new[] { t["window.planets.number.1"]["id"].Value<int>() };
                Type = ObjectTypes.Planet;
                break;
            case "special.arrayFleets":
                // Each element must be an object with an "id" field; an empty array gives an empty
                // TemplateIDs.
                TemplateIDs = ((JArray)t["arr.window.npcFleet.number.1"]).Select(a => a["id"].Value<int>()).ToArray();
                Type = ObjectTypes.Fleet;
                break;
            case "special.arrayStations":
                TemplateIDs = ((JArray)t["arr.window.spaceStations.number.1"]).Select(a => a["id"].Value<int>()).ToArray();
                Type = ObjectTypes.Station;
                break;
            case "special.arrayContainers":
                TemplateIDs = ((JArray)t["arr.window.containers.number.1"]).Select(a => a["id"].Value<int>()).ToArray();
                Type = ObjectTypes.Container;
                break;
            case "special.arrayAsteroids":
                TemplateIDs = ((JArray)t["arr.window.asteroids.number.1"]).Select(a => a["id"].Value<int>()).ToArray();
                Type = ObjectTypes.Asteroid;
                break;
            case "special.arraySpaceObjects":
                TemplateIDs = ((JArray)t["arr.window.spaceObjects.number.1"]).Select(a => a["id"].Value<int>()).ToArray();
                Type = ObjectTypes.SpaceObject;
                break;
            case "special.arrayPlanets":
                TemplateIDs = ((JArray)t["arr.window.planets.number.1"]).Select(a => a["id"].Value<int>()).ToArray();
                Type = ObjectTypes.Planet;
                break;
        }
    }

    /// <summary>
    /// XOR of each shifted id and the shifted type, so ids {3,5} with a Type value of 2 give 6^10 =
    /// 12, then 12^4 = 8. Order does not affect the hash, so {5,3} collides with {3,5} even though
    /// Equals treats them as different.
    /// </summary>
    public override int GetHashCode()
    {
        var hash = 0;
        for (var i = 0; i < TemplateIDs.Length; i++)
        {
            hash = hash ^ (TemplateIDs[i] << 1);
        }
        hash = hash ^ ((int)Type << 1);
        return hash;
    }

    public override bool Equals(object obj)
    {
        // A null argument makes the cast yield null and the method return false. A non-null object
        // of another type makes the cast throw instead of returning false.
        var otherObject = (ObjectTypeAndId)obj;
        if (otherObject == null)
            return false;

        if (Type != otherObject.Type)
            return false;

        if (TemplateIDs.Length != otherObject.TemplateIDs.Length)
            return false;

        // Ids are compared by position, so the same ids in a different order are unequal.
        for (int i = 0; i < TemplateIDs.Length; i++)
        {
            if (TemplateIDs[i] != otherObject.TemplateIDs[i])
                return false;
            
        }
        return true;
    }

    public string Name
    {
        get
        {
            // Station, Planet and SpaceObject tables are indexed by the id as a string and give a
            // token. Fleet and NPC tables are indexed by the int id and return their Name
            // directly. Any other type, such as Asteroid or Container, leaves obj null and throws.
            JToken obj = null;
            switch (Type)
            {
                case ObjectTypes.Station:
                    obj = EditorParsedData.S.Stations[TemplateID.ToString()];
                    break;
                case ObjectTypes.Planet:
                    obj = EditorParsedData.S.Planets[TemplateID.ToString()];
                    break;
                case ObjectTypes.SpaceObject:
                    obj = EditorParsedData.S.SpaceObjects[TemplateID.ToString()];
                    break;
                case ObjectTypes.Fleet:
                    return EditorParsedData.S.NewFleets[TemplateID].Name;
                case ObjectTypes.NPC:
                    return EditorParsedData.S.NPCs[TemplateID].Name;
            }
            if (obj == null)
                throw new Exception("Can't determine object name");
            
            // The title is used only when the shortname lookup yields null.
            return obj["shortname"].ValueDefaultIfNull<string>() ?? obj["title"].Value<string>();
        }
    }

    public static bool operator ==(ObjectTypeAndId t1, ObjectTypeAndId t2)
    {
        // Casting to object forces reference comparison, which keeps these operators from calling
        // themselves.
        if ((object)t1 == null && (object)t2 == null)
            return true;
        if ((object)t1 == null || (object)t2 == null)
            return false;
        return t1.Equals(t2);
    }

    public static bool operator !=(ObjectTypeAndId t1, ObjectTypeAndId t2)
    {
        if ((object)t1 == null && (object)t2 == null)
            return false;
        if ((object)t1 == null || (object)t2 == null)
            return true;
        return !t1.Equals(t2);
    }
}
