using Items;

namespace Items
{
	/// <summary>
	/// AuxEquip is the main equipment type. Most "equipment" consumables are AuxEquips. THey simply impact ship stats.
	/// </summary>
	public class AuxEquip : Item
	{
	    /// <summary>
	    /// Behaviour comes from the base Item's stats.
	    /// </summary>
	    public AuxEquip() { }
	}
}
