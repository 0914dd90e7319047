namespace Items
{
	/// <summary>
	/// Describtes Drone equipment. Drones provide bonuses in battle.
	/// </summary>
	public abstract class Drone : Item
	{
	    /// <summary>
	    /// Subclasses fix their kind as a constant.
	    /// </summary>
	    public abstract DroneType DroneType { get; }
	}
}
