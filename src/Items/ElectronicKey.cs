using Items;

namespace Items
{
	/// <summary>
	/// Describes electronic key item. It doesn't take a slot.
	/// </summary>
	public class ElectronicKey : Item
	{
		public override bool DoesntTakeASlot
		{
			get
			{
				// Never occupies an inventory slot.
				return true;
			}
		}
	    public ElectronicKey() { }
	}
}
