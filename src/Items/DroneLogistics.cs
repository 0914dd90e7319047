using Items;

namespace Items
{
	/// <summary>
	/// Describes type of the drone - logistics drone (drone that restores armor).
	/// </summary>
	public class DroneLogistics : Drone
	{
	    public DroneLogistics() { }
	    public override DroneType DroneType { get { return DroneType.Logistics; } }
		/// <summary>
		/// Armor points restored each turn.
		/// </summary>
		[StatAttribute("addDurabilityEveryTurn")]
		public int HPRestore { get; private set; }
	}
}
