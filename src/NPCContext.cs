/// <summary>
/// Context of a ship that no player controls: an enemy or neutral fleet, its wingmen, battle
/// drones and the PvP opponent. Its abilities are the ones its ship lists for the AI.
/// </summary>
public class NPCContext : CommonContext
{
	/// <summary>
	/// Creates the abilities that Ship.NPCAbilities names, one per listed ability; an ability
	/// the context already has is not added again. Call after the ship is loaded.
	/// </summary>
	public void AddAbilitiesNPC()
	{
		foreach (Ship.NPCAbilityWithChance npcAbility in Ship.NPCAbilities)
		{
			bool isPresent = false;
			foreach (Ability ability in Abilities)
			{
				if (ability.I.Type == npcAbility.Ability && ability.I.SubLevel == npcAbility.SubLevel)
				{
					isPresent = true;
					break;
				}
			}
			if (!isPresent)
			{
				Abilities.Add(Ability.Create(this, npcAbility.Ability, npcAbility.SubLevel));
			}
		}
	}
}
