/*
 * Records what the player has visited and opened as lists of IDs, each ID kept at most once.
 * Counters per template ID go through the shared Increment and Count helpers, where a missing key
 * reads as zero. Open and close calls add or remove a location or star system, and a repeated open
 * is ignored.
 */
using System.Collections.Generic;

/// <summary>
/// What the player has seen and done, kept in the save under "Stats" (read and written by
/// Newtonsoft.Json through the public members). Counters are by template ID.
/// </summary>
public class PlayerStatistics
{
    public List<int> VisitedObjects = new List<int>();
    public List<int> VisitedFleets = new List<int>();
    public List<int> OpenedLocations = new List<int>();
    public List<int> OpenedStarSystems = new List<int>();
    public List<int> CompletedDialogs = new List<int>();
    public Dictionary<int, int> KilledEnemies = new Dictionary<int, int>();
    public Dictionary<int, int> OpenedContainers = new Dictionary<int, int>();
    public Dictionary<int, int> MinedAsteroids = new Dictionary<int, int>();
    public int NumberOfDeaths;
    public int CompletedContracts;

    public void OpenLocation(int id)
    {
        // The guard keeps IDs unique, so a second OpenLocation(5) leaves the list as it is and a
        // single CloseLocation(5) removes it completely.
        if (!OpenedLocations.Contains(id))
            OpenedLocations.Add(id);
    }

    public void CloseLocation(int id)
    {
        // List.Remove does nothing for an ID that is not in the list.
        OpenedLocations.Remove(id);
    }

    public void OpenStar(int id)
    {
        if (!OpenedStarSystems.Contains(id))
            OpenedStarSystems.Add(id);
    }

    public void CloseStar(int id)
    {
        OpenedStarSystems.Remove(id);
    }

    public void KillOneEnemy(int templateId)
    {
        Increment(KilledEnemies, templateId);
    }

    public void OpenContainer(int templateId)
    {
        Increment(OpenedContainers, templateId);
    }

    public void AsteroidMined(int templateId)
    {
        Increment(MinedAsteroids, templateId);
    }

    public int GetEnemyKillCount(int templateId)
    {
        return Count(KilledEnemies, templateId);
    }

    public int GetContainerOpenCount(int templateId)
    {
        return Count(OpenedContainers, templateId);
    }

    public int GetAsteroidMiningCount(int templateId)
    {
        return Count(MinedAsteroids, templateId);
    }

    private static void Increment(Dictionary<int, int> counts, int templateId)
    {
        // The first kill of template 7 reads 0 through Count and stores 1; the next kill stores 2.
        counts[templateId] = Count(counts, templateId) + 1;
    }

    private static int Count(Dictionary<int, int> counts, int templateId)
    {
        int count;
        // TryGetValue avoids the KeyNotFoundException the indexer would throw for a template that
        // was never counted.
        return counts.TryGetValue(templateId, out count) ? count : 0;
    }
}
