namespace Items {
	/// <summary>
	/// Quest loot is item directly necessary for quest completion.
	/// </summary>
	class QuestLoot : Item {
		
	}
}
