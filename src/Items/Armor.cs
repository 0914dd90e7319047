using Items;

namespace Items
{
	/// <summary>
	/// Describes armorer - equipment that restores ship structure during battle.
	/// </summary>
	public class Armor : Item
	{
	    public Armor() { }
		/// <summary>
		/// Structure restored during battle, read from the durability stat.
		/// </summary>
		[StatAttribute("durability")]
		public float HP { get; private set; }
	}
}
