/*
 * Per-session tallies for a battle or a mining run. Both kinds count items consumed by id. Battles
 * also count abilities used and record a fleet template id, and mining records a mineral id and an
 * amount.
 */
using System.Collections.Generic;

public abstract class BattleOrMiningStats
{
    public BattleOrMiningStats()
    {
        ItemsConsumed = new Dictionary<int, int>();
    }
    
    public Dictionary<int, int> ItemsConsumed { get; private set; }

    /// <summary>
    /// The first call for an id stores 1 and later calls add 1, so ids 5, 5, 7 give {5: 2, 7: 1}.
    /// </summary>
    public void OnItemConsumed(int id)
    {
        if (!ItemsConsumed.ContainsKey(id))
            ItemsConsumed[id] = 1;
        else
            ++ItemsConsumed[id];
    }
}

class BattleStats : BattleOrMiningStats
{
    public BattleStats()
    {
        AbilitiesUsed = new Dictionary<int, int>();
    }

    public int FleetTemplateID { get; set; }

    public Dictionary<int, int> AbilitiesUsed { get; private set; }

    /// <summary>
    /// Counts per ability id in the same way as items.
    /// </summary>
    public void OnAbilityUsed(int id)
    {
        if (!AbilitiesUsed.ContainsKey(id))
            AbilitiesUsed[id] = 1;
        else
            ++AbilitiesUsed[id];
    }
}

class MiningStats : BattleOrMiningStats
{
    public int MineralID { get; set; }
    
	public int AmountMined { get; set; }
}
