using Items;
using UnityEngine;

namespace Items
{
	/// <summary>
	/// Describes Drill equipment. Drills are discansed when asteroid is mined.
	/// </summary>
	public class Drill : TurretLikeItem
	{
		[StatAttribute("diggingMinerals")]
		public int MaxAsteroidLevel { get; private set; }

		public int Power
		{
			get
			{
				// Fixed at 1 regardless of the item's stats.
				return 1;
			}
		}

		public Drill() { }
	}
}
