using Items;
using System.Linq;

namespace Items
{
	/// <summary>
	/// Describes type of the drone - Attack drone (which applies damage).
	/// </summary>
	public class DroneAttack : Drone, IHasDamage
	{
	    public DroneAttack() { }
	    public override DroneType DroneType { get { return DroneType.Attack; } }

	    public RandomRange Damage
	    {
	        // Throws if the item has no "damage" stat, or if its value is not a RandomRange.
	        get { return (RandomRange)AllStats.First(stat => stat.Stat.Code == "damage").Value; }
	    }

	    public float AverageTotalDamage { get { return ((RandomRange)AllStats.First(stat => stat.Stat.Code == "damage").Value).Average; } }

	}
}
