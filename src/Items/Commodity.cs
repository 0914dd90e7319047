/*
 * Declares an item subclass that adds nothing beyond the base Item.
 */
using Items;

namespace Items
{
	class Commodity : Item
	{
	    public Commodity() { }
	}
}
