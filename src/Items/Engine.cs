using Items;
using UnityEngine;

namespace Items
{
	/// <summary>
	/// Describes engine equipment. Engines slightly change speed of the vessel.
	/// </summary>
	public class Engine : Item
	{
		/// <summary>
		/// Speed change applied to the vessel.
		/// </summary>
		[StatAttribute("speed")]
		public float Speed { get; private set; }
	    public Engine() { }
	}
}
