/*
 * Spreads a fleet event over a random part of its configured areas. Creation shuffles the areas
 * and keeps a configured number as spawn locations, which are saved with the event. When a
 * location is cleared, OnLocationCleared replaces it with a random unused area and removes that
 * fleet's spawn records for the cleared free space from FreeSpaceSpawnsManager. The static info
 * class reads the area list, the count to use at once, per-fleet item lists and fleet phrases from
 * the event's settings object.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Data;
using UnityEngine;

public class DevourersComplexEvent : ComplexEvent
{
    public DevourersComplexEvent()
    {
    }

    /// <summary>
    /// Example: 5 areas with 2 at once gives 2 shuffled areas; if the count exceeds the list, Take
    /// returns them all.
    /// </summary>
    public DevourersComplexEvent(int tid)
        : base(tid)
    {
        var specificInfo = (DevourersComplexEventStaticInfo) I.SpecificInfo;

        FleetSpawnLocations = specificInfo.ActiveAreas
            .Shuffle()
            .Take(specificInfo.NumOfActiveAreasAtOnce)
            .ToList();

        Debug.Log("Complex event fleets spawned: " + string.Join("; ", FleetSpawnLocations.Select(a => EditorParsedData.S.Areas[a].Name).ToArray()));
    }

    [JsonProperty] public List<int> FleetSpawnLocations { get; private set; }

    public void OnLocationCleared(int fleetTemplateID, int fsid)
    {
        var specificInfo = (DevourersComplexEventStaticInfo) I.SpecificInfo;

        // The swap happens only while spare areas exist; with every area in use, nothing changes,
        // spawn records included. The new area is added before the cleared one is removed, so
        // Except also leaves out the cleared ID. Example: areas {1,2,3}, locations {1,2}, clearing
        // 2 gives {1,3}.
        if (FleetSpawnLocations.Count < specificInfo.ActiveAreas.Length)
        {
            FleetSpawnLocations.Add(specificInfo.ActiveAreas
                .Except(FleetSpawnLocations)
                .ToArray()
                .Shuffle()
                .First());

            FleetSpawnLocations.Remove(fsid);

            // ToList copies the matches so ObjectSpawns can be modified inside the loop.
            var spawnInfos = FreeSpaceSpawnsManager.S.ObjectSpawns.Where(a => a.FreeSpaceID == fsid && a.TemplateID == fleetTemplateID).ToList();
            foreach (FreeSpaceSpawnsManager.ObjectSpawnInfo spawnInfo in spawnInfos)
            {
                FreeSpaceSpawnsManager.S.ObjectSpawns.Remove(spawnInfo);
                FreeSpaceSpawnsManager.S.ObjectSpawnsMapping.Remove(spawnInfo);
            }

            Debug.Log("Complex event fleets relocated to: " + string.Join("; ", FleetSpawnLocations.Select(a => EditorParsedData.S.Areas[a].Name).ToArray()));
        }
    }
}

public class DevourersComplexEventStaticInfo : SpecificComplexEventStaticInfo
{
    /// <summary>
    /// A fleet template listed twice makes Dictionary.Add throw ArgumentException.
    /// </summary>
    public DevourersComplexEventStaticInfo(JObject settings)
    {
        ActiveAreas = settings["arr.window.areas.number.1"].Select(a => a["id"].Value<int>()).ToArray();
        NumOfActiveAreasAtOnce = settings["input.number.takenAreas.1"].Value<int>();

        ItemsThatLockFleets = new Dictionary<int, List<ItemIDAndAmount>>();

        foreach (JToken fleetSettings in settings["arr.special.1"])
        {
            int fleetTemplateId = fleetSettings["window.npcFleet.number.1"]["id"].Value<int>();
            var itemsThatLockFleet = new List<ItemIDAndAmount>();
            foreach (JToken itemsSettings in fleetSettings["arr.special.1"])
            {
                itemsThatLockFleet.Add(new ItemIDAndAmount(itemsSettings["window.items.number.1"]["id"].Value<int>(),
                                                           itemsSettings["input.number.1"].Value<int>()));
            }

            ItemsThatLockFleets.Add(fleetTemplateId, itemsThatLockFleet);
        }

        FleetPhrases = settings["arr.special.2"].Select(a => a["textarea.tstring.1"].Value<string>()).ToArray();
    }

    public int[] ActiveAreas { get; set; }
    public int NumOfActiveAreasAtOnce { get; set; }

    public Dictionary<int, List<ItemIDAndAmount>> ItemsThatLockFleets { get; set; }
    public string[] FleetPhrases { get; set; }
}
