using Items;

namespace Items
{
	/// <summary>
	/// Describes fuel tank equipment. Fuel tanks change fuel regeneration.
	/// </summary>
	public class FuelTank : Item
	{
	    public FuelTank() { }
	    /// <summary>
	    /// Both stats change the fuel supply: how much is held and how fast it regenerates.
	    /// </summary>
	    [StatAttribute("fuelCapacity")]
	    public float FuelCapacity { get; private set; }
	    [StatAttribute("fuelRegen")]
	    public float FuelRegen { get; private set; }
	}
}
